/*
 * Lets the user drag the window by this area with the left button, or double-click it to toggle
 * maximize.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace EVLAREL.ZenneVel.Assets.Controls;

public class WindowDragArea : Border
{
    public WindowDragArea()
    {
        // A transparent rather than null background makes the empty area hit-testable, so presses
        // reach this control.
        Background = Brushes.Transparent;
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;

        if (TopLevel.GetTopLevel(this) is not Window window)
            return;

        if (e.ClickCount == 2)
        {
            App.ViewModel?.ToggleMaximizeCommand.Execute(null);
            return;
        }

        window.BeginMoveDrag(e);
    }
}
