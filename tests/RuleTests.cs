/*
 * The rules that the jobs rest on, each test failing when its rule breaks.
 */
using ObdaNix.InstanceUtils;
using ObdaNix.Utils;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using static ObdaNix.Tests.Game;

namespace ObdaNix.Tests;

public class RuleTests
{
    [Fact]
    public void StringUtil_ComparesAndContainsIgnoringCaseSpacesAndPunctuation()
    {
        // Both sides lose case, spaces and punctuation first: Iron Ore and iron-ore both become
        // ironore; null and a string of only spaces and marks both come out empty; digits stay, so
        // Iron and Iron2 differ.
        Assert.True(StringUtil.CompareIgnoreCaseAndWhitespace("Iron Ore", "iron-ore"));
        Assert.True(StringUtil.CompareIgnoreCaseAndWhitespace(null, " !? "));
        Assert.False(StringUtil.CompareIgnoreCaseAndWhitespace("Iron", "Iron2"));

        // Big Iron Ore becomes bigironore, which contains ono; a null needle is found anywhere, a
        // null haystack contains nothing, and a longer needle never fits.
        Assert.True(StringUtil.ContainsIgnoreCaseAndWhitespace("Big Iron Ore", "ON.O"));
        Assert.True(StringUtil.ContainsIgnoreCaseAndWhitespace("Home", null));
        Assert.False(StringUtil.ContainsIgnoreCaseAndWhitespace(null, "h"));
        Assert.False(StringUtil.ContainsIgnoreCaseAndWhitespace("Home", "homes"));
    }

    [Fact]
    public void ActionTimer_NestsLogsOuterFirstAndRefusesAnEndWithNothingOpen()
    {
        var timer = new ActionTimer();
        timer.Begin("outer");
        // Inside Run the inner measurement is open on top of the outer one, so Depth is 2; the
        // timer has not ended until the outer one closes.
        var depth = timer.Run(() => timer.Depth, "inner");
        Assert.Equal(2, depth);
        Assert.False(timer.HasEnded);
        timer.End();

        Assert.True(timer.HasEnded);
        // Outer comes first with one space of indent, inner two spaces deeper; a further End with
        // nothing open throws.
        Assert.Matches(@"^ outer: \d+ms\n   inner: \d+ms$", timer.GetStack());
        Assert.Throws<InvalidOperationException>(timer.End);
    }

    [Fact]
    public void GetWaypointGroups_GroupsSearchesCarriesHiddenPositionsAndKeepsTheSelection()
    {
        // The mod state is static, so each test that uses it calls InitForTesting first.
        ObdaNixModSystem.InitForTesting();
        ObdaNixModSystem.UpdateWaypoints([Wp("A", "x", 1, 1, 0, 0), Wp("A", "x", 1, 2, 0, 0), Wp("A", "x", 2, 3, 0, 0), Wp("B b", "y", 1, 4, 0, 0)]);
        var groups = ObdaNixModSystem.GetWaypointGroups(SortOption.NameAsc);
        // Groups are keyed by title and colour: the two A waypoints of colour 1 form one group of
        // 2, and the A of colour 2 forms its own.
        Assert.Equal(["A 1 2", "A 2 1", "B b 1 1"], groups.Select(g => $"{g.Title} {g.Color} {g.Positions.Count}"));
        // BB finds B b because the space is ignored.
        Assert.Equal(["B b"], ObdaNixModSystem.GetWaypointGroups(SortOption.NameAsc, "BB").Select(g => g.Title));

        // A hidden position added to one result is still there in the next call; once an update
        // drops the position 2,0,0, the list is empty.
        ObdaNixModSystem.GetWaypointGroups(SortOption.NameAsc)[0].HiddenPositions.Add(new Vec3d(2, 0, 0));
        Assert.Equal([new Vec3d(2, 0, 0)], ObdaNixModSystem.GetWaypointGroups(SortOption.NameAsc)[0].HiddenPositions);
        ObdaNixModSystem.UpdateWaypoints([Wp("A", "x", 1, 1, 0, 0), Wp("A", "x", 1, 5, 0, 0), Wp("B b", "y", 1, 4, 0, 0)]);
        Assert.Empty(ObdaNixModSystem.GetWaypointGroups(SortOption.NameAsc)[0].HiddenPositions);

        // A search that matches nothing still returns the selected group, marked as excluded.
        var selected = ObdaNixModSystem.GetWaypointGroups(SortOption.NameAsc, "zzz", groups[2]);
        Assert.Equal("B b", Assert.Single(selected).Title);
        Assert.True(selected[0].IsExcluded);
    }

    [Fact]
    public void UpdateWaypoints_AsksForARecomposeOnlyWhenTheSetOfGuidsChanges()
    {
        ObdaNixModSystem.InitForTesting();
        int recomposes = 0;
        ObdaNixModSystem.ObdaNixModSystemDelegate count = () => recomposes++;
        ObdaNixModSystem.OnShouldRecomposeLegend += count;
        try
        {
            // From no guids to {1, 2} is one recompose; the same guids in another order add none,
            // though the title B2 still arrives; {1, 3} and then {1} each change the set, so three
            // in all.
            ObdaNixModSystem.UpdateWaypoints([Wp("A", "x", 1, 1, 0, 0, "1"), Wp("B", "x", 1, 2, 0, 0, "2")]);
            ObdaNixModSystem.UpdateWaypoints([Wp("B2", "x", 1, 2, 0, 0, "2"), Wp("A", "x", 1, 1, 0, 0, "1")]);
            Assert.Equal(1, recomposes);
            Assert.Equal("B2", ObdaNixModSystem.GetWaypointGroups(SortOption.NameAsc)[1].Title);
            ObdaNixModSystem.UpdateWaypoints([Wp("A", "x", 1, 1, 0, 0, "1"), Wp("C", "x", 1, 3, 0, 0, "3")]);
            ObdaNixModSystem.UpdateWaypoints([Wp("A", "x", 1, 1, 0, 0, "1")]);
            Assert.Equal(3, recomposes);
        }
        finally
        {
            // The event is static, so the handler is removed even when an assertion fails;
            // otherwise later tests would still bump this counter.
            ObdaNixModSystem.OnShouldRecomposeLegend -= count;
        }
    }

    [Fact]
    public void IsIconDisabled_OnlyWhenEveryGroupWithTheIconIsDisabled()
    {
        ObdaNixModSystem.InitForTesting();
        ObdaNixModSystem.UpdateWaypoints([Wp("A", "x", 1, 1, 0, 0), Wp("B", "x", 1, 2, 0, 0), Wp("C", "y", 1, 3, 0, 0)]);
        var groups = ObdaNixModSystem.GetWaypointGroups(SortOption.NameAsc);

        // Icon x belongs to A and B: disabling A alone leaves it enabled, and disabling both
        // disables it. An icon that no group has counts as disabled; a null icon does not.
        ObdaNixModSystem.DisableWaypointGroup(groups[0]);
        Assert.False(ObdaNixModSystem.IsIconDisabled("x", groups));
        ObdaNixModSystem.DisableWaypointGroup(groups[1]);
        Assert.True(ObdaNixModSystem.IsIconDisabled("x", groups));
        Assert.True(ObdaNixModSystem.IsIconDisabled("none", groups));
        Assert.False(ObdaNixModSystem.IsIconDisabled(null, groups));
    }

    [Fact]
    public void Selection_IsDroppedWhenItsFocusIndexPassesTheEnd()
    {
        using var game = new Game();
        game.Press(game.VisibilityOf("Copper"), Vintagestory.API.Common.EnumMouseButton.Right);
        // Focusing #3 marks the label [x=3].
        game.Press(game.FocusOf("#3"));
        Assert.Equal("Copper (3) [x=3]", game.Labels[0]);

        // Removing the waypoint at -75 leaves Copper with two positions, so index 3 passes the
        // end; after a refresh the selection is gone and the label has lost its suffix.
        game.Send(Sample.Where(w => w.Position.X != -75).ToArray());
        game.Host.RunFrames(1.1f);
        Assert.Null(((MapFilterDialog)game.Panel).SelectedWaypointGroup);
        Assert.Equal("Copper (2)", game.Labels[0]);
    }

    [Fact]
    public void ColoredIcon_WithNoSizeIsNeitherDrawnNorFailsOnDispose()
    {
        using var game = new Game();
        // With zero-size bounds, composing, rendering and disposing must all run without throwing.
        var icon = new GuiElementColoredIcon((IMapFilterDialogContext)game.Panel, "wpX", [1, 1, 1, 1], ElementBounds.Fixed(0, 0, 0, 0));
        icon.ComposeElements(null, null);
        icon.RenderInteractiveElements(0.016f);
        icon.Dispose();
    }

    [Fact]
    public void Translation_FallsBackToTheMemberName()
    {
        // An undefined value falls back to its ToString, here 99.
        Assert.Equal("99", ((SortOption)99).GetTranslation());
    }
}
