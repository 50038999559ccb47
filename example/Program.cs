/*
 * Plays the game's part for the mod, through the stand-in host in stubs/: loads the built mod,
 * makes the world map with a waypoint layer, hands that layer the waypoints of the JSON file named
 * on the command line as the server would, opens the map, runs a few seconds of frames and prints
 * what a player would see: the panel's text in order and the waypoints the map drew last frame.
 */
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

var host = new ClientHost(Path.Combine(AppContext.BaseDirectory, "config"));
host.LoadMod(AppContext.BaseDirectory);

var layer = new WaypointMapLayer(host.Api);
var map = new GuiDialogWorldMap(host.Api, [layer]);
host.Api.Gui.RegisterDialog(map);
var waypoints = JsonConvert.DeserializeObject<List<Waypoint>>(File.ReadAllText(args[0]));
layer.OnDataFromServer(SerializerUtil.Serialize(waypoints));
map.TryOpen();
host.RunFrames(3);

Console.WriteLine("Panel:");
foreach (var dialog in host.Api.Gui.Dialogs.Where(d => d != map && d.IsOpened()))
{
    foreach (var element in dialog.SingleComposer.AllElements())
    {
        switch (element)
        {
            case GuiElementTextInput input:
                Console.WriteLine($"  [{(input.Text == "" ? input.PlaceHolderText : input.Text)}]");
                break;
            case GuiElementToggleButton { Icon: not "" } toggle:
                Console.WriteLine($"  {toggle.Icon} {(toggle.On ? "hidden" : "shown")}");
                break;
            case GuiElementTextBase { Text: not "" } text:
                Console.WriteLine($"  {text.Text}");
                break;
        }
    }
}

var drawn = ((GuiElementMap)map.SingleComposer.GetElement("mapElem")).DrawnWaypoints;
Console.WriteLine($"Map drew {drawn.Count} waypoints:");
foreach (var waypoint in drawn)
{
    Console.WriteLine($"  {waypoint.Title} ({waypoint.Icon}) at {waypoint.Position.X}, {waypoint.Position.Y}, {waypoint.Position.Z}");
}
