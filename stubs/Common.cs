/*
 * Stands in for the game's API (Vintagestory.API.Common): the mod system base class, the mod's
 * info, the common API's side, the player entity and the small enums and delegates that the mod
 * uses. It is not the game.
 */
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common
{
    public abstract class ModSystem
    {
        /// <summary>Set by the host before StartClientSide.</summary>
        public Mod Mod { get; internal set; }

        public virtual void StartClientSide(ICoreClientAPI api)
        {
        }

        public virtual void Dispose()
        {
        }
    }

    public class Mod
    {
        public ModInfo Info { get; init; }
    }

    /// <summary>What the host reads from modinfo.json.</summary>
    public class ModInfo
    {
        [JsonProperty("modid")]
        public string ModID { get; init; }

        [JsonProperty("name")]
        public string Name { get; init; }
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
    }

    public enum EnumAppSide
    {
        Server,
        Client
    }

    public enum EnumMouseButton
    {
        Left,
        Right
    }

    public delegate bool ActionConsumable();

    public class EntityPlayer
    {
        public EntityPos Pos { get; } = new();
    }
}

namespace Vintagestory.API.Common.Entities
{
    using Vintagestory.API.MathTools;

    public class EntityPos
    {
        public double X;
        public double Y;
        public double Z;

        public BlockPos AsBlockPos => new Vec3d(X, Y, Z).AsBlockPos;

        public double DistanceTo(Vec3d pos)
        {
            double dx = X - pos.X, dy = Y - pos.Y, dz = Z - pos.Z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
