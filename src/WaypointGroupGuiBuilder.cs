/*
 * Builds the waypoint-group rows and icon grid of the map filter panel and connects their buttons
 * to visibility and focus changes. Each group row has a visibility toggle, a focus button and a
 * label, and the group chosen by right-click also gets one sub-row per position. State lives in
 * the dialog context and mod system: disabled groups, each group's HiddenPositions, the selected
 * group and per-key focus indices. Handlers change that state, then schedule RenderLegendContent
 * in a zero-delay callback so the panel is rebuilt from it. A focus index equal to a group's
 * position count means no position is focused.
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

namespace ObdaNix;

/// <summary>
/// Provides methods for building and manipulating the Waypoint Group GUI elements within the Map Filter dialog.
/// </summary>
public static class WaypointGroupGuiBuilder
{
    #region ===== Public Methods =====

    /// <summary>
    /// Entry point for the group list: all rows go into a fresh inner container, so the list's size
    /// follows the number of rows and expanded sub-rows.
    /// </summary>
    public static void DrawWaypointGroups(
        IMapFilterDialogContext context,
        List<WaypointGroup> waypointGroups,
        GuiElementContainer container)
    {
        // With no groups, an empty text element is added so the container still gets one child.
        if (waypointGroups.Count == 0)
        {
            container.Add(new GuiElementStaticText(context.ClientApi, "", EnumTextOrientation.Left, ElementBounds.Empty, CairoFont.WhiteSmallishText()));
            return;
        }

        // Both axes use FitToChildren sizing, so the inner container is sized by the rows added
        // below it.
        var containerBounds = ElementBounds.Fixed(0, 0, 0, 10);
        containerBounds.verticalSizing = ElementSizing.FitToChildren;
        containerBounds.horizontalSizing = ElementSizing.FitToChildren;
        var innerContainer = new GuiElementContainer(context.ClientApi, containerBounds);
        container.Add(innerContainer, -1);

        DrawWaypointGroupsInternal(context, innerContainer, waypointGroups);
    }

    /// <summary>
    /// Draws the list of available waypoint icons and the toggle-all buttons.
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="container">GUI container to add the elements to</param>
    /// <param name="waypointGroups">List of available groups to extract icons and reference from</param>
    public static void DrawIconList(IMapFilterDialogContext context, GuiElementContainer container, List<WaypointGroup> waypointGroups)
    {
        // Each icon appears once however many groups share it, sorted with the default string
        // order so the grid keeps the same layout between rebuilds.
        var distinctOrderedIcons = waypointGroups.Select(x => x.Icon).Distinct().Order().ToList();

        var titleBounds = ElementBounds.Fixed(0, 0, context.ContentWidth, context.RowItemHeight);
        container.Add(new GuiElementStaticText(context.ClientApi, Lang.Get("obdanix:waypoint-icons-info"), EnumTextOrientation.Left, titleBounds, CairoFont.WhiteDetailText()));

        // Chunk splits the icons into rows of RowItemCount: with a count of 4, ten icons give rows
        // of 4, 4 and 2.
        var chunkedIcons = distinctOrderedIcons.Chunk(context.RowItemCount);
        // The first icon row starts one row height plus 4 below the title; each cell then advances
        // by the icon size plus RowItemPadding, across and down.
        var positionY = context.RowItemHeight + 4;
        
        foreach (var icons in chunkedIcons)
        {
            double positionX = 0;
            foreach (var icon in icons)
            {
                DrawIcon(context, container, waypointGroups, icon, positionX, positionY);
                positionX += context.RowItemPadding + context.IconListItemHeight;
            }
            positionY += context.RowItemPadding + context.IconListItemHeight;
        }

        // Draw Toggle All buttons at the very bottom of the icon list
        var allButtonBounds = ElementBounds.Fixed(0, positionY + 4, context.ContentWidth / 2 - context.ButtonPadding, 16);
        // Each button takes half the content width less ButtonPadding, and the second sits right of
        // the first by ButtonPadding. Both handlers act only on press.
        var showAllButton = new GuiElementToggleButton(context.ClientApi, "", Lang.Get("obdanix:waypoint-icons-toggle-all-on"), CairoFont.SmallButtonText(EnumButtonStyle.Normal), b => WaypointGroups_OnEnableAll(context, b), allButtonBounds, false);
        container.Add(showAllButton);
        var hideAllButton = new GuiElementToggleButton(context.ClientApi, "", Lang.Get("obdanix:waypoint-icons-toggle-all-off"), CairoFont.SmallButtonText(EnumButtonStyle.Normal), b => WaypointGroups_OnDisableAll(context, b), allButtonBounds.RightCopy(context.ButtonPadding), false);
        container.Add(hideAllButton);
    }
    #endregion

    #region ===== Drawing Logic =====

    /// <summary>
    /// Draws the actual list contents of the waypoint groups (using a single column).
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="container">GUI container to add the elements to</param>
    /// <param name="waypointGroups">Datasource waypoint list</param>
    private static void DrawWaypointGroupsInternal(
        IMapFilterDialogContext context,
        GuiElementContainer container,
        List<WaypointGroup> waypointGroups)
    {
        // Bounds pass through every row by reference: the first row starts at the top with
        // RowItemHeight, and each later row is placed below whatever was drawn last, including the
        // previous group's sub-rows.
        ElementBounds? currentBounds = null;
        foreach (var waypointGroup in waypointGroups)
        {
            var key = waypointGroup.Key;
            currentBounds = currentBounds?.BelowCopy(0, context.RowItemPadding) ?? ElementBounds.Fixed(0, 0, 0, context.RowItemHeight);

            DrawWaypointGroupRow(context, container, waypointGroup, ref currentBounds, key);

            // Optional context menu
            if (context.ContextMenuGroup?.IsSimilar(waypointGroup) == true)
            {
                // Only the group matched by ContextMenuGroup gets its position list; this call
                // moves currentBounds down to its last sub-row.
                DrawWaypointGroupContextMenu(context, container, waypointGroup, ref currentBounds, key);
            }
        }
    }

    private static void DrawWaypointGroupRow(
        IMapFilterDialogContext context,
        GuiElementContainer container,
        WaypointGroup waypointGroup,
        ref ElementBounds bounds,
        string key)
    {
        // The group's integer colour goes through hex to a double array, the form
        // CairoFont.WithColor takes.
        var groupColor = ColorUtil.Hex2Doubles(ColorUtil.Int2Hex(waypointGroup.Color));
        // Icon names are wp plus the icon with its first letter upper-cased; the sub-rows and the
        // icon grid use the same rule.
        var iconName = "wp" + StringUtil.UcFirst(waypointGroup.Icon);
        
        // Row layout: a square visibility button of side RowItemHeight, a square focus button
        // after RowItemPadding, then the label with a wide fixed width of 2500.
        var toggleBounds = bounds.FlatCopy().WithFixedWidth(context.RowItemHeight);
        container.Add(CreateGroupVisibilityButton(context, waypointGroup, iconName, groupColor, toggleBounds, key));
        var isGroupDisabled = ObdaNixModSystem.IsWaypointGroupDisabled(waypointGroup);
        var focusBounds = toggleBounds.RightCopy(context.RowItemPadding).WithFixedWidth(context.RowItemHeight);
        AddFocusButtonAndIcon(context, container, waypointGroup, focusBounds, key, isGroupDisabled);
        
        string labelText = GetGroupLabelText(context, waypointGroup, key);
        var labelBounds = focusBounds.RightCopy(context.RowItemPadding).WithFixedHeight(context.RowItemHeight).WithFixedWidth(2500);
        container.Add(new GuiElementStaticText(context.ClientApi, labelText, EnumTextOrientation.Left, labelBounds, CairoFont.WhiteDetailText()));
    }

    /// <summary>
    /// Draws one indented sub-row per position, each with its own hide toggle, focus button and
    /// coordinates label. bounds moves down once per sub-row, so the caller carries on below the
    /// last one.
    /// </summary>
    private static void DrawWaypointGroupContextMenu(
        IMapFilterDialogContext context,
        GuiElementContainer container,
        WaypointGroup waypointGroup,
        ref ElementBounds bounds,
        string key)
    {
        bool isGroupFocused = context.SelectedWaypointGroup?.IsSimilar(waypointGroup) == true;
        var iconName = "wp" + StringUtil.UcFirst(waypointGroup.Icon);

        for (int i = 0; i < waypointGroup.Positions.Count; i++)
        {
            // A per-iteration copy, so each lambda captures its own position number rather than
            // the shared for-loop variable.
            var index = i;
            var position = waypointGroup.Positions[i];
            bounds = bounds.BelowCopy(0, context.RowItemPadding);
            
            // Sub-rows are indented by one RowItemHeight relative to the group row.
            var subToggleBounds = bounds.FlatCopy().WithFixedOffset(context.RowItemHeight, 0).WithFixedWidth(context.RowItemHeight);
            var subFocusBounds = subToggleBounds.RightCopy(context.RowItemPadding).WithFixedWidth(context.RowItemHeight);

            // A position counts as hidden when it is in HiddenPositions or the whole group is
            // disabled, because every disable path here clears HiddenPositions first.
            bool isHidden = waypointGroup.HiddenPositions.Contains(position) || ObdaNixModSystem.IsWaypointGroupDisabled(waypointGroup);
            // A missing focus entry reads as 0, so the first position shows as focused when this
            // group is selected without a stored index.
            bool isPositionFocused = isGroupFocused && GetFocusIndex(context, key, 0) == i;
            var groupColor = ColorUtil.Hex2Doubles(ColorUtil.Int2Hex(waypointGroup.Color));
            // Focus marker colour: the focus colour for the focused position, otherwise very
            // dimmed when hidden and dimmed when visible.
            var markerColor = ColorUtil.Hex2Doubles(isHidden ? context.VeryDimmedColorHex : context.DimmedColorHex);
            var focusColor = ColorUtil.Hex2Doubles(context.FocusColorHex);

            // On mirrors isHidden, so toggling on hides the position and toggling off shows it
            // again.
            var buttonPositionToggle = new GuiElementToggleButton(context.ClientApi, "", "", CairoFont.WhiteDetailText().WithColor(groupColor), b => OnIndividualVisibilityToggled(context, waypointGroup, position, b, index, key), subToggleBounds, true)
            {
                On = isHidden,
            };

            var positionFocusButton = new GuiElementRightClickableToggleButton(context.ClientApi, "", "", CairoFont.WhiteDetailText().WithColor(isPositionFocused ? focusColor : markerColor), b =>
            {
                // Clicking the focused position passes a null group and the position count, the
                // no-focus index; clicking any other position focuses it. Both cases then recentre
                // the map and rebuild the panel after the handler returns.
                if (isPositionFocused)
                {
                    context.SetFocus(null, waypointGroup.Positions.Count, key);
                }
                else
                {
                    context.SetFocus(waypointGroup, index, key);
                }
                context.StartCenteringCallback();
                context.ClientApi.Event.RegisterCallback(_ => context.RenderLegendContent(), 0);
            }, subFocusBounds, _ => { }, false)
            {
                // Hidden positions cannot be focused.
                Enabled = !isHidden,
            };

            // Straight-line distance from the player entity; coordinates and distance are cast to
            // int, which truncates toward zero, so the third position at X -40.7, 57.9 m away,
            // prints like #3: 120, 64, -40 (57m).
            var distance = context.ClientApi.World.Player.Entity.Pos.DistanceTo(position);
            var displayValues = $"#{i + 1}: {(int)position.X}, {(int)position.Y}, {(int)position.Z} ({(int)distance}m)";

            container.Add(buttonPositionToggle);
            container.Add(new GuiElementColoredIcon(context, iconName, groupColor, subToggleBounds));
            container.Add(positionFocusButton);
            container.Add(new GuiElementColoredIcon(context, "wpX", isPositionFocused ? focusColor : markerColor, subFocusBounds));
            container.Add(new GuiElementStaticText(context.ClientApi, displayValues, EnumTextOrientation.Left, subFocusBounds.RightCopy(context.RowItemPadding).WithFixedHeight(context.RowItemHeight).WithFixedWidth(2500), CairoFont.WhiteDetailText()));
        }
    }

    /// <summary>
    /// Left click toggles the whole group's visibility and right click opens or closes its position
    /// list. The button starts on when the mod system holds a disabled entry for the group.
    /// </summary>
    private static GuiElementRightClickableToggleButton CreateGroupVisibilityButton(
        IMapFilterDialogContext context,
        WaypointGroup waypointGroup,
        string iconName,
        double[] color,
        ElementBounds bounds,
        string key)
    {
        return new GuiElementRightClickableToggleButton(
            context.ClientApi,
            iconName,
            "",
            CairoFont.WhiteDetailText().WithColor(color),
            isToggled => OnWaypointGroupButtonToggle(context, waypointGroup, key, isToggled),
            bounds,
            _ => OnWaypointGroupButtonRightClick(context, waypointGroup),
            true)
        { On = ObdaNixModSystem.GetDisabledWaypointGroup(waypointGroup) is not null };
    }

    /// <summary>
    /// Draws the focus button and its marker icon in the same bounds. Left click selects the group
    /// or cycles its focus; right click opens or closes the position list for any group, even one
    /// with a single position. The button is disabled for disabled groups.
    /// </summary>
    private static void AddFocusButtonAndIcon(
        IMapFilterDialogContext context,
        GuiElementContainer container,
        WaypointGroup waypointGroup,
        ElementBounds bounds,
        string key,
        bool isGroupDisabled)
    {
        bool isGroupFocused = context.SelectedWaypointGroup?.IsSimilar(waypointGroup) == true;
        var focusIndex = GetFocusIndex(context, key, 0);
        // The focus colour is used only when this group is selected and the stored index points at
        // a real position; an index equal to the count means nothing is focused.
        var markerColorHex = isGroupFocused && focusIndex < waypointGroup.Positions.Count 
            ? context.FocusColorHex 
            : isGroupDisabled ? context.VeryDimmedColorHex : context.DimmedColorHex;
        
        var focusButton = new GuiElementRightClickableToggleButton(
            context.ClientApi,
            "",
            "",
            CairoFont.WhiteDetailText().WithColor(ColorUtil.Hex2Doubles(markerColorHex)),
            b => OnFocusButtonClicked(context, waypointGroup, b, key),
            bounds,
            b => 
            {
                ObdaNixModSystem.Log($"Right-clicked {waypointGroup.Title}");
                // Closes the list when this group already has it, otherwise moves it to this
                // group, then rebuilds the panel.
                context.ContextMenuGroup = context.ContextMenuGroup?.IsSimilar(waypointGroup) == true ? null : waypointGroup;
                context.ClientApi.Event.RegisterCallback(_ => context.RenderLegendContent(), 0);
            },
            false)
        { Enabled = !isGroupDisabled };
        
        container.Add(focusButton);
        container.Add(new GuiElementColoredIcon(context, "wpX", ColorUtil.Hex2Doubles(markerColorHex), bounds));
    }

    /// <summary>
    /// Counts and the focus number are added only for groups with more than one position.
    /// </summary>
    private static string GetGroupLabelText(IMapFilterDialogContext context, WaypointGroup waypointGroup, string key)
    {
        var isGroupDisabled = ObdaNixModSystem.IsWaypointGroupDisabled(waypointGroup);
        string labelText = waypointGroup.Title;
        
        if (waypointGroup.Positions.Count > 1)
        {
            // A disabled group counts as zero visible. With 5 positions and 2 hidden the label
            // reads Title (3/5); with none hidden, Title (5); when disabled, Title (0/5).
            var visiblePositionCount = isGroupDisabled ? 0 : waypointGroup.Positions.Count - waypointGroup.HiddenPositions.Count;
            if (visiblePositionCount == waypointGroup.Positions.Count)
            {
                labelText += $" ({waypointGroup.Positions.Count})";
            }
            else
            {
                labelText += $" ({visiblePositionCount}/{waypointGroup.Positions.Count})";
            }

            // Shows the 1-based focused position: a stored index of 2 adds [x=3], while the
            // no-focus index equal to the count adds nothing.
            var focusIndex = GetFocusIndex(context, key, 0);
            if (context.SelectedWaypointGroup?.IsSimilar(waypointGroup) == true && focusIndex < waypointGroup.Positions.Count)
            {
                labelText += $" [x={focusIndex + 1}]";
            }
        }
        return labelText;
    }

    /// <summary>
    /// One icon toggle of the grid. Its handler acts on every group with that icon at once and
    /// passes recomposeGui false.
    /// </summary>
    private static void DrawIcon(
        IMapFilterDialogContext context,
        GuiElementContainer container,
        List<WaypointGroup> waypointGroups,
        string icon,
        double positionX,
        double positionY)
    {
        var iconName = "wp" + StringUtil.UcFirst(icon);
        var iconBounds = ElementBounds.Fixed(positionX, positionY, context.IconListItemHeight, context.IconListItemHeight);
        
        var button = new GuiElementToggleButton(context.ClientApi, iconName, "", CairoFont.WhiteDetailText(), isToggled =>
        {
            if (isToggled)
            {
                // Hiding by icon resets each group's single-position hides, disables the group and
                // drops its focus if it was selected, using the count as the no-focus index.
                waypointGroups.Where(x => x.Icon == icon).Foreach(x =>
                {
                    x.HiddenPositions.Clear();
                    context.DisableGroup(x, recomposeGui: false);
                    if (context.SelectedWaypointGroup?.IsSimilar(x) == true)
                    {
                        context.SetFocus(null, x.Positions.Count, x.Key);
                    }
                });
            }
            else
            {
                // Showing by icon also clears single-position hides, so every position of those
                // groups becomes visible.
                waypointGroups.Where(x => x.Icon == icon).Foreach(x =>
                {
                    x.HiddenPositions.Clear();
                    context.EnableGroup(x, recomposeGui: false);
                });
            }
            context.ClientApi.Event.RegisterCallback(_ => context.RenderLegendContent(), 0);
        }, iconBounds, true);
        
        // The initial state comes from the mod system, computed over all groups that share the
        // icon.
        button.On = ObdaNixModSystem.IsIconDisabled(icon, waypointGroups);
        container.Add(button);
    }
    #endregion

    #region ===== Event Handlers =====

    /// <summary>
    /// Handles the global toggling of a waypoint group's visibility.
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="waypointGroup">The waypoint group being toggled</param>
    /// <param name="key">The unique identifier for the waypoint group's focus state</param>
    /// <param name="isToggled">True to disable (hide), False to enable (show)</param>
    private static void OnWaypointGroupButtonToggle(IMapFilterDialogContext context, WaypointGroup waypointGroup, string key, bool isToggled)
    {
        // The change runs in a zero-delay callback instead of inside the click handler.
        // HiddenPositions is cleared in both directions, so a group toggle shows or hides all of
        // its positions together. DisableGroup and EnableGroup do not recompose, so the panel is
        // rebuilt once, after the focus change.
        context.ClientApi.Event.RegisterCallback(_ =>
        {
            waypointGroup.HiddenPositions.Clear();
            if (isToggled)
            {
                context.DisableGroup(waypointGroup, recomposeGui: false);
                if (context.SelectedWaypointGroup?.IsSimilar(waypointGroup) == true)
                {
                    context.SetFocus(null, waypointGroup.Positions.Count, key);
                }
            }
            else
            {
                context.EnableGroup(waypointGroup, recomposeGui: false);
            }
            context.RenderLegendContent();
        }, 0);
    }

    private static void OnWaypointGroupButtonRightClick(IMapFilterDialogContext context, WaypointGroup waypointGroup)
    {
        // Only groups with more than one position get a position list; a second right click on the
        // same group closes it.
        if (waypointGroup.Positions.Count > 1)
        {
            context.ContextMenuGroup = context.ContextMenuGroup?.IsSimilar(waypointGroup) == true ? null : waypointGroup;
            context.ClientApi.Event.RegisterCallback(_ => context.RenderLegendContent(), 0);
        }
    }

    /// <summary>
    /// Handles the logic for when the focus button is clicked on a waypoint group row.
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="waypointGroup">The waypoint group for which the focus button was clicked</param>
    /// <param name="enabled">True to enable focus, False to disable focus</param>
    /// <param name="key">The unique identifier for the waypoint group's focus state</param>
    private static void OnFocusButtonClicked(IMapFilterDialogContext context, WaypointGroup waypointGroup, bool enabled, string key)
    {
        ObdaNixModSystem.Log($"Focus button clicked for {waypointGroup.Title}. State: {enabled}, Current Selected: {context.SelectedWaypointGroup?.Title ?? "None"}");

        // A click on the already selected group cycles its focus whatever the button state;
        // otherwise the toggle state picks select or deselect.
        if (context.SelectedWaypointGroup?.IsSimilar(waypointGroup) == true)
        {
            CycleFocus(context, waypointGroup, key);
        }
        else if (enabled)
        {
            SelectFocusGroup(context, waypointGroup, key);
        }
        else
        {
            DeselectFocusGroup(context, waypointGroup);
        }
    }
    #endregion

    #region ===== State Management =====

    /// <summary>
    /// Cycles the focused waypoint to the next available position, skipping hidden ones.
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="waypointGroup">Target waypoint group to cycle focus on</param>
    /// <param name="key">The unique identifier for the waypoint group's focus state</param>
    private static void CycleFocus(IMapFilterDialogContext context, WaypointGroup waypointGroup, string key)
    {
        // Indices run from 0 to the position count, where the count means nothing is focused, so
        // stepping wraps through that empty slot. With 3 positions, 1 goes to 2, 2 goes to 3 (no
        // focus) and 3 goes to 0. A missing entry reads as 0.
        var focusIndex = GetFocusIndex(context, key, 0) + 1;
        focusIndex %= (waypointGroup.Positions.Count + 1);
        
        if (waypointGroup.Positions.Count - waypointGroup.HiddenPositions.Count > 0)
        {
            // Skips hidden positions and stops at the count at the latest, so it ends even when
            // every later position is hidden. With 3 positions and the second hidden, stepping
            // from 0 gives 1, which is skipped to 2.
            while (focusIndex < waypointGroup.Positions.Count && waypointGroup.HiddenPositions.Contains(waypointGroup.Positions[focusIndex]))
            {
                focusIndex++;
                focusIndex %= (waypointGroup.Positions.Count + 1);
            }
        }
        else
        {
            // With every position hidden nothing can be focused, so the index goes straight to the
            // no-focus value.
            focusIndex = waypointGroup.Positions.Count;
        }

        // Reaching the count passes a null group instead of this one.
        context.SetFocus(focusIndex == waypointGroup.Positions.Count ? null : waypointGroup, focusIndex, key);
        context.ClientApi.Event.RegisterCallback(_ => context.RenderLegendContent(), 0);
    }

    /// <summary>
    /// Selects a group as the primary focus and centers the map on its first visible position.
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="waypointGroup">Target waypoint group to select</param>
    /// <param name="key">The unique identifier for the waypoint group's focus state</param>
    private static void SelectFocusGroup(IMapFilterDialogContext context, WaypointGroup waypointGroup, string key)
    {
        var focusIndex = 0;
        // Finds the first position not in HiddenPositions: with three positions and the first two
        // hidden, focus starts at 2. If all are hidden, the index ends at the count and a null
        // group is passed.
        while (focusIndex < waypointGroup.Positions.Count && waypointGroup.HiddenPositions.Contains(waypointGroup.Positions[focusIndex]))
        {
            focusIndex++;
        }
        context.SetFocus(focusIndex == waypointGroup.Positions.Count ? null : waypointGroup, focusIndex, key);
        context.StartCenteringCallback();
        context.ClientApi.Event.RegisterCallback(_ => context.RenderLegendContent(), 0);
    }

    private static void DeselectFocusGroup(IMapFilterDialogContext context, WaypointGroup waypointGroup)
    {
        // Passes a null group and -1 without a key, then rebuilds the panel.
        context.SetFocus(null, -1);
        context.ClientApi.Event.RegisterCallback(_ => context.RenderLegendContent(), 0);
    }
    #endregion

    #region ===== Event Handlers =====

    /// <summary>
    /// Handles individual location visibility toggles within a waypoint group.
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="waypointGroup">The parent waypoint group containing the location</param>
    /// <param name="position">The location coordinates being toggled</param>
    /// <param name="isToggled">True to hide, False to show</param>
    /// <param name="index">The index of the location in the group's list</param>
    /// <param name="key">The unique identifier for the waypoint group's focus state</param>
    private static void OnIndividualVisibilityToggled(IMapFilterDialogContext context, WaypointGroup waypointGroup, Vec3d position, bool isToggled, int index, string key)
    {
        if (isToggled)
        {
            HandleIndividualHide(context, waypointGroup, position, index, key);
        }
        else
        {
            HandleIndividualUnhide(context, waypointGroup, position);
        }

        if (context.SelectedWaypointGroup?.IsSimilar(waypointGroup) == true)
        {
            // After either change, a selected group's map centre is updated for its stored focus
            // index, read as 0 if missing.
            context.UpdateMapCenter(waypointGroup, GetFocusIndex(context, key, 0));
        }

        context.ClientApi.Event.RegisterCallback(_ => context.RenderLegendContent(), 0);
    }

    private static void HandleIndividualHide(IMapFilterDialogContext context, WaypointGroup waypointGroup, Vec3d position, int index, string key)
    {
        // Hiding a position that is already hidden changes nothing.
        if (waypointGroup.HiddenPositions.Contains(position))
        {
            return;
        }
        waypointGroup.HiddenPositions.Add(position);
        // When this hide would leave no position visible, the list is cleared and the whole group
        // is disabled instead. Hiding the third of three positions after the other two ends this
        // way.
        if (waypointGroup.HiddenPositions.Count == waypointGroup.Positions.Count)
        {
            waypointGroup.HiddenPositions.Clear();
            context.DisableGroup(waypointGroup, recomposeGui: false);
        }
        // If the hidden position held focus, focus moves to the no-focus index. The -1 default
        // keeps a missing entry from matching any position.
        if (context.SelectedWaypointGroup?.IsSimilar(waypointGroup) == true && GetFocusIndex(context, key, -1) == index)
        {
            context.SetFocus(null, waypointGroup.Positions.Count, key);
        }
    }

    private static void HandleIndividualUnhide(IMapFilterDialogContext context, WaypointGroup waypointGroup, Vec3d position)
    {
        waypointGroup.HiddenPositions.Remove(position);
        // Showing a position of a disabled group turns it into an enabled group with every other
        // position hidden, so only that position appears. With 4 positions and the second shown,
        // HiddenPositions becomes the first, third and fourth.
        if (ObdaNixModSystem.IsWaypointGroupDisabled(waypointGroup))
        {
            waypointGroup.HiddenPositions.Clear();
            foreach (var otherPosition in waypointGroup.Positions)
            {
                if (!otherPosition.Equals(position))
                {
                    waypointGroup.HiddenPositions.Add(otherPosition);
                }
            }
            context.EnableGroup(waypointGroup, recomposeGui: false);
        }
    }

    /// <summary>
    /// Enables all waypoint groups.
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="onToggled">True when clicked, False when released</param>
    private static void WaypointGroups_OnEnableAll(IMapFilterDialogContext context, bool onToggled)
    {
        if (onToggled)
        {
            // Acts only on press. Enabling everything and rebuilding run in a zero-delay callback
            // after the handler.
            context.ClientApi.Event.RegisterCallback(_ =>
            {
                ObdaNixModSystem.EnableAllGroups();
                context.RenderLegendContent();
            }, 0);
        }
    }

    /// <summary>
    /// Disables all waypoints and clears the focus.
    /// </summary>
    /// <param name="context">Map filter dialog reference state</param>
    /// <param name="onToggled">True when clicked, False when released</param>
    private static void WaypointGroups_OnDisableAll(IMapFilterDialogContext context, bool onToggled)
    {
        if (onToggled)
        {
            context.ClientApi.Event.RegisterCallback(_ =>
            {
                ObdaNixModSystem.DisableAllWaypoints();
                // Focus is cleared along with disabling, so no hidden waypoint stays selected.
                context.SetFocus(null, -1);
                context.RenderLegendContent();
            }, 0);
        }
    }
    #endregion

    #region ===== Private Helpers =====

    private static int GetFocusIndex(IMapFilterDialogContext context, string key, int defaultValue = 0)
    {
        // Callers choose the default: 0 for display and cycling, and -1 where a missing entry must
        // not match a real position.
        return context.GroupFocusIndices.TryGetValue(key, out int index) ? index : defaultValue;
    }
#endregion
}
