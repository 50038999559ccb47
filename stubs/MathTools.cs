/*
 * Stands in for the game's API (Vintagestory.API.MathTools): positions with value equality and
 * the colour conversions that the mod calls. It is not the game.
 */
using Newtonsoft.Json;

namespace Vintagestory.API.MathTools;

/// <summary>A record, so positions from different packets compare equal by their coordinates.</summary>
public record Vec3d(double X, double Y, double Z)
{
    [JsonIgnore]
    public BlockPos AsBlockPos => new((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));
}

public record BlockPos(int X, int Y, int Z);

public static class ColorUtil
{
    /// <summary>The low 24 bits as #RRGGBB.</summary>
    public static string Int2Hex(int color) => "#" + (color & 0xFFFFFF).ToString("X6");

    /// <summary>#RRGGBB or #RRGGBBAA as red, green, blue and alpha from 0 to 1; alpha defaults to 1.</summary>
    public static double[] Hex2Doubles(string hex)
    {
        var digits = hex.TrimStart('#');
        var rgba = new double[] { 1, 1, 1, 1 };
        for (int i = 0; i < digits.Length / 2 && i < 4; i++)
        {
            rgba[i] = Convert.ToInt32(digits.Substring(i * 2, 2), 16) / 255.0;
        }

        return rgba;
    }
}
