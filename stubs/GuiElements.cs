/*
 * Stands in for the game's GUI elements (Vintagestory.API.Client). Each element that a player acts
 * on takes that act through one public call that reaches the handler the mod gave it: a mouse press
 * on a button, SetValue on the text input, PickItem on the drop-down, ScrollTo on the scrollbar and
 * a press on the title bar, which stands for its close button. It is not the game: elements draw
 * nothing real.
 */
using Cairo;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client;

public abstract class GuiElement(ICoreClientAPI capi, ElementBounds bounds) : IDisposable
{
    private static int lastTextureId;

    protected ICoreClientAPI api = capi;
    public ElementBounds Bounds = bounds;
    public bool Enabled = true;

    public virtual bool Focusable => true;

    public virtual void ComposeElements(Context ctx, ImageSurface surface)
    {
    }

    public virtual void RenderInteractiveElements(float deltaTime)
    {
    }

    public virtual void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args)
    {
    }

    public virtual void Dispose()
    {
    }

    protected Context genContext(ImageSurface surface) => new(surface);

    /// <summary>Gives the texture a new id in place of uploading the surface.</summary>
    protected void generateTexture(ImageSurface surface, ref LoadedTexture intoTexture)
    {
        intoTexture ??= new LoadedTexture();
        intoTexture.TextureId = Interlocked.Increment(ref lastTextureId);
    }
}

public abstract class GuiElementTextBase(ICoreClientAPI capi, string text, ElementBounds bounds) : GuiElement(capi, bounds)
{
    public string Text = text;
}

public class GuiElementStaticText(ICoreClientAPI capi, string text, EnumTextOrientation orientation, ElementBounds bounds, CairoFont font)
    : GuiElementTextBase(capi, text, bounds);

public class GuiElementDialogTitleBar(ICoreClientAPI capi, string text, Action onClose, ElementBounds bounds)
    : GuiElementTextBase(capi, text, bounds)
{
    public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args) => onClose();
}

public class GuiElementTextButton(ICoreClientAPI capi, string text, CairoFont font, CairoFont hoverFont, ActionConsumable onClick, ElementBounds bounds, EnumButtonStyle style = EnumButtonStyle.Normal)
    : GuiElementTextBase(capi, text, bounds)
{
    public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args) => onClick();
}

/// <summary>
/// A press on a toggleable button flips On and passes it; on another it passes true. A disabled
/// button takes no press.
/// </summary>
public class GuiElementToggleButton(ICoreClientAPI capi, string icon, string text, CairoFont font, Action<bool> onToggle, ElementBounds bounds, bool toggleable = false)
    : GuiElementTextBase(capi, text, bounds)
{
    public string Icon = icon;
    public bool On;

    public override void OnMouseDownOnElement(ICoreClientAPI api, MouseEvent args)
    {
        if (!Enabled)
        {
            return;
        }

        if (toggleable)
        {
            On = !On;
        }

        onToggle(!toggleable || On);
    }
}

public class GuiElementTextInput(ICoreClientAPI capi, ElementBounds bounds, Action<string> onTextChanged, CairoFont font)
    : GuiElementTextBase(capi, "", bounds)
{
    public string PlaceHolderText = "";

    public GuiElementTextInput SetPlaceHolderText(string text)
    {
        PlaceHolderText = text;
        return this;
    }

    /// <summary>What typing does: the text changes and the change handler hears of it.</summary>
    public void SetValue(string text, bool setCaretPosToEnd = true)
    {
        Text = text;
        onTextChanged?.Invoke(text);
    }

    public string GetText() => Text;
}

/// <summary>Text is the name of the selected item.</summary>
public class GuiElementDropDown : GuiElementTextBase
{
    private readonly string[] values;
    private readonly string[] names;
    private readonly Action<string, bool> onSelectionChanged;

    public GuiElementDropDown(ICoreClientAPI capi, string[] values, string[] names, int selectedIndex, Action<string, bool> onSelectionChanged, ElementBounds bounds)
        : base(capi, names[selectedIndex], bounds)
    {
        this.values = values;
        this.names = names;
        this.onSelectionChanged = onSelectionChanged;
    }

    /// <summary>What picking an item from the list does: its code goes to the selection handler.</summary>
    public void PickItem(int index)
    {
        Text = names[index];
        onSelectionChanged(values[index], true);
    }
}

public class GuiElementScrollbar(ICoreClientAPI capi, Action<float> onNewScrollbarValue, ElementBounds bounds) : GuiElement(capi, bounds)
{
    public float VisibleHeight;
    public float TotalHeight;

    public void SetHeights(float visibleHeight, float totalHeight)
    {
        VisibleHeight = visibleHeight;
        TotalHeight = totalHeight;
    }

    /// <summary>What dragging the handle does: the new value goes to the handler.</summary>
    public void ScrollTo(float value) => onNewScrollbarValue(value);
}

/// <summary>Holds child elements, each placed inside the container's bounds.</summary>
public class GuiElementContainer(ICoreClientAPI capi, ElementBounds bounds) : GuiElement(capi, bounds)
{
    public List<GuiElement> Elements { get; } = new();

    public void Add(GuiElement element, int index = -1)
    {
        Bounds.Adopt(element.Bounds);
        Elements.Insert(index < 0 ? Elements.Count : index, element);
    }

    public void Clear()
    {
        Elements.Clear();
        Bounds.ChildBounds.Clear();
    }

    public override void ComposeElements(Context ctx, ImageSurface surface)
    {
        foreach (var element in Elements)
        {
            element.ComposeElements(ctx, surface);
        }
    }

    public override void RenderInteractiveElements(float deltaTime)
    {
        foreach (var element in Elements)
        {
            element.RenderInteractiveElements(deltaTime);
        }
    }

    public override void Dispose()
    {
        foreach (var element in Elements)
        {
            element.Dispose();
        }
    }
}
