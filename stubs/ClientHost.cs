/*
 * Stands in for the game's client that loads a mod and runs frames. It is not the game. It loads
 * the mod from its output folder: reads modinfo.json, loads the lang file of the mod's domain,
 * takes the assembly named after modinfo's name and starts the first ModSystem in it with a
 * client API object. Each frame advances the game clock, runs the event callbacks that are due and
 * renders the open dialogs; the open world map renders its layers.
 */
using System.Reflection;
using Newtonsoft.Json;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.API.Client;

public class ClientHost(string configFolder)
{
    public const float FrameSeconds = 0.016f;

    public ClientCoreApi Api { get; } = new(configFolder);

    public ModSystem LoadMod(string modFolder)
    {
        var info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(Path.Combine(modFolder, "modinfo.json")));
        var langFile = Path.Combine(modFolder, "assets", info.ModID, "lang", "en.json");
        if (File.Exists(langFile))
        {
            Lang.Load(info.ModID, langFile);
        }

        var assembly = Assembly.LoadFrom(Path.Combine(modFolder, info.Name + ".dll"));
        var type = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(ModSystem)) && !t.IsAbstract);
        var modSystem = (ModSystem)Activator.CreateInstance(type);
        modSystem.Mod = new Mod { Info = info };
        modSystem.StartClientSide(Api);
        return modSystem;
    }

    public void RunFrames(float seconds)
    {
        for (float time = 0; time < seconds; time += FrameSeconds)
        {
            Frame();
        }
    }

    public void Frame()
    {
        Api.Event.Advance((long)Math.Round(FrameSeconds * 1000));
        Api.Render.Draws.Clear();
        foreach (var dialog in Api.Gui.Dialogs.ToList())
        {
            if (dialog.ShouldReceiveRenderEvents())
            {
                dialog.OnRenderGUI(FrameSeconds);
            }
        }
    }
}
