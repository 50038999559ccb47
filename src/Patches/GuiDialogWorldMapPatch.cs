/*
 * Harmony prefix on MapLayer.ComposeDialogExtras. When the client composes the full world map
 * dialog, it creates the mod's filter dialog and feeds it the player's own waypoints.
 */
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace ObdaNix.Patches;

[HarmonyPatch(typeof(MapLayer), "ComposeDialogExtras")]
internal class GuiDialogWorldMapPatch
{
    [HarmonyPrefix]
    public static void ComposeDialogExtras(MarkerMapLayer __instance, ICoreAPI ___api, GuiDialogWorldMap guiDialogWorldMap, GuiComposer compo)
    {
        if (__instance.LayerGroupCode != "waypoints")
        {
            return;
        }

        if (___api.Side != EnumAppSide.Client)
        {
            return;
        }

        if (__instance is WaypointMapLayer waypointLayer)
        {
            if (guiDialogWorldMap.DialogType != EnumDialogType.Dialog)
            {
                return;
            }

            ObdaNixModSystem.CreateDialog(guiDialogWorldMap);
            ObdaNixModSystem.UpdateWaypoints(waypointLayer.ownWaypoints);
        }
    }
}
