/*
 * Stands in for the game's client API (Vintagestory.API.Client): the client API object with its
 * logger, mod config files, event clock, GUI, renderer and world. It is not the game: the GUI draws
 * nothing real, and the renderer only records what it is asked to draw.
 */
using Cairo;
using Path = System.IO.Path;
using Newtonsoft.Json;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client;

public interface ICoreClientAPI : ICoreAPI
{
    Logger Logger { get; }
    ClientEventApi Event { get; }
    GuiApi Gui { get; }
    RenderApi Render { get; }
    ClientWorld World { get; }

    /// <summary>Null when the file is missing.</summary>
    T LoadModConfig<T>(string filename);
    void StoreModConfig<T>(T config, string filename);
}

/// <summary>Mod config files are JSON files in the config folder that the host is given.</summary>
public class ClientCoreApi : ICoreClientAPI
{
    private readonly string configFolder;

    public ClientCoreApi(string configFolder)
    {
        this.configFolder = configFolder;
        Gui = new GuiApi(this);
    }

    public EnumAppSide Side => EnumAppSide.Client;
    public Logger Logger { get; } = new();
    public ClientEventApi Event { get; } = new();
    public GuiApi Gui { get; }
    public RenderApi Render { get; } = new();
    public ClientWorld World { get; } = new();

    public T LoadModConfig<T>(string filename)
    {
        var path = Path.Combine(configFolder, filename);
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default;
    }

    public void StoreModConfig<T>(T config, string filename)
    {
        Directory.CreateDirectory(configFolder);
        File.WriteAllText(Path.Combine(configFolder, filename), JsonConvert.SerializeObject(config, Formatting.Indented));
    }
}

/// <summary>Keeps the debug lines in a list.</summary>
public class Logger
{
    public List<string> Lines { get; } = new();

    public void Debug(string format, params object[] args) => Lines.Add(string.Format(format, args));
}

/// <summary>Callbacks on the game clock that the host advances frame by frame.</summary>
public class ClientEventApi
{
    private readonly Dictionary<long, (long due, long registered, Action<float> handler)> callbacks = new();
    private long lastId;

    public long ElapsedMilliseconds { get; private set; }

    public long RegisterCallback(Action<float> handler, int millisecondDelay)
    {
        callbacks[++lastId] = (ElapsedMilliseconds + millisecondDelay, ElapsedMilliseconds, handler);
        return lastId;
    }

    public void UnregisterCallback(long id) => callbacks.Remove(id);

    /// <summary>
    /// Moves the clock on and runs the callbacks due by then, oldest first. Those registered while
    /// they run wait for the next call.
    /// </summary>
    internal void Advance(long milliseconds)
    {
        ElapsedMilliseconds += milliseconds;
        var due = callbacks.Where(c => c.Value.due <= ElapsedMilliseconds).OrderBy(c => c.Value.due).ThenBy(c => c.Key).ToList();
        foreach (var (id, callback) in due)
        {
            if (callbacks.Remove(id))
            {
                callback.handler((ElapsedMilliseconds - callback.registered) / 1000f);
            }
        }
    }
}

public class GuiApi(ICoreClientAPI api)
{
    public List<GuiDialog> Dialogs { get; } = new();
    public ElementBounds WindowBounds { get; } = ElementBounds.Fixed(0, 0, 1920, 1080);
    public IconUtil Icons { get; } = new();

    public void RegisterDialog(params GuiDialog[] dialogs) => Dialogs.AddRange(dialogs);

    public GuiComposer CreateCompo(string dialogName, ElementBounds bounds) => new(api, bounds);
}

public class IconUtil
{
    /// <summary>Every icon is drawn as a plain filled square in the given colour.</summary>
    public void DrawIcon(Context cr, string type, double x, double y, double width, double height, double[] rgba)
    {
        cr.SetSourceRGBA(rgba);
        cr.Rectangle(x, y, width, height);
        cr.Fill();
    }
}

/// <summary>Records each draw of a frame instead of drawing it.</summary>
public class RenderApi
{
    public List<(int textureId, float x, float y, float width, float height, float z)> Draws { get; } = new();

    public void Render2DTexturePremultipliedAlpha(int textureId, float x, float y, float width, float height, float z = 50) =>
        Draws.Add((textureId, x, y, width, height, z));
}

public class ClientWorld
{
    public ClientPlayer Player { get; } = new();
}

public class ClientPlayer
{
    public EntityPlayer Entity { get; } = new();
}

public static class ContextExtensions
{
    public static void SetSourceRGBA(this Context context, double[] rgba) => context.SetSourceRGBA(rgba[0], rgba[1], rgba[2], rgba[3]);
}
