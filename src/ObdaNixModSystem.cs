/*
 * Keeps the client's current waypoint list, builds groups from waypoints that share icon, colour
 * and title, and tracks which groups the player has disabled. StartClientSide sets the static
 * instance, loads the config and applies the Harmony patches. Every static member reaches its
 * state through that instance, so none may be called before it or InitForTesting has run.
 * UpdateWaypoints replaces the list and raises OnShouldRecomposeLegend only when the set of GUIDs
 * changes, and enabling or disabling groups raises it too. GetWaypointGroups rebuilds the groups
 * on each call, carries hidden positions over from the previous result and stores the new groups
 * as shared state.
 */
using HarmonyLib;
using Newtonsoft.Json;
using ObdaNix.Config;
using ObdaNix.InstanceUtils;
using ObdaNix.Utils;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace ObdaNix;

public class ObdaNixModSystem : ModSystem
{
    /// <summary>
    /// Set in StartClientSide or InitForTesting. Static members dereference it without a null
    /// check, except Config.
    /// </summary>
    private static ObdaNixModSystem instance;

    public delegate void ObdaNixModSystemDelegate();
    /// <summary>
    /// Starts with an empty handler, so raising the event never fails on a null delegate when
    /// nothing has subscribed.
    /// </summary>
    public static event ObdaNixModSystemDelegate OnShouldRecomposeLegend = () => { };

    private static ICoreClientAPI clientApi = null;
    private ObdaNixConfig config;

    /// <summary>
    /// Throws a NullReferenceException if read before instance is set.
    /// </summary>
    public static string ModId => instance.Mod.Info.ModID;
    public static string ClientConfigName => ModId + ".json";

    public static ObdaNixConfig Config => instance?.config;

    /// <summary>
    /// Each read creates a new Harmony object. Dispose still removes the patches because UnpatchAll
    /// works by owner id, not by object.
    /// </summary>
    private static Harmony Harmony => new Harmony(ModId);
    /// <summary>
    /// Replaced as a whole on every GetWaypointGroups call. Hidden positions survive only by being
    /// copied from matching old groups.
    /// </summary>
    private List<WaypointGroup> WaypointsGroupsState { get; set; } = new List<WaypointGroup>();
    public List<Waypoint> Waypoints { get; private set; } = new List<Waypoint>();


    /// <summary>
    /// DisableWaypointGroup adds a group only when no similar entry exists, which keeps the
    /// SingleOrDefault lookups from throwing on duplicates.
    /// </summary>
    private readonly List<WaypointGroup> disabledWaypointGroups = new List<WaypointGroup>();

    public MapFilterDialog MapFilterDialog { get; private set; }

    /// <summary>
    /// Null arguments are written as NULL. Without a client logger, as under InitForTesting, output
    /// goes to the console.
    /// </summary>
    public static void Log(params object[] messages)
    {
        var stack = new List<string>(messages.Length);
        foreach (var i in messages)
        {
            if (i != null)
                stack.Add($"{i}");
            else stack.Add("NULL");
        }
        var message = "[ObdaNixModSystem] " + stack.ToJoinedString(", ");
        if (clientApi?.Logger != null)
            clientApi.Logger.Debug("{0}", message);
        else
            Console.WriteLine(message);
    }

    /// <summary>
    /// Matches on title, icon and colour only, so a single waypoint finds the disabled group it
    /// belongs to.
    /// </summary>
    public static WaypointGroup GetDisabledWaypointGroup(Waypoint waypoint)
    {
        if (waypoint == null)
            return null;

        return instance.disabledWaypointGroups.SingleOrDefault(f => f.IsSimilar(waypoint));
    }
    public static WaypointGroup GetDisabledWaypointGroup(WaypointGroup waypointGroup)
    {
        if (waypointGroup == null)
            return null;

        return instance.disabledWaypointGroups.SingleOrDefault(f => f.IsSimilar(waypointGroup));
    }
    public static bool IsWaypointGroupDisabled(WaypointGroup waypointGroup)
    {
        if (waypointGroup == null)
            return false;

        return GetDisabledWaypointGroup(waypointGroup) != null;
    }
    public static bool IsWaypointGroupDisabled(Waypoint waypoint)
    {
        if (waypoint == null)
            return false;

        return GetDisabledWaypointGroup(waypoint) != null;
    }
    /// <summary>
    /// Removes the stored similar entry, which may be a different object from the one passed. The
    /// legend is recomposed only when something was actually removed.
    /// </summary>
    public static void EnableWaypointGroup(WaypointGroup waypointGroup, bool recomposeGui = true)
    {
        Log("Re-enabling waypoint group ", waypointGroup);
        var existingWaypointGroup = GetDisabledWaypointGroup(waypointGroup);
        if (existingWaypointGroup != null)
        {
            instance.disabledWaypointGroups.Remove(existingWaypointGroup);
            if (recomposeGui)
                OnShouldRecomposeLegend();
        }
    }
    /// <summary>
    /// Passing false for recomposeGui lets a caller change several groups and raise the event once.
    /// </summary>
    public static void DisableWaypointGroup(WaypointGroup waypointGroup, bool recomposeGui = true)
    {
        if (GetDisabledWaypointGroup(waypointGroup) != null)
            return;

        Log("Disabling waypoint group", waypointGroup);
        instance.disabledWaypointGroups.Add(waypointGroup);
        if (recomposeGui)
            OnShouldRecomposeLegend();
    }

    /// <summary>
    /// No client API is set, so Config stays null and Log writes to the console.
    /// </summary>
    public static void InitForTesting()
    {
        instance = new ObdaNixModSystem();
    }
    public override void StartClientSide(ICoreClientAPI clientApi)
    {
        instance = this;
        ObdaNixModSystem.clientApi = clientApi;
        // The config is loaded before patching, so patched code can already read Config.
        LoadModConfig();

        Log("ClientSide patch: start");
        Harmony.PatchAll();
        Log("ClientSide patch: done");
    }

    private void LoadModConfig()
    {
        // A missing config file gives null and defaults are created. The result is always stored
        // back, so the file exists afterwards.
        config = clientApi.LoadModConfig<ObdaNixConfig>(ClientConfigName);

        if (config == null)
        {
            config = new ObdaNixConfig();
        }
        clientApi.StoreModConfig(config, ClientConfigName);
    }

    public override void Dispose()
    {
        Log("DISPOSING", "Patches...");
        Harmony.UnpatchAll(ModId);
        Log("DISPOSING", "Done");
    }

    /// <summary>
    /// Uses All, so an icon counts as disabled only when every group with it is disabled. An icon
    /// with no groups at all also returns true.
    /// </summary>
    public static bool IsIconDisabled(string? icon, List<WaypointGroup> allWaypointGroups)
    {
        if (icon == null)
            return false;

        return allWaypointGroups
            .Where(x => x.Icon == icon)
            .All(IsWaypointGroupDisabled);
    }

    /// <summary>
    /// Boolean keys sort false before true. DisabledFirst maps a disabled group to false, so
    /// disabled groups come first.
    /// </summary>
    public static List<(SortOption option, Func<WaypointGroup, object> predicate)> GetSortOptions()
    {
        return
        [
            (SortOption.NameAsc, x => x.Title),
            (SortOption.IconNameAsc, x => x.Icon),
            (SortOption.DisabledFirst, x => !IsWaypointGroupDisabled(x)),
            (SortOption.EnabledFirst, x => IsWaypointGroupDisabled(x))
        ];
    }

    public static List<WaypointGroup> GetWaypointGroups(
        SortOption sortOption,
        string? searchFilter = null,
        WaypointGroup? selectedWaypointGroup = null,
        ActionTimer? actionTimer = null)
    {
        actionTimer ??= new ActionTimer();
        var toIncludeResults = actionTimer.Run(() =>
        {
            // Two waypoints with the same icon, colour and title become one group with two
            // positions.
            var waypointGroups = instance.Waypoints
                .GroupBy(x => new
                {
                    x.Icon,
                    x.Color,
                    x.Title
                })
                .Select(x =>
                {
                    var group = new WaypointGroup
                    {
                        Title = x.Key.Title,
                        Color = x.Key.Color,
                        Icon = x.Key.Icon,
                        Positions = x.Select(wp => wp.Position).ToList()
                    };

                    // Keeps only those hidden positions of the previous similar group that are
                    // still among the current positions, compared with Vec3d equality.
                    var existingGroup = instance.WaypointsGroupsState
                        .FirstOrDefault(g => g.IsSimilar(group));
                    if (existingGroup is not null)
                    {
                        group.HiddenPositions.AddRange(existingGroup.HiddenPositions
                            .Where(hp => group.Positions.Any(p => p.Equals(hp))));
                    }

                    return group;
                })
                .ToList();

            // Stored before the search filter is applied, so the state always holds every group.
            instance.WaypointsGroupsState = waypointGroups;
            var sortOptions = GetSortOptions();
            // Single throws if sortOption has no entry in GetSortOptions.
            var sortOptionTuple = sortOptions.Single(y => y.option == sortOption);
            return waypointGroups
                .OrderBy(x => sortOptionTuple.predicate(x))
                .Where(x => string.IsNullOrWhiteSpace(searchFilter) ||
                            x.Title.ContainsIgnoreCaseAndWhitespace(searchFilter))
                .ToList();
        }, "GetWaypointGroups_Internal");


        // A selected group that the search filtered out is appended, flagged IsExcluded, and the
        // list is sorted again so it still shows.
        if (selectedWaypointGroup is not null &&
            toIncludeResults.Any(w => w.IsSimilar(selectedWaypointGroup)) is false)
        {
            toIncludeResults.Add(new WaypointGroup
            {
                Title = selectedWaypointGroup.Title,
                Icon = selectedWaypointGroup.Icon,
                Color = selectedWaypointGroup.Color,
                Positions = selectedWaypointGroup.Positions,
                IsExcluded = true
            });
            var sortOptions = GetSortOptions();
            var sortOptionTuple = sortOptions.Single(y => y.option == sortOption);
            toIncludeResults = toIncludeResults
                .OrderBy(x => sortOptionTuple.predicate(x))
                .ToList();
        }

        LogTimerAggregated(actionTimer);
        return toIncludeResults;
    }

    /// <summary>
    /// A change is detected when the counts differ or a GUID is missing on either side. The same
    /// GUIDs in another order cause no recompose. Contains is linear, so the comparison is
    /// quadratic in the waypoint count.
    /// </summary>
    public static void UpdateWaypoints(List<Waypoint> waypoints)
    {
        var actionTimer = new ActionTimer();
        actionTimer.Begin("Update Waypoints");
        bool guidsChanged;

        if (instance.Waypoints.Count != waypoints.Count)
        {
            guidsChanged = true;
        }
        else
        {
            var guidsAlreadyStored = instance.Waypoints.Select(x => x.Guid).ToList();
            var newGuids = waypoints.Select(x => x.Guid).ToList();

            guidsChanged = guidsAlreadyStored.Any(x => !newGuids.Contains(x)) ||
                           newGuids.Any(x => !guidsAlreadyStored.Contains(x));
        }

        // The list is replaced even when the GUIDs match, so edited titles or colours reach the
        // next GetWaypointGroups call without a legend event.
        instance.Waypoints = waypoints;
        actionTimer.End();
        LogTimerAggregated(actionTimer);

        if (guidsChanged)
        {
            OnShouldRecomposeLegend();
        }
    }

    /// <summary>
    /// Logs only an outermost timer (Depth 0) whose total reaches 100 ms. For example, 150 ms at
    /// depth 0 is logged, while 90 ms is not.
    /// </summary>
    public static void LogTimerAggregated(ActionTimer actionTimer)
    {
        if (actionTimer.TotalMillis < 100)
            return;

        if (actionTimer.Depth > 0)
            return;

        var stack = actionTimer.GetStack();
        Log($"Aggregated time measurement {actionTimer.TotalMillis}ms\n{stack}\n");
    }

    /// <summary>
    /// Returns copies without hidden positions or IsExcluded. The Positions lists are shared with
    /// the stored groups, not copied.
    /// </summary>
    public static List<WaypointGroup> GetDisabledWaypointGroups()
    {
        return instance.disabledWaypointGroups
            .Select(waypointGroup => new WaypointGroup
            {
                Title = waypointGroup.Title,
                Icon = waypointGroup.Icon,
                Color = waypointGroup.Color,
                Positions = waypointGroup.Positions
            })
            .ToList();
    }

    public static List<WaypointGroup> GetWaypointsGroupsState()
    {
        return instance.WaypointsGroupsState;
    }

    /// <summary>
    /// Clears the disabled list and the hidden positions of the stored groups. Groups absent from
    /// the stored state are left untouched.
    /// </summary>
    public static void EnableAllGroups()
    {
        instance.disabledWaypointGroups.Clear();
        foreach (var group in instance.WaypointsGroupsState)
        {
            group.HiddenPositions.Clear();
        }

        OnShouldRecomposeLegend();
    }
    public static void DisableAllWaypoints()
    {
        // Running this first refreshes the stored state from the current waypoints before every
        // group and position is marked hidden.
        var waypointGroups = GetWaypointGroups(SortOption.EnabledFirst);
        instance.disabledWaypointGroups.Clear();
        instance.disabledWaypointGroups.AddRange(waypointGroups);
        foreach (var group in instance.WaypointsGroupsState)
        {
            group.HiddenPositions.Clear();
            group.HiddenPositions.AddRange(group.Positions);
        }

        if (instance.MapFilterDialog is not null)
        {
            instance.MapFilterDialog.ClearContextMenu();
        }

        OnShouldRecomposeLegend();
    }


    /// <summary>
    /// Creates and registers the dialog only once. Later calls with another world map dialog are
    /// ignored.
    /// </summary>
    public static void CreateDialog(GuiDialogWorldMap guiDialogWorldMap)
    {
        if (instance.MapFilterDialog is not null)
            return;

        instance.MapFilterDialog = new MapFilterDialog(clientApi, guiDialogWorldMap);
        clientApi.Gui.RegisterDialog(instance.MapFilterDialog);
    }
}
