/*
 * Stands in for the game's world map content (Vintagestory.GameContent): waypoints, the map layers
 * with the waypoint layer, the map components and the world map dialog with its map element. It
 * is not the game: the map draws nothing, it records which waypoints its components drew in the
 * last frame and where it is centred. The methods that the mod patches stay virtual and are never
 * inlined, so every call reaches the patch.
 */
using System.Runtime.CompilerServices;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Vintagestory.GameContent;

public class Waypoint
{
    public string Guid;
    public string Title;
    public string Icon;
    public int Color;
    public Vec3d Position;
}

public abstract class MapLayer(ICoreAPI api)
{
    public ICoreAPI api = api;
    public bool Active = true;

    public abstract string LayerGroupCode { get; }

    /// <summary>Lets a layer add its own elements to the map dialog; none does by default.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ComposeDialogExtras(GuiDialogWorldMap guiDialogWorldMap, GuiComposer compo)
    {
    }

    public abstract void OnDataFromServer(byte[] data);

    public abstract void Render(GuiElementMap mapElem, float dt);
}

public abstract class MarkerMapLayer(ICoreAPI api) : MapLayer(api);

public class WaypointMapLayer(ICoreAPI api) : MarkerMapLayer(api)
{
    public List<Waypoint> ownWaypoints = new();
    private List<MapComponent> wayPointComponents = new();

    public override string LayerGroupCode => "waypoints";

    /// <summary>The server sends the player's whole waypoint list; one component is made per waypoint.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDataFromServer(byte[] data)
    {
        ownWaypoints = SerializerUtil.Deserialize<List<Waypoint>>(data);
        wayPointComponents = ownWaypoints.Select(waypoint => (MapComponent)new WaypointMapComponent(waypoint)).ToList();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Render(GuiElementMap mapElem, float dt)
    {
        foreach (var component in wayPointComponents)
        {
            component.Render(mapElem, dt);
        }
    }
}

public abstract class MapComponent
{
    public abstract void Render(GuiElementMap map, float dt);
}

public class WaypointMapComponent(Waypoint waypoint) : MapComponent
{
    private readonly Waypoint waypoint = waypoint;

    public override void Render(GuiElementMap map, float dt) => map.DrawnWaypoints.Add(waypoint);
}

/// <summary>Each frame starts an empty list of drawn waypoints, then renders every layer.</summary>
public class GuiElementMap(List<MapLayer> mapLayers, ICoreClientAPI capi, ElementBounds bounds) : GuiElement(capi, bounds)
{
    public List<Waypoint> DrawnWaypoints { get; } = new();
    public BlockPos Center { get; private set; }

    public void CenterMapTo(BlockPos pos) => Center = pos;

    public override void RenderInteractiveElements(float deltaTime)
    {
        DrawnWaypoints.Clear();
        foreach (var layer in mapLayers)
        {
            layer.Render(this, deltaTime);
        }
    }
}

/// <summary>
/// Opening composes the map under "mapElem", lets each layer add its extras, then opens and raises
/// OnOpened.
/// </summary>
public class GuiDialogWorldMap(ICoreClientAPI capi, List<MapLayer> mapLayers) : GuiDialog(capi)
{
    public override string ToggleKeyCombinationCode => "worldmapdialog";

    public override bool TryOpen()
    {
        var bounds = ElementBounds.Fixed(0, 0, 1200, 800);
        SingleComposer = capi.Gui.CreateCompo("worldmap", bounds)
            .AddInteractiveElement(new GuiElementMap(mapLayers, capi, bounds.FlatCopy()), "mapElem");
        foreach (var layer in mapLayers)
        {
            layer.ComposeDialogExtras(this, SingleComposer);
        }

        SingleComposer.Compose();
        return base.TryOpen();
    }
}
