/*
 * Replaces the waypoint map layer's Render with a Harmony prefix that draws the layer itself and
 * always skips the game's own version. It draws the components that are not waypoints first. It
 * then draws every waypoint component except those that match a disabled group from
 * ObdaNixModSystem and those whose position a similar group lists as hidden. Waypoint data is
 * read by reflection from each component's private waypoint field. The whole pass, and the
 * disabled-group lookup inside it, is timed with an ActionTimer that is handed to
 * ObdaNixModSystem.LogTimerAggregated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ObdaNix.Patches;

[HarmonyPatch(typeof(WaypointMapLayer), "Render")]
internal class WaypointMapLayerPatch
{
    [HarmonyPrefix]
    public static bool Render(WaypointMapLayer __instance, List<MapComponent> ___wayPointComponents, GuiElementMap mapElem, float dt)
    {
        if (!__instance.Active)
        {
            // Returning false from a Harmony prefix skips the original Render, so an inactive
            // layer draws nothing at all.
            return false;
        }

        if (__instance is null)
        {
            return true;
        }

        var actionTimer = new InstanceUtils.ActionTimer();

        actionTimer.Begin("Render Waypoints");

        var waypointMapComponents = ___wayPointComponents
            .OfType<WaypointMapComponent>()
            .ToList();

        // Timed as an action nested under Render Waypoints, so it is logged at one deeper level.
        var disabledComponents = actionTimer.Run(() => GetDisabledWaypointComponents(waypointMapComponents), "GetDisabledWaypointComponents");

        RenderOtherComponents(___wayPointComponents, mapElem, dt);

        RenderEnabledWaypoints(mapElem, dt, waypointMapComponents, disabledComponents);

        actionTimer.End();

        ObdaNixModSystem.LogTimerAggregated(actionTimer);

        // False stops the game's Render from drawing the waypoints a second time.
        return false;
    }

    private static void RenderEnabledWaypoints(GuiElementMap mapElem, float dt, List<WaypointMapComponent> waypointMapComponents, List<WaypointMapComponent> disabledComponents)
    {
        var waypointGroups = ObdaNixModSystem.GetWaypointsGroupsState();

        // A component matched by several disabled groups appears more than once in
        // disabledComponents, but Except treats that list as a set, so the duplicates change
        // nothing.
        var waypointMapComponentsEnabled = waypointMapComponents
            .Except(disabledComponents);

        foreach (var enabledComponent in waypointMapComponentsEnabled)
        {
            var waypoint = ExtractWaypoint(enabledComponent);

            // A waypoint outside every disabled group is still skipped when a similar group lists
            // its exact position as hidden.
            if (waypointGroups.Any(g => g.IsSimilar(waypoint) && g.HiddenPositions.Any(hp => hp.Equals(waypoint.Position))))
            {
                continue;
            }

            enabledComponent.Render(mapElem, dt);
        }
    }

    private static List<WaypointMapComponent> GetDisabledWaypointComponents(List<WaypointMapComponent> waypointMapComponents)
    {
        var list = new List<WaypointMapComponent>(waypointMapComponents.Count);

        var disabledWaypointGroups = ObdaNixModSystem.GetDisabledWaypointGroups();
        foreach (var disabledGroup in disabledWaypointGroups)
        {
            // Every component is tested against every disabled group, so the cost grows with the
            // number of groups times the number of components.
            var componentsToAdd = waypointMapComponents
                .Where(component => ExtractWaypoint(component) is { } waypoint && disabledGroup.IsSimilar(waypoint))
                .ToList();

            list.AddRange(componentsToAdd);
        }

        return list;
    }

    private static Waypoint ExtractWaypoint(WaypointMapComponent x)
    {
        // Reads the private waypoint field on the component's runtime type by reflection; a null
        // value or one that is not a Waypoint throws InvalidOperationException instead of
        // returning null.
        return AccessTools.Field(x.GetType(), "waypoint").GetValue(x) as Waypoint ?? throw new InvalidOperationException();
    }

    private static void RenderOtherComponents(List<MapComponent> wayPointComponents, GuiElementMap mapElem, float dt)
    {
        var otherComponents = wayPointComponents
            .Where(x => x is not WaypointMapComponent)
            .ToList();

        foreach (var otherComponent in otherComponents)
        {
            otherComponent.Render(mapElem, dt);
        }
    }
}
