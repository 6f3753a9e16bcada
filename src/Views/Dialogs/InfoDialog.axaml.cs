/*
 * Dialog window whose only code-behind action is closing itself, with no result, when its button
 * is clicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace EVLAREL.ZenneVel.Views.Dialogs;

public partial class InfoDialog : Window
{
    public InfoDialog()
    {
        InitializeComponent();
    }

    private void OnButtonClickClose(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
