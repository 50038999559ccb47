/*
 * Harmony postfix on WaypointMapLayer.OnDataFromServer. After the game has handled a waypoint
 * packet, it deserializes the same bytes as a waypoint list and passes that list to the mod
 * system.
 */
using HarmonyLib;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace ObdaNix.Patches;

/// <summary>
/// Patch WaypointMapLayer, so we also get stored waypoints
/// </summary>
[HarmonyPatch(typeof(WaypointMapLayer), "OnDataFromServer")]
internal class OnDataFromServerPatch
{
    [HarmonyPostfix]
    public static void OnDataFromServer(WaypointMapLayer __instance, byte[] data)
    {
        ObdaNixModSystem.UpdateWaypoints(SerializerUtil.Deserialize<List<Waypoint>>(data));
    }
}
