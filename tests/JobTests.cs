/*
 * One test for each job in JOBS.md, driven as a player drives the mod through the stand-in game.
 */
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using static ObdaNix.Tests.Game;

namespace ObdaNix.Tests;

/// <summary>
/// Each test follows one job as a player would do it, and checks the result through the legend
/// labels, the waypoints drawn in the next frame, or the map's centre.
/// </summary>
public class JobTests
{
    /// <summary>
    /// The Sample waypoints as the legend shows them by default: grouped by title, sorted by name,
    /// with the three Copper waypoints folded into one row that carries its count.
    /// </summary>
    private static string[] SampleLabels => ["Copper (3)", "Home", "Iron ore", "Trader"];

    [Fact]
    public void Job01_StartWritesOrReadsTheConfigAndPatchesUntilDispose()
    {
        using (var game = new Game())
        {
            var config = JObject.Parse(File.ReadAllText(Path.Combine(game.ConfigFolder, "obdanix.json")));
            // With no config file present, starting the mod writes one whose icon count per row is
            // 12.
            Assert.Equal(12, (int)config["mapFilterBottomIconCount"]);
            // The legend width follows that count: 12 icons of 24, plus 11 gaps of 2, plus 32, so
            // 288 + 22 + 32 = 342.
            Assert.Equal(24 * 12 + 11 * 2 + 32, game.Container(MapFilterDialog.WaypointLegendContainerKey).Bounds.fixedWidth);

            // Hiding Home leaves five of six drawn; once the mod is disposed the map draws all six
            // again, so the hiding no longer applies.
            game.Press(game.VisibilityOf("Home"));
            Assert.Equal(5, game.Drawn.Count);
            game.Mod.Dispose();
            Assert.Equal(6, game.Drawn.Count);
        }

        // A config that asks for two icons per row is read instead of written.
        using (var game = new Game("{ \"mapFilterBottomIconCount\": 2 }"))
        {
            // Camp brings a third icon, tent, so the grid needs a second row.
            game.Send([.. Sample, Wp("Camp", "tent", 1, 0, 0, 0)]);
            var rows = game.Container(MapFilterDialog.WaypointIconsContainerKey).Elements
                .OfType<GuiElementToggleButton>().Where(b => b.Icon != "").Select(b => b.Bounds.fixedY);
            // Two icons share the first row at 28 and the third wraps 30 lower to 58; the width
            // shrinks to 24 × 2 + 2 + 32 = 82.
            Assert.Equal([28.0, 28.0, 58.0], rows);
            Assert.Equal(24 * 2 + 2 + 32, game.Container(MapFilterDialog.WaypointLegendContainerKey).Bounds.fixedWidth);
        }
    }

    [Fact]
    public void Job02_PanelOpensClosesAndRefreshesWithTheMap()
    {
        using var game = new Game();
        var composer = game.Panel.SingleComposer;
        // Empty texts are skipped; By name is the sort drop-down's current choice.
        Assert.Equal(
            ["Waypoints", "x", "By name", .. SampleLabels, "Show or hide by icon", "Show all", "Hide all"],
            composer.AllElements().OfType<GuiElementTextBase>().Select(t => t.Text).Where(t => t != ""));
        Assert.Equal("Search waypoints", composer.GetTextInput(MapFilterDialog.WaypointIconsSearchTextKey).PlaceHolderText);
        Assert.NotNull(composer.GetScrollbar(MapFilterDialog.WaypointScrollbarKey));
        // One icon button for each of the two icons in Sample; the two with no icon are the text
        // buttons that Job10 presses.
        Assert.Equal(["wpHome", "wpPick", "", ""], game.Container(MapFilterDialog.WaypointIconsContainerKey).Elements.OfType<GuiElementToggleButton>().Select(b => b.Icon));

        // House keeps the guid Home100 that Wp gave Home, so the set of guids is unchanged; the
        // row keeps the old title until a second of frames has passed.
        game.Send([Wp("House", "home", 0xFF0000, 100, 64, -40, "Home100"), .. Sample.Skip(1)]);
        Assert.Contains("Home", game.Labels);
        game.Host.RunFrames(1);
        Assert.Contains("House", game.Labels);

        // The panel opens and closes with the map, but pressing its own title bar closes only the
        // panel.
        game.Map.TryClose();
        Assert.False(game.Panel.IsOpened());
        game.Map.TryOpen();
        Assert.True(game.Panel.IsOpened());
        game.Press(game.Panel.SingleComposer.Elements.OfType<GuiElementDialogTitleBar>().Single());
        Assert.False(game.Panel.IsOpened());
        Assert.True(game.Map.IsOpened());
    }

    [Fact]
    public void Job03_WaypointsFromTheLayerAndFromPacketsFormGroups()
    {
        using var game = new Game();
        Assert.Equal(SampleLabels, game.Labels);

        game.Send([.. Sample, Wp("Copper", "pick", 0xFF8000, 1, 2, 3)]);
        Assert.Equal(["Copper (4)", "Home", "Iron ore", "Trader"], game.Labels);

        game.Map.TryClose();
        // Replaced while the map is closed, the layer's own waypoints form the legend on the next
        // open; the two Camps differ in colour, so they stay two rows.
        game.Layer.ownWaypoints = [Wp("Camp", "tent", 1, 0, 0, 0), Wp("Camp", "tent", 2, 5, 0, 0)];
        game.Map.TryOpen();
        Assert.Equal(["Camp", "Camp"], game.Labels);
    }

    [Fact]
    public void Job04_SearchFiltersIgnoringCaseSpacesAndPunctuationUntilCleared()
    {
        using var game = new Game();
        var search = game.Panel.SingleComposer.GetTextInput(MapFilterDialog.WaypointIconsSearchTextKey);
        // Case, spaces and the hyphen are ignored, so the input compares as ironor, which Iron ore
        // contains.
        search.SetValue(" iRON-o r");
        game.Host.RunFrames(0.1f);
        Assert.Equal(["Iron ore"], game.Labels);

        // The panel's only text button clears the search, and the full legend comes back.
        game.Press(game.Panel.SingleComposer.Elements.OfType<GuiElementTextButton>().Single());
        Assert.Equal("", game.Panel.SingleComposer.GetTextInput(MapFilterDialog.WaypointIconsSearchTextKey).GetText());
        Assert.Equal(SampleLabels, game.Labels);
    }

    [Fact]
    public void Job05_DropDownSortsByNameIconHiddenOrShown()
    {
        using var game = new Game();
        // Trader is hidden first, so the hidden-first and shown-first sorts have something to
        // split.
        game.Press(game.VisibilityOf("Trader"));
        var sort = game.Panel.SingleComposer.Elements.OfType<GuiElementDropDown>().Single();

        // Items 0 to 3 sort by name, by icon (home before pick), hidden first and shown first.
        sort.PickItem(1);
        game.Host.RunFrames(0.1f);
        Assert.Equal(["Home", "Trader", "Copper (3)", "Iron ore"], game.Labels);
        sort.PickItem(2);
        game.Host.RunFrames(0.1f);
        Assert.Equal(["Trader", "Home", "Copper (3)", "Iron ore"], game.Labels);
        sort.PickItem(3);
        game.Host.RunFrames(0.1f);
        Assert.Equal(["Home", "Copper (3)", "Iron ore", "Trader"], game.Labels);
        sort.PickItem(0);
        game.Host.RunFrames(0.1f);
        Assert.Equal(SampleLabels, game.Labels);
    }

    [Fact]
    public void Job06_LeftClickOnAGroupIconHidesAndShowsItOnTheMap()
    {
        using var game = new Game();
        // The group is focused before it is hidden, so hiding is checked on the selected group.
        game.Press(game.FocusOf("Copper"));
        game.Press(game.VisibilityOf("Copper"));
        Assert.Equal(["Home 100", "Iron ore -300", "Trader 512"], game.Drawn);
        // The group's toggle is On while it is hidden, and the label counts visible over total, 0
        // of 3.
        Assert.True(((GuiElementToggleButton)game.VisibilityOf("Copper")).On);
        Assert.Equal("Copper (0/3)", game.Labels[0]);

        game.Press(game.VisibilityOf("Copper"));
        Assert.Equal(6, game.Drawn.Count);
    }

    [Fact]
    public void Job07_PositionsOfAGroupAreListedAndHiddenOneByOne()
    {
        using var game = new Game();
        // Right-click lists a group's positions; Home has a single waypoint, so nothing is added.
        game.Press(game.VisibilityOf("Home"), EnumMouseButton.Right);
        Assert.Equal(SampleLabels, game.Labels);

        game.Press(game.VisibilityOf("Copper"), EnumMouseButton.Right);
        // The distances fit the length from 0,0,0: √(250² + 40² + 120²) = √78500 ≈ 280.2, shown as
        // 280; likewise √106569 ≈ 326 and √168329 ≈ 410.
        Assert.Equal(
            ["Copper (3)", "#1: 250, 40, 120 (280m)", "#2: 310, 38, 95 (326m)", "#3: -75, 52, 400 (410m)", "Home", "Iron ore", "Trader"],
            game.Labels);

        // Hiding one position drops only that waypoint from the map, and the visible count to 2/3.
        game.Press(game.PositionToggleOf("#2"));
        Assert.Equal("Copper (2/3)", game.Labels[0]);
        Assert.Equal(["Copper 250", "Copper -75"], game.Drawn.Where(d => d.StartsWith("Copper")));

        game.Press(game.PositionToggleOf("#1"));
        game.Press(game.PositionToggleOf("#3"));
        Assert.Equal("Copper (0/3)", game.Labels[0]);
        // With every position hidden one by one, the group's own toggle shows hidden too.
        Assert.True(((GuiElementToggleButton)game.VisibilityOf("Copper")).On);
        Assert.DoesNotContain(game.Drawn, d => d.StartsWith("Copper"));

        // Showing one position again brings back only that waypoint, at 310.
        game.Press(game.PositionToggleOf("#2"));
        Assert.Equal("Copper (1/3)", game.Labels[0]);
        Assert.Equal(["Copper 310"], game.Drawn.Where(d => d.StartsWith("Copper")));

        // A second right-click folds the positions away, leaving the four group rows.
        game.Press(game.VisibilityOf("Copper"), EnumMouseButton.Right);
        Assert.Equal(4, game.Labels.Count);
    }

    [Fact]
    public void Job08_FocusStepsThroughVisiblePositionsThenNoneAndKeepsTheMapCentred()
    {
        using var game = new Game();
        game.Press(game.VisibilityOf("Copper"), EnumMouseButton.Right);
        game.Press(game.PositionToggleOf("#2"));

        // Focus steps through visible positions only: #1, then #3, skipping the hidden #2, then
        // none, which puts the centre at 0,0,0, then round again; [x=1] names the focused
        // position.
        game.Press(game.FocusOf("Copper"));
        Assert.Equal(new BlockPos(250, 40, 120), game.MapElement.Center);
        Assert.Equal("Copper (2/3) [x=1]", game.Labels[0]);
        game.Press(game.FocusOf("Copper"));
        Assert.Equal(new BlockPos(-75, 52, 400), game.MapElement.Center);
        game.Press(game.FocusOf("Copper"));
        Assert.Equal(new BlockPos(0, 0, 0), game.MapElement.Center);
        Assert.Equal("Copper (2/3)", game.Labels[0]);
        game.Press(game.FocusOf("Copper"));
        Assert.Equal(new BlockPos(250, 40, 120), game.MapElement.Center);

        // A position row focuses its own waypoint directly.
        game.Press(game.FocusOf("#3"));
        Assert.Equal(new BlockPos(-75, 52, 400), game.MapElement.Center);
        // Moving the map away does not last: after a few frames it is centred on the focus again.
        game.MapElement.CenterMapTo(new BlockPos(9, 9, 9));
        game.Host.RunFrames(0.2f);
        Assert.Equal(new BlockPos(-75, 52, 400), game.MapElement.Center);
    }

    [Fact]
    public void Job09_IconGridHidesAndShowsEveryGroupWithThatIcon()
    {
        using var game = new Game();
        // The pick icon covers Copper and Iron ore, so both groups go and their rows' toggles show
        // hidden.
        game.Press(game.IconToggle("wpPick"));
        Assert.Equal(["Home 100", "Trader 512"], game.Drawn);
        Assert.True(((GuiElementToggleButton)game.VisibilityOf("Iron ore")).On);

        game.Press(game.IconToggle("wpPick"));
        Assert.Equal(6, game.Drawn.Count);
    }

    [Fact]
    public void Job10_AllOffHidesEverythingAndDropsFocusAllOnShowsEverything()
    {
        using var game = new Game();
        game.Press(game.FocusOf("Home"));
        Assert.Equal(new BlockPos(100, 64, -40), game.MapElement.Center);

        // Hide all also clears the selection, and the centre goes back to 0,0,0.
        game.Press(game.TextButton("obdanix:waypoint-icons-toggle-all-off"));
        Assert.Empty(game.Drawn);
        Assert.Null(((MapFilterDialog)game.Panel).SelectedWaypointGroup);
        Assert.Equal(new BlockPos(0, 0, 0), game.MapElement.Center);

        // Show all draws all six again and leaves the legend as it was.
        game.Press(game.TextButton("obdanix:waypoint-icons-toggle-all-on"));
        Assert.Equal(6, game.Drawn.Count);
        Assert.Equal(SampleLabels, game.Labels);
    }

    [Fact]
    public void Job11_ScrollbarMovesTheLegendRows()
    {
        using var game = new Game();
        var firstRow = game.Rows[0];
        var top = firstRow.Bounds.renderY;

        // Scrolling by 52 moves the rows up by the same 52.
        game.Panel.SingleComposer.GetScrollbar(MapFilterDialog.WaypointScrollbarKey).ScrollTo(52);
        Assert.Equal(top - 52, firstRow.Bounds.renderY);
    }

    /// <summary>
    /// A map component whose every render takes at least 110 ms, so a frame that draws it is slow.
    /// </summary>
    private class SlowComponent : MapComponent
    {
        public int Renders;

        public override void Render(GuiElementMap map, float dt)
        {
            Renders++;
            Thread.Sleep(110);
        }
    }

    [Fact]
    public void Job12_MapDrawsOtherComponentsSkipsInactiveLayersAndLogsSlowPasses()
    {
        using var game = new Game();
        var lines = game.Host.Api.Logger.Lines;
        // The frames run so far were fast and wrote no timing log.
        Assert.DoesNotContain(lines, l => l.Contains("Aggregated"));

        var slow = new SlowComponent();
        // Added to the layer's private component list by reflection; Drawn runs one frame, so it
        // renders once, and the waypoints drawn still number six.
        Traverse.Create(game.Layer).Field<List<MapComponent>>("wayPointComponents").Value.Add(slow);
        Assert.Equal(6, game.Drawn.Count);
        Assert.Equal(1, slow.Renders);
        // The log nests the inner measurement under the outer one, two spaces deeper, as
        // ActionTimer's stack does.
        var log = lines.Single(l => l.Contains("Aggregated time measurement"));
        Assert.Matches(@"\n Render Waypoints: \d+ms\n   GetDisabledWaypointComponents: \d+ms", log);

        // An inactive layer is skipped: nothing is drawn and the slow component is not rendered
        // again.
        game.Layer.Active = false;
        Assert.Empty(game.Drawn);
        Assert.Equal(1, slow.Renders);
    }
}
