/*
 * Declares what parts of the map filter dialog can reach from their host. It exposes the client
 * API, the group under the context menu, the selected group and focus indices stored per string
 * key. It also offers actions to enable or disable a group, optionally recomposing the GUI, to
 * center the map on a group's entry by index and to set focus.
 */
using System.Collections.Generic;
using Vintagestory.API.Client;

namespace ObdaNix;

public interface IMapFilterDialogContext
{
    ICoreClientAPI ClientApi { get; }

    WaypointGroup? ContextMenuGroup { get; set; }
    WaypointGroup? SelectedWaypointGroup { get; set; }

    IDictionary<string, int> GroupFocusIndices { get; }

    void DisableGroup(WaypointGroup waypointGroup, bool recomposeGui = true);

    void RenderLegendContent();

    void UpdateMapCenter(WaypointGroup waypointGroup, int index);

    void EnableGroup(WaypointGroup waypointGroup, bool recomposeGui = true);

    void StartCenteringCallback();

    void SetFocus(WaypointGroup waypointGroup, int index, string? key = null);

    /// <summary>
    /// Fixed layout sizes, hex color strings and icon placement values that the implementer
    /// supplies for drawing rows and icons.
    /// </summary>
    double RowItemHeight { get; }
    double RowItemPadding { get; }
    double IconListItemHeight { get; }
    double ButtonPadding { get; }
    double ContentWidth { get; }
    int RowItemCount { get; }
    string DimmedColorHex { get; }
    string VeryDimmedColorHex { get; }
    string FocusColorHex { get; }
    float IconZPosition { get; }
    double IconPaddingPercent { get; }
}
