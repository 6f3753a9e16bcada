/*
 * A dialog window that the user can drag with the left mouse button, except when the press lands
 * on a Button.
 */
using Avalonia.Input;

namespace EVLAREL.ZenneVel.UI.Dialogs.Base;

public partial class DialogWindow : Window
{
    public DialogWindow()
    {
        InitializeComponent();
    }

    private void OnHeaderPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses on buttons are left alone so the buttons still get their clicks.
        if (e.Source is Button)
            return;

        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            BeginMoveDrag(e);
    }
}
