/*
 * Toggle button where a right press goes to a separate callback and a left press keeps the base
 * toggle behaviour.
 */
using System;
using Vintagestory.API.Client;

namespace ObdaNix;

public class GuiElementRightClickableToggleButton(
    ICoreClientAPI clientApi,
    string iconName,
    string text,
    CairoFont font,
    Action<bool> onToggle,
    ElementBounds bounds,
    Action<MouseEvent> onRightClick,
    bool toggleable = true) : GuiElementToggleButton(clientApi, iconName, text, font, onToggle, bounds, toggleable)
{
    private readonly Action<MouseEvent> onRightClick = onRightClick;

    public override void OnMouseDownOnElement(ICoreClientAPI clientApi, MouseEvent mouseEventArgs)
    {
        if (!Enabled)
        {
            return;
        }

        // A right press is marked handled and returns before the base call, so it never flips the
        // toggle state.
        if (mouseEventArgs.Button == Vintagestory.API.Common.EnumMouseButton.Right)
        {
            this.onRightClick(mouseEventArgs);
            mouseEventArgs.Handled = true;
            return;
        }

        base.OnMouseDownOnElement(clientApi, mouseEventArgs);
    }
}
