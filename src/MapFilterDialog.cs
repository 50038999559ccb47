/*
 * Side panel tied to the world map dialog: it opens and closes with the map and lists waypoint
 * groups filtered by search text, ordered by the chosen sort option. ComposeDialog builds the
 * layout once per open. RenderLegendContent then refills the legend and icon containers, driven by
 * a one-second tick, by search or sort changes through zero-delay callbacks, and by the mod
 * system's recompose event. The selected group and a per-group focus index, stored under a
 * "Title_Icon_Color" key, are read by a repeating callback that keeps the map centred on the
 * focused position. Through its context interface the dialog hands layout constants, selection
 * state and actions to the builders that draw the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using ObdaNix.Utils;
using ObdaNix.InstanceUtils;

namespace ObdaNix;

public class MapFilterDialog : GuiDialog, IMapFilterDialogContext
{
    public const string WaypointLegendContainerKey = "waypoint-legend-container";
    public const string WaypointIconsContainerKey = "waypoint-icons-container";
    public const string WaypointIconsSortingKey = "waypoint-icons-sort-sorting";
    public const string WaypointIconsSearchTextKey = "waypoint-icons-filter-search-input";
    public const string WaypointScrollbarKey = "waypoint-scrollbar";

    public const double RowItemHeight = 24;
    public const double RowItemPadding = 2;
    public const double IconListItemHeight = 28;
    public const double ScrollbarWidth = 10;
    public const double ButtonPadding = 2;
    public const double PanePadding = 8;

    public const string DimmedColorHex = "#888888";
    public const string VeryDimmedColorHex = "#444444";
    public const string FocusColorHex = "#FF0000";

    public const float IconZPosition = 50;
    public const double IconPaddingPercent = 0.15;

    /// <summary>
    /// Maps a group key to the index into that group's Positions that has focus. A missing key is
    /// read as 0.
    /// </summary>
    private readonly Dictionary<string, int> groupFocusIndices = new();
    private readonly GuiDialogWorldMap guiDialogWorldMap;
    private WaypointGroup contextMenuGroup;
    private string searchText = "";
    /// <summary>
    /// Set while a centering callback chain is running, so StartCenteringCallback never starts a
    /// second chain.
    /// </summary>
    private bool isCentering = false;
    public WaypointGroup SelectedWaypointGroup;
    private SortOption sortOption;
    /// <summary>
    /// Id of the pending one-second refresh callback, or null when none is queued.
    /// </summary>
    private long? tickCallbackId;
    /// <summary>
    /// Id of the pending step of the centering chain, so closing can cancel it.
    /// </summary>
    private long? centeringCallbackId;

    private int RowItemCount => ObdaNixModSystem.Config?.MapFilterBottomIconCount ?? 12;
    /// <summary>
    /// With the default 12 items: 24*12 + 11*2 + 32 = 342.
    /// </summary>
    public double ContentWidth => (RowItemHeight * RowItemCount) + ((RowItemCount - 1) * RowItemPadding) + 32;

    public override bool PrefersUngrabbedMouse => true;
    public override string ToggleKeyCombinationCode => null;

    public ICoreClientAPI ClientApi { get; }

    WaypointGroup IMapFilterDialogContext.ContextMenuGroup
    {
        get => this.contextMenuGroup;
        set => this.contextMenuGroup = value;
    }

    WaypointGroup IMapFilterDialogContext.SelectedWaypointGroup
    {
        get => SelectedWaypointGroup;
        set => SelectedWaypointGroup = value;
    }

    IDictionary<string, int> IMapFilterDialogContext.GroupFocusIndices => this.groupFocusIndices;

    double IMapFilterDialogContext.RowItemHeight => RowItemHeight;
    double IMapFilterDialogContext.RowItemPadding => RowItemPadding;
    double IMapFilterDialogContext.IconListItemHeight => IconListItemHeight;
    double IMapFilterDialogContext.ButtonPadding => ButtonPadding;
    double IMapFilterDialogContext.ContentWidth => ContentWidth;
    int IMapFilterDialogContext.RowItemCount => RowItemCount;
    string IMapFilterDialogContext.DimmedColorHex => DimmedColorHex;
    string IMapFilterDialogContext.VeryDimmedColorHex => VeryDimmedColorHex;
    string IMapFilterDialogContext.FocusColorHex => FocusColorHex;
    float IMapFilterDialogContext.IconZPosition => IconZPosition;
    double IMapFilterDialogContext.IconPaddingPercent => IconPaddingPercent;

    void IMapFilterDialogContext.RenderLegendContent() => this.RenderLegendContent();
    void IMapFilterDialogContext.UpdateMapCenter(WaypointGroup waypointGroup, int index) => this.UpdateMapCenter(waypointGroup, index);
    void IMapFilterDialogContext.StartCenteringCallback() => this.StartCenteringCallback();
    void IMapFilterDialogContext.DisableGroup(WaypointGroup waypointGroup, bool recomposeGui) => ObdaNixModSystem.DisableWaypointGroup(waypointGroup, recomposeGui);
    void IMapFilterDialogContext.EnableGroup(WaypointGroup waypointGroup, bool recomposeGui) => ObdaNixModSystem.EnableWaypointGroup(waypointGroup, recomposeGui);

    /// <summary>
    /// With a null key only the selection changes and any stored index is kept; either way the map
    /// recentres at once on the given index.
    /// </summary>
    void IMapFilterDialogContext.SetFocus(WaypointGroup waypointGroup, int index, string key)
    {
        this.SelectedWaypointGroup = waypointGroup;
        if (key != null)
        {
            this.groupFocusIndices[key] = index;
        }

        this.UpdateMapCenter(waypointGroup, index);
    }

    public MapFilterDialog(ICoreClientAPI clientApi, GuiDialogWorldMap guiDialogWorldMap) : base(clientApi)
    {
        ObdaNixModSystem.Log("Creating dialog");
        this.ClientApi = clientApi;
        this.guiDialogWorldMap = guiDialogWorldMap;
        // The panel follows the map's open and close events and also rebuilds whenever the mod
        // system asks for a legend recompose.
        this.guiDialogWorldMap.OnOpened += this.OnShouldOpen;
        this.guiDialogWorldMap.OnClosed += this.OnShouldClose;
        ObdaNixModSystem.OnShouldRecomposeLegend += () => this.RenderLegendContent();
    }

    private void OnShouldOpen()
    {
        // The panel opens only when the world map is shown as a dialog, not in any other dialog
        // type.
        if (this.guiDialogWorldMap.DialogType != EnumDialogType.Dialog)
        {
            return;
        }

        // Opening must come before composing, because RenderLegendContent returns early unless the
        // dialog is open.
        _ = this.TryOpen();
        this.ComposeDialog();
        // A selection that survived an earlier open resumes centering straight away.
        if (this.SelectedWaypointGroup != null)
        {
            this.StartCenteringCallback();
        }

        // Start tick callback for periodic updates while dialog is open
        this.tickCallbackId = this.ClientApi.Event.RegisterCallback(this.OnTick, 1000);
    }

    /// <summary>
    /// A one-shot callback that re-registers itself each time, so the legend refreshes about once a
    /// second until the dialog closes.
    /// </summary>
    private void OnTick(float deltaTime)
    {
        // Only refresh if dialog is open
        if (!this.IsOpened())
        {
            this.tickCallbackId = null;
            return;
        }

        this.RenderLegendContent();

        // Re-register callback for next update
        this.tickCallbackId = this.ClientApi.Event.RegisterCallback(this.OnTick, 1000);
    }

    private void OnShouldClose()
    {
        // Cancelling the pending step and clearing the flag lets the next open start a new
        // centering chain.
        this.isCentering = false;
        if (this.centeringCallbackId.HasValue)
        {
            this.ClientApi.Event.UnregisterCallback(this.centeringCallbackId.Value);
            this.centeringCallbackId = null;
        }
        if (this.tickCallbackId.HasValue)
        {
            this.ClientApi.Event.UnregisterCallback(this.tickCallbackId.Value);
            this.tickCallbackId = null;
        }

        _ = this.TryClose();
    }

    public void ClearContextMenu()
    {
        this.contextMenuGroup = null;
    }

    /// <summary>
    /// Builds the whole layout beside the world map, then fills it through RenderLegendContent.
    /// With avoidFocus, no element of this dialog is left focused afterwards.
    /// </summary>
    public void ComposeDialog(bool avoidFocus = false)
    {
        var timer = new ActionTimer();
        timer.Begin("Render Dialog");

        var sortOptions = ObdaNixModSystem.GetSortOptions();
        ElementBounds comboBounds = this.GetComboElementBounds(this.guiDialogWorldMap.SingleComposer);
        ElementBounds inset = ElementBounds.Fill.WithFixedPadding(GuiStyle.ElementToDialogPadding);
        inset.BothSizing = ElementSizing.FitToChildren;

        // Search bounds
        ElementBounds textInputBounds = ElementBounds.Fixed(0, 0, 175, 35);
        // The clear button sits 5 to the right of the 175-wide search box and is 20 wide.
        ElementBounds buttonBounds = textInputBounds.RightCopy(5, 0, 0, 0).WithFixedSize(20, 35);
        var textInput = new GuiElementTextInput(
            this.ClientApi,
            textInputBounds,
            this.OnSearchTextChanged,
            CairoFont.SmallButtonText(EnumButtonStyle.Normal));
        _ = textInput.SetPlaceHolderText(Lang.Get("obdanix:waypoint-icons-search-placeholder"));
        var searchClearButton = new GuiElementTextButton(
            this.ClientApi,
            Lang.Get("obdanix:waypoint-icons-clear-search"),
            CairoFont.SmallButtonText(EnumButtonStyle.Normal),
            CairoFont.SmallButtonText(EnumButtonStyle.Normal),
            () =>
            {
                // The clear button calls OnSearchTextChanged directly, so the search state is
                // reset as well as the box.
                textInput.SetValue("", true);
                this.OnSearchTextChanged("");
                return true;
            },
            buttonBounds,
            EnumButtonStyle.Small);

        // Sorting bounds
        string[] names = [.. sortOptions.Select(x => x.option.ToString())];
        string[] values = [.. sortOptions.Select(x => x.option.GetTranslation())];
        int index = sortOptions.IndexOf(x => x.option == this.sortOption);

        // Legend bounds
        double fullHeight = this.ClientApi.Gui.WindowBounds.InnerHeight / 2;
        double legendHeight = (fullHeight * 2) / 3; // Use 2/3 of the height for the legend
        double iconsHeight = fullHeight / 3;
        ElementBounds sortDropdownBounds = textInputBounds.BelowCopy(0, PanePadding, 0, 0);

        // Legend bounds
        ElementBounds legendContainerBounds = sortDropdownBounds.BelowCopy(0, PanePadding, 0, 0).WithFixedWidth(this.ContentWidth).WithFixedHeight(fullHeight);
        ElementBounds overrideLegendBounds = legendContainerBounds.WithFixedHeight(legendHeight);
        ElementBounds iconsContainerBounds = overrideLegendBounds.BelowCopy(0, PanePadding, 0, 0).WithFixedHeight(iconsHeight);

        // The legend container sits inside a clip region so rows scrolled past the inset are cut
        // off. The scrollbar is placed just right of that region.
        this.SingleComposer = this.ClientApi.Gui.CreateCompo("map-filter-dialog", comboBounds)
            .AddShadedDialogBG(inset, false, 5.0, 0.75f)
            .AddDialogTitleBar(Lang.Get("obdanix:maplayer-waypoints"), this.OnShouldClose)
            .BeginChildElements(inset.WithFixedPosition(0.0, GuiStyle.TitleBarHeight)) // Indent a bit so the title bar bg peeks through
            .AddInteractiveElement(textInput, WaypointIconsSearchTextKey) // Display the search text box
            .AddInteractiveElement(searchClearButton)
            .AddDropDown(
                names,
                values,
                index,
                this.OnSortSelectionChanged,
                sortDropdownBounds,
                WaypointIconsSortingKey)
            .AddInset(overrideLegendBounds.FlatCopy(), 2, 0.85f)
            .BeginClip(overrideLegendBounds.WithFixedPadding(RowItemPadding)) // Define clip region around container
            .AddContainer(legendContainerBounds.ForkChild(), WaypointLegendContainerKey) // Large container for waypoints
            .EndClip()
            .AddVerticalScrollbar(
                this.WaypointGroups_OnScroll,
                overrideLegendBounds.RightCopy().WithFixedWidth(ScrollbarWidth),
                WaypointScrollbarKey) // Add scrollbar next to clip region
            .AddContainer(
                iconsContainerBounds.WithFixedPadding(RowItemPadding),
                WaypointIconsContainerKey)
            .EndChildElements();

        // The shared timer is passed in so legend timings are logged within this dialog's timing.
        this.RenderLegendContent(timer);
        // The freshly composed text input starts empty, so the stored search text is written back
        // into it.
        this.SingleComposer.GetTextInput(WaypointIconsSearchTextKey).SetValue(this.searchText);
        this.SingleComposer.Enabled = true;
        if (avoidFocus)
        {
            this.SingleComposer.UnfocusOwnElements();
        }

        timer.End();
        ObdaNixModSystem.LogTimerAggregated(timer);
    }

    /// <summary>
    /// Rebuilds both containers from the current sort, search and selection, then resizes the
    /// scrollbar to fit the new rows. Nothing is done while the dialog is closed or has no
    /// composer.
    /// </summary>
    public void RenderLegendContent(ActionTimer actionTimer = null)
    {
        if (!this.IsOpened())
        {
            return;
        }

        actionTimer ??= new ActionTimer();
        actionTimer.Begin("Render Legend Content");

        GuiComposer composer = this.SingleComposer;
        if (composer == null)
        {
            actionTimer.End();
            return;
        }

        // First check if the focused marker being rendered is invalid. If so, remove it from the dialog
        if (this.SelectedWaypointGroup != null)
        {
            // Key format shared with the centering callbacks, for example "Home_<icon>_<color>".
            string key = this.SelectedWaypointGroup.Title + "_" + this.SelectedWaypointGroup.Icon + "_" + this.SelectedWaypointGroup.Color.ToString();
            int currentIndex = this.groupFocusIndices.GetValueOrDefault(key, 0);
            // When positions have been removed so the stored index is past the end, the selection
            // is dropped.
            if (currentIndex >= this.SelectedWaypointGroup.Positions.Count)
            {
                this.SelectedWaypointGroup = null;
            }
        }

        GuiElementContainer container = composer.GetContainer(WaypointLegendContainerKey);
        if (container == null)
        {
            // Without the legend container the composer is only recomposed and no rows are drawn
            // this time.
            actionTimer.Run(() => composer.ReCompose(), "Composer.ReCompose (no container)");
            actionTimer.End();
            return;
        }

        GuiElementContainer waypointIconListContainer = composer.GetContainer(WaypointIconsContainerKey);
        actionTimer.Run(() =>
        {
            // Old child elements are disposed before the lists are cleared, so their resources are
            // freed.
            container.Dispose();
            container.Clear();
            waypointIconListContainer.Dispose();
            waypointIconListContainer.Clear();
        }, "ClearContainers");

        List<WaypointGroup> waypointGroups = ObdaNixModSystem.GetWaypointGroups(this.sortOption, this.searchText, this.SelectedWaypointGroup, actionTimer);

        // Sync SelectedWaypointGroup with the actual group from the list if they match
        if (this.SelectedWaypointGroup != null)
        {
            // The selection is replaced by the matching instance from the fresh list. It becomes
            // null when no listed group IsSimilar to it.
            WaypointGroup actualGroup = waypointGroups.FirstOrDefault(g => g.IsSimilar(this.SelectedWaypointGroup));
            this.SelectedWaypointGroup = actualGroup;
        }

        actionTimer.Run(() => WaypointGroupGuiBuilder.DrawWaypointGroups(this, waypointGroups, container), "DrawWaypointGroups");
        actionTimer.Run(() => WaypointGroupGuiBuilder.DrawIconList(this, waypointIconListContainer, waypointGroups), "DrawIconList");
        actionTimer.Run(() => composer.ReCompose(), "Composer.ReCompose");

        // Visible height is the legend's two thirds of half the window, and content height is one
        // row plus padding per group. For example, 20 groups give 20 * 26 = 520.
        float fullHeight = Convert.ToSingle(this.ClientApi.Gui.WindowBounds.InnerHeight / 2);
        var rowHeightActual = Convert.ToSingle(waypointGroups.Count * (RowItemHeight + RowItemPadding));

        GuiElementScrollbar waypointGroupsScrollbar = composer.GetScrollbar(WaypointScrollbarKey);
        waypointGroupsScrollbar?.SetHeights(fullHeight * 2 / 3, rowHeightActual);

        actionTimer.End();
        ObdaNixModSystem.LogTimerAggregated(actionTimer);
    }

    private ElementBounds GetComboElementBounds(GuiComposer compo)
    {
        // The panel sits 10 units right of the map dialog's right edge and 110 below its top,
        // converted from screen pixels by the GUI scale.
        double renderX = compo.Bounds.renderX + compo.Bounds.OuterWidth;
        double x = renderX / RuntimeEnv.GUIScale + ScrollbarWidth;
        double y = compo.Bounds.renderY / RuntimeEnv.GUIScale + 110;
        return ElementStdBounds.AutosizedMainDialog
            .WithFixedPosition(x, y)
            .WithAlignment(EnumDialogArea.None);
    }

    private void OnSearchTextChanged(string value)
    {
        // When CompareIgnoreCaseAndWhitespace reports the texts equal, no rebuild is queued.
        if (this.searchText.CompareIgnoreCaseAndWhitespace(value))
        {
            return;
        }

        this.searchText = value;
        // The rebuild runs in a zero-delay callback, so it happens after the text input's own
        // event handling has finished.
        _ = this.ClientApi.Event.RegisterCallback(_ => this.RenderLegendContent(), 0);
    }

    private void OnSortSelectionChanged(string code, bool selected) => this.SetSortOptionByString(code);

    private void SetSortOptionByString(string value, bool recomposeGui = true)
    {
        // Single throws unless exactly one sort option's name matches the code.
        this.sortOption = ObdaNixModSystem.GetSortOptions().Single(x => x.option.ToString() == value).option;

        if (recomposeGui)
        {
            _ = this.ClientApi.Event.RegisterCallback(_ => this.RenderLegendContent(), 0);
        }
    }

    private void WaypointGroups_OnScroll(float scrollAmount)
    {
        GuiElementContainer container = this.SingleComposer?.GetContainer(WaypointLegendContainerKey);
        if (container == null)
        {
            return;
        }

        // The container moves up by the scroll amount. Scrolling 52 puts it at -52, hiding two
        // 26-high rows above the clip.
        container.Bounds.fixedY = -scrollAmount; // This will scroll our container up or down
        container.Bounds.CalcWorldBounds();
    }

    /// <summary>
    /// Centres the map on the group's position at index. For a null group or an index out of range
    /// it centres on the player instead.
    /// </summary>
    private void UpdateMapCenter(WaypointGroup waypointGroup, int index)
    {
        if (this.guiDialogWorldMap.SingleComposer.GetElement("mapElem") is not GuiElementMap guiMap)
        {
            return;
        }

        // Update map center if a selected waypoint locations has been set for a group
        if (waypointGroup != null && index >= 0 && index < waypointGroup.Positions.Count)
        {
            Vec3d position = waypointGroup.Positions[index];
            guiMap.CenterMapTo(position.AsBlockPos);
        }
        else
        {
            guiMap.CenterMapTo(this.ClientApi.World.Player.Entity.Pos.AsBlockPos);
        }
    }

    /// <summary>
    /// Centres on the selected group's focused position in a zero-delay callback, then hands over
    /// to StartCenteringCallback_Internal, which repeats every 100 ms. The chain ends and the flag
    /// clears once the dialog closes or the selection becomes null.
    /// </summary>
    private void StartCenteringCallback()
    {
        if (this.isCentering)
        {
            return;
        }

        this.isCentering = true;
        this.centeringCallbackId = this.ClientApi.Event.RegisterCallback(_ =>
        {
            if (this.IsOpened() && this.SelectedWaypointGroup != null)
            {
                var guiMap = this.guiDialogWorldMap.SingleComposer.GetElement("mapElem") as GuiElementMap;

                // Update map center if a selected waypoint locations has been set for a group
                string groupKey = this.SelectedWaypointGroup.Title + "_" + this.SelectedWaypointGroup.Icon + "_" + this.SelectedWaypointGroup.Color.ToString();
                int currentIndex = this.groupFocusIndices.GetValueOrDefault(groupKey, 0);
                // A stored index past the end of Positions falls back to the player's position.
                if (currentIndex < this.SelectedWaypointGroup.Positions.Count)
                {
                    Vec3d position = this.SelectedWaypointGroup.Positions[currentIndex];
                    guiMap?.CenterMapTo(position.AsBlockPos);
                }
                else
                {
                    guiMap?.CenterMapTo(this.ClientApi.World.Player.Entity.Pos.AsBlockPos);
                }

                // Set the events rolling again, but give it just a little delay to make sure it doesn't take instantly
                this.centeringCallbackId = this.ClientApi.Event.RegisterCallback(_ => this.StartCenteringCallback_Internal(), 100);
            }
            else
            {
                this.isCentering = false;
            }
        }, 0);
    }

    /// <summary>
    /// One step of the repeating centering chain. It has the same body as the first step and keeps
    /// re-registering itself 100 ms later while the dialog is open and a group is selected.
    /// </summary>
    private void StartCenteringCallback_Internal()
    {
        if (this.IsOpened() && this.SelectedWaypointGroup != null)
        {
            var guiMap = this.guiDialogWorldMap.SingleComposer.GetElement("mapElem") as GuiElementMap;

            // Update map center if a selected waypoint locations has been set for a group
            string groupKey = this.SelectedWaypointGroup.Title + "_" + this.SelectedWaypointGroup.Icon + "_" + this.SelectedWaypointGroup.Color.ToString();
            int currentIndex = this.groupFocusIndices.GetValueOrDefault(groupKey, 0);
            if (currentIndex < this.SelectedWaypointGroup.Positions.Count)
            {
                Vec3d position = this.SelectedWaypointGroup.Positions[currentIndex];
                guiMap?.CenterMapTo(position.AsBlockPos);
            }
            else
            {
                guiMap?.CenterMapTo(this.ClientApi.World.Player.Entity.Pos.AsBlockPos);
            }

            // Set the events rolling again, but give it just a little delay to make sure it doesn't take instantly
            this.centeringCallbackId = this.ClientApi.Event.RegisterCallback(_ => this.StartCenteringCallback_Internal(), 100);
        }
        else
        {
            this.isCentering = false;
        }
    }

    /// <summary>
    /// Render, mouse and keyboard events reach this panel only while the world map is open as well.
    /// </summary>
    public override bool ShouldReceiveRenderEvents()
        => base.ShouldReceiveRenderEvents() && this.guiDialogWorldMap.IsOpened();

    public override bool ShouldReceiveMouseEvents()
        => base.ShouldReceiveMouseEvents() && this.guiDialogWorldMap.IsOpened();

    public override bool ShouldReceiveKeyboardEvents()
        => base.ShouldReceiveKeyboardEvents() && this.guiDialogWorldMap.IsOpened();
}
