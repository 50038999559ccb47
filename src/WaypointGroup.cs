/*
 * Describes one group of waypoints identified by title, icon and colour, with its positions and
 * the subset of them that are hidden.
 */
namespace ObdaNix;

using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

public class WaypointGroup
{
    public required string Title { get; init; }
    public required string Icon { get; init; }
    public int Color { get; init; }

    public List<Vec3d> HiddenPositions { get; } = new();
    public required List<Vec3d> Positions { get; init; }
    public bool IsExcluded { get; set; }

    public override string ToString()
    {
        return $"{{{Title},{Icon},{Color}}}";
    }

    /// <summary>
    /// Positions are ignored, so groups at different places match when their title, icon and colour
    /// are the same. Key joins those same three values.
    /// </summary>
    public bool IsSimilar(WaypointGroup group)
    {
        return Title == group.Title &&
               Icon == group.Icon &&
               Color == group.Color;
    }
    public bool IsSimilar(Waypoint waypoint)
    {
        return Title == waypoint.Title &&
               Icon == waypoint.Icon &&
               Color == waypoint.Color;
    }

    public string Key => $"{Title}_{Icon}_{Color}";
}
