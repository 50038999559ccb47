/*
 * Stands in for the game's GUI API (Vintagestory.API.Client): dialogs, the composer that builds
 * and composes their elements, element bounds and the fonts, styles and enums that the mod uses.
 * It is not the game: composing draws onto a Cairo surface that nobody shows, and sizing modes are
 * only kept, not applied.
 */
using Cairo;
using Vintagestory.API.Config;

namespace Vintagestory.API.Client;

public abstract class GuiDialog(ICoreClientAPI capi)
{
    protected ICoreClientAPI capi = capi;
    private bool opened;

    public event Action OnOpened;
    public event Action OnClosed;

    public GuiComposer SingleComposer { get; set; }
    public virtual EnumDialogType DialogType => EnumDialogType.Dialog;
    public virtual bool PrefersUngrabbedMouse => false;
    public abstract string ToggleKeyCombinationCode { get; }

    public virtual bool TryOpen()
    {
        opened = true;
        OnOpened?.Invoke();
        return true;
    }

    public virtual bool TryClose()
    {
        opened = false;
        OnClosed?.Invoke();
        return true;
    }

    public virtual bool IsOpened() => opened;
    public virtual bool ShouldReceiveRenderEvents() => opened;
    public virtual bool ShouldReceiveMouseEvents() => opened;
    public virtual bool ShouldReceiveKeyboardEvents() => opened;

    public virtual void OnRenderGUI(float deltaTime) => SingleComposer?.Render(deltaTime);
}

public enum EnumDialogType
{
    Dialog
}

/// <summary>
/// Builds a dialog's elements in order. Elements added between BeginChildElements (or BeginClip)
/// and its end get the bounds begun as their parent; keyed elements can be looked up.
/// </summary>
public class GuiComposer
{
    private readonly ICoreClientAPI api;
    private readonly Stack<ElementBounds> parents = new();
    private readonly Dictionary<string, GuiElement> keyedElements = new();

    public GuiComposer(ICoreClientAPI api, ElementBounds bounds)
    {
        this.api = api;
        Bounds = bounds;
        parents.Push(bounds);
    }

    public ElementBounds Bounds { get; }
    public List<GuiElement> Elements { get; } = new();
    public bool Enabled { get; set; } = true;

    /// <summary>Every element in order, each container followed by what it holds.</summary>
    public IEnumerable<GuiElement> AllElements() => Elements.SelectMany(Flatten);

    private static IEnumerable<GuiElement> Flatten(GuiElement element) =>
        element is GuiElementContainer container ? container.Elements.SelectMany(Flatten).Prepend(element) : [element];

    public GuiComposer AddInteractiveElement(GuiElement element, string key = null)
    {
        parents.Peek().Adopt(element.Bounds);
        Elements.Add(element);
        if (key != null)
        {
            keyedElements[key] = element;
        }

        return this;
    }

    /// <summary>The background is not drawn.</summary>
    public GuiComposer AddShadedDialogBG(ElementBounds bounds, bool withTitleBar = true, double strokeWidth = 5, float alpha = 0.75f) => this;

    /// <summary>The inset is not drawn.</summary>
    public GuiComposer AddInset(ElementBounds bounds, int depth = 4, float brightness = 0.85f) => this;

    public GuiComposer AddDialogTitleBar(string text, Action onClose) =>
        AddInteractiveElement(new GuiElementDialogTitleBar(api, text, onClose, ElementBounds.Fixed(0, 0, 0, GuiStyle.TitleBarHeight)));

    public GuiComposer AddDropDown(string[] values, string[] names, int selectedIndex, Action<string, bool> onSelectionChanged, ElementBounds bounds, string key = null) =>
        AddInteractiveElement(new GuiElementDropDown(api, values, names, selectedIndex, onSelectionChanged, bounds), key);

    public GuiComposer AddContainer(ElementBounds bounds, string key = null) =>
        AddInteractiveElement(new GuiElementContainer(api, bounds), key);

    public GuiComposer AddVerticalScrollbar(Action<float> onNewScrollbarValue, ElementBounds bounds, string key = null) =>
        AddInteractiveElement(new GuiElementScrollbar(api, onNewScrollbarValue, bounds), key);

    public GuiComposer BeginChildElements(ElementBounds bounds)
    {
        parents.Peek().Adopt(bounds);
        parents.Push(bounds);
        return this;
    }

    public GuiComposer EndChildElements()
    {
        parents.Pop();
        return this;
    }

    /// <summary>Nothing is clipped: the clip bounds only become the parent of what follows.</summary>
    public GuiComposer BeginClip(ElementBounds bounds) => BeginChildElements(bounds);

    public GuiComposer EndClip() => EndChildElements();

    public GuiElement GetElement(string key) => keyedElements.GetValueOrDefault(key);
    public GuiElementContainer GetContainer(string key) => GetElement(key) as GuiElementContainer;
    public GuiElementTextInput GetTextInput(string key) => GetElement(key) as GuiElementTextInput;
    public GuiElementScrollbar GetScrollbar(string key) => GetElement(key) as GuiElementScrollbar;

    /// <summary>Places every element, then composes each onto one Cairo surface of the dialog's size.</summary>
    public GuiComposer Compose()
    {
        Bounds.CalcWorldBounds();
        using var surface = new ImageSurface(Format.Argb32, Math.Max(1, (int)Bounds.OuterWidth), Math.Max(1, (int)Bounds.OuterHeight));
        using var context = new Context(surface);
        foreach (var element in Elements)
        {
            element.ComposeElements(context, surface);
        }

        return this;
    }

    public void ReCompose() => Compose();

    /// <summary>The stand-in has no keyboard focus, so there is nothing to take away.</summary>
    public void UnfocusOwnElements()
    {
    }

    public void Render(float deltaTime)
    {
        foreach (var element in Elements.ToList())
        {
            element.RenderInteractiveElements(deltaTime);
        }
    }
}

/// <summary>
/// Position and size in unscaled units; renderX and renderY are screen positions that
/// CalcWorldBounds works out from the parent, for this bounds and every child below it.
/// </summary>
public class ElementBounds
{
    public double fixedX;
    public double fixedY;
    public double fixedWidth;
    public double fixedHeight;
    public double fixedPaddingX;
    public double fixedPaddingY;
    public double renderX;
    public double renderY;
    public ElementSizing verticalSizing;
    public ElementSizing horizontalSizing;
    public EnumDialogArea Alignment;
    public ElementBounds ParentBounds;
    public List<ElementBounds> ChildBounds = new();

    public static ElementBounds Empty => new();
    public static ElementBounds Fill => new();

    public ElementSizing BothSizing
    {
        set => verticalSizing = horizontalSizing = value;
    }

    public double OuterWidth => (fixedWidth + 2 * fixedPaddingX) * RuntimeEnv.GUIScale;
    public double OuterHeight => (fixedHeight + 2 * fixedPaddingY) * RuntimeEnv.GUIScale;
    public double InnerHeight => fixedHeight * RuntimeEnv.GUIScale;

    public static ElementBounds Fixed(double x, double y, double width, double height) =>
        new() { fixedX = x, fixedY = y, fixedWidth = width, fixedHeight = height };

    public ElementBounds WithFixedPadding(double padding)
    {
        fixedPaddingX = fixedPaddingY = padding;
        return this;
    }

    public ElementBounds WithFixedPosition(double x, double y)
    {
        fixedX = x;
        fixedY = y;
        return this;
    }

    public ElementBounds WithFixedOffset(double offsetX, double offsetY)
    {
        fixedX += offsetX;
        fixedY += offsetY;
        return this;
    }

    public ElementBounds WithFixedSize(double width, double height)
    {
        fixedWidth = width;
        fixedHeight = height;
        return this;
    }

    public ElementBounds WithFixedWidth(double width)
    {
        fixedWidth = width;
        return this;
    }

    public ElementBounds WithFixedHeight(double height)
    {
        fixedHeight = height;
        return this;
    }

    public ElementBounds WithAlignment(EnumDialogArea alignment)
    {
        Alignment = alignment;
        return this;
    }

    /// <summary>A copy of position, size, padding and sizing, without parent or children.</summary>
    public ElementBounds FlatCopy() => new()
    {
        fixedX = fixedX,
        fixedY = fixedY,
        fixedWidth = fixedWidth,
        fixedHeight = fixedHeight,
        fixedPaddingX = fixedPaddingX,
        fixedPaddingY = fixedPaddingY,
        verticalSizing = verticalSizing,
        horizontalSizing = horizontalSizing,
        Alignment = Alignment
    };

    /// <summary>A copy placed right after this one, moved and grown by the deltas.</summary>
    public ElementBounds RightCopy(double fixedDeltaX = 0, double fixedDeltaY = 0, double fixedDeltaWidth = 0, double fixedDeltaHeight = 0)
    {
        var copy = FlatCopy();
        copy.fixedX += fixedWidth + 2 * fixedPaddingX + fixedDeltaX;
        copy.fixedY += fixedDeltaY;
        copy.fixedWidth += fixedDeltaWidth;
        copy.fixedHeight += fixedDeltaHeight;
        return copy;
    }

    /// <summary>A copy placed right below this one, moved and grown by the deltas.</summary>
    public ElementBounds BelowCopy(double fixedDeltaX = 0, double fixedDeltaY = 0, double fixedDeltaWidth = 0, double fixedDeltaHeight = 0)
    {
        var copy = FlatCopy();
        copy.fixedX += fixedDeltaX;
        copy.fixedY += fixedHeight + 2 * fixedPaddingY + fixedDeltaY;
        copy.fixedWidth += fixedDeltaWidth;
        copy.fixedHeight += fixedDeltaHeight;
        return copy;
    }

    /// <summary>New bounds of the same size at this one's origin, as its child.</summary>
    public ElementBounds ForkChild()
    {
        var child = FlatCopy().WithFixedPosition(0, 0);
        Adopt(child);
        return child;
    }

    /// <summary>Makes this the parent of bounds that have none yet.</summary>
    public void Adopt(ElementBounds child)
    {
        if (child.ParentBounds == null && child != this)
        {
            child.ParentBounds = this;
            ChildBounds.Add(child);
        }
    }

    public void CalcWorldBounds()
    {
        double scale = RuntimeEnv.GUIScale;
        renderX = (ParentBounds == null ? 0 : ParentBounds.renderX + ParentBounds.fixedPaddingX * scale) + fixedX * scale;
        renderY = (ParentBounds == null ? 0 : ParentBounds.renderY + ParentBounds.fixedPaddingY * scale) + fixedY * scale;
        foreach (var child in ChildBounds)
        {
            child.CalcWorldBounds();
        }
    }
}

public enum ElementSizing
{
    Fixed,
    FitToChildren
}

public enum EnumDialogArea
{
    None
}

public static class ElementStdBounds
{
    public static ElementBounds AutosizedMainDialog => new() { BothSizing = ElementSizing.FitToChildren };
}

public static class GuiStyle
{
    public const double ElementToDialogPadding = 20;
    public const double TitleBarHeight = 31;
}

public enum EnumButtonStyle
{
    Normal,
    Small
}

public enum EnumTextOrientation
{
    Left
}

public class CairoFont
{
    public double[] Color = [1, 1, 1, 1];

    public static CairoFont SmallButtonText(EnumButtonStyle style = EnumButtonStyle.Normal) => new();
    public static CairoFont WhiteSmallishText() => new();
    public static CairoFont WhiteDetailText() => new();

    public CairoFont WithColor(double[] color)
    {
        Color = color;
        return this;
    }
}

public class MouseEvent(Common.EnumMouseButton button)
{
    public Common.EnumMouseButton Button { get; } = button;
    public bool Handled { get; set; }
}

/// <summary>Stands for a texture on the graphics card; here only its id.</summary>
public class LoadedTexture : IDisposable
{
    public int TextureId;

    public void Dispose() => TextureId = 0;
}
