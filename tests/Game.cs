/*
 * Plays the game's part for the tests, as the example does: the stand-in host loads the built mod,
 * the world map with a waypoint layer is composed and opened, waypoints arrive as server data, and
 * the player's acts go through the elements' public calls, each followed by a few frames.
 */
using ObdaNix;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

// The mod keeps its state in statics, so one game runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdaNix.Tests;

public sealed class Game : IDisposable
{
    public readonly string ConfigFolder = Directory.CreateTempSubdirectory("obdanix").FullName;
    public readonly ClientHost Host;
    public readonly ModSystem Mod;
    public readonly WaypointMapLayer Layer;
    public readonly GuiDialogWorldMap Map;

    public Game(string configJson = null)
    {
        if (configJson != null)
        {
            File.WriteAllText(Path.Combine(ConfigFolder, "obdanix.json"), configJson);
        }

        Host = new ClientHost(ConfigFolder);
        Mod = Host.LoadMod(AppContext.BaseDirectory);
        Layer = new WaypointMapLayer(Host.Api);
        Map = new GuiDialogWorldMap(Host.Api, [Layer]);
        Host.Api.Gui.RegisterDialog(Map);
        Send(Sample);
        Map.TryOpen();
        Host.RunFrames(0.1f);
    }

    public static Waypoint Wp(string title, string icon, int color, double x, double y, double z, string guid = null) =>
        new() { Guid = guid ?? $"{title}{x}", Title = title, Icon = icon, Color = color, Position = new Vec3d(x, y, z) };

    public static readonly Waypoint[] Sample =
    [
        Wp("Home", "home", 0xFF0000, 100, 64, -40),
        Wp("Copper", "pick", 0xFF8000, 250, 40, 120),
        Wp("Copper", "pick", 0xFF8000, 310, 38, 95),
        Wp("Copper", "pick", 0xFF8000, -75, 52, 400),
        Wp("Iron ore", "pick", 0x808080, -300, 30, -210),
        Wp("Trader", "home", 0x00FF00, 512, 70, -600),
    ];

    public void Send(params Waypoint[] waypoints)
    {
        Layer.OnDataFromServer(SerializerUtil.Serialize(waypoints.ToList()));
        Host.RunFrames(0.1f);
    }

    public GuiDialog Panel => Host.Api.Gui.Dialogs.Single(d => d is MapFilterDialog);
    public GuiElementMap MapElement => (GuiElementMap)Map.SingleComposer.GetElement("mapElem");
    public GuiElementContainer Container(string key) => Panel.SingleComposer.GetContainer(key);

    /// <summary>The legend's elements, row by row.</summary>
    public List<GuiElement> Rows => Container(MapFilterDialog.WaypointLegendContainerKey).Elements
        .OfType<GuiElementContainer>().SelectMany(c => c.Elements).ToList();

    public List<string> Labels => Rows.OfType<GuiElementStaticText>().Select(t => t.Text).ToList();

    /// <summary>The element that stands the given number of places before the label that starts so.</summary>
    public GuiElement Before(string label, int places)
    {
        var rows = Rows;
        return rows[rows.FindIndex(e => e is GuiElementStaticText t && t.Text.StartsWith(label)) - places];
    }

    public GuiElement VisibilityOf(string label) => Before(label, 3);
    public GuiElement FocusOf(string label) => Before(label, 2);
    public GuiElement PositionToggleOf(string label) => Before(label, 4);

    public GuiElementToggleButton IconToggle(string icon) =>
        Container(MapFilterDialog.WaypointIconsContainerKey).Elements.OfType<GuiElementToggleButton>().Single(b => b.Icon == icon);

    public GuiElementToggleButton TextButton(string langKey) =>
        Container(MapFilterDialog.WaypointIconsContainerKey).Elements.OfType<GuiElementToggleButton>()
            .Single(b => b.Text == Vintagestory.API.Config.Lang.Get(langKey));

    /// <summary>The waypoints the map drew in the next frame, as "Title X".</summary>
    public List<string> Drawn
    {
        get
        {
            Host.Frame();
            return MapElement.DrawnWaypoints.Select(w => $"{w.Title} {w.Position.X}").ToList();
        }
    }

    public void Press(GuiElement element, EnumMouseButton button = EnumMouseButton.Left)
    {
        element.OnMouseDownOnElement(Host.Api, new MouseEvent(button));
        Host.RunFrames(0.1f);
    }

    public void Dispose()
    {
        Map.TryClose();
        Mod.Dispose();
        Directory.Delete(ConfigFolder, true);
    }
}
