/*
 * Draws one named icon, tinted with an RGBA colour, into a square texture once when the element is
 * composed, then draws that texture centred in the element's bounds on every frame. The padding
 * around the icon and the depth it is drawn at both come from the shared dialog context.
 */
using System;
using Cairo;
using Vintagestory.API.Client;

namespace ObdaNix;

public class GuiElementColoredIcon(
    IMapFilterDialogContext dialogContext,
    string icon,
    double[] colorRgba,
    ElementBounds bounds) : GuiElement(dialogContext.ClientApi, bounds)
{
    private readonly IMapFilterDialogContext dialogContext = dialogContext;
    private readonly string icon = icon;
    private readonly double[] colorRgba = colorRgba;
    private LoadedTexture iconTexture;

    public override bool Focusable => false;

    public override void ComposeElements(Context context, ImageSurface surface)
    {
        Bounds.CalcWorldBounds();

        // The square side is the larger bound, rounded up so the texture covers both sides. For
        // example, bounds of 24.3 by 20 give 25.
        int size = (int)Math.Ceiling(Math.Max(Bounds.OuterWidth, Bounds.OuterHeight));

        if (size <= 0)
        {
            return;
        }

        using var imageSurface = new ImageSurface(Format.Argb32, size, size);
        using var localContext = this.genContext(imageSurface);

        localContext.SetSourceRGBA(0, 0, 0, 0);
        localContext.Paint();

        if (!string.IsNullOrEmpty(icon))
        {
            localContext.SetSourceRGBA(colorRgba);
            // With a size of 24 and 0.15 padding, each side gets a 3.6 margin and the icon is 16.8
            // across.
            var paddingValue = size * dialogContext.IconPaddingPercent;
            var iconSize = size - 2d * paddingValue;

            api.Gui.Icons.DrawIcon(localContext, icon, paddingValue, paddingValue, iconSize, iconSize, colorRgba);
        }

        this.generateTexture(imageSurface, ref iconTexture);
    }

    public override void RenderInteractiveElements(float deltaTime)
    {
        // Draw the icon at the bounds
        if (iconTexture == null || iconTexture.TextureId <= 0)
        {
            return;
        }

        // The square texture is drawn at the smaller side and centred, so it is never stretched.
        // For bounds of 30 by 24, it is drawn at 24 with x shifted by 3.
        float renderSize = (float)Math.Min(Bounds.OuterWidth, Bounds.OuterHeight);
        float x = (float)(Bounds.renderX + (Bounds.OuterWidth - renderSize) / 2);
        float y = (float)(Bounds.renderY + (Bounds.OuterHeight - renderSize) / 2);

        api.Render.Render2DTexturePremultipliedAlpha(iconTexture.TextureId, x, y, renderSize, renderSize, dialogContext.IconZPosition);
    }

    /// <summary>
    /// The texture is freed after the base cleanup, because a LoadedTexture holds a GPU texture.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        iconTexture?.Dispose();
        GC.SuppressFinalize(this);
    }
}
