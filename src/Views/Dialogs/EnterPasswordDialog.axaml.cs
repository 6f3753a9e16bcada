/*
 * Dialog that returns the typed password text as its result when Enter is clicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace EVLAREL.ZenneVel.Views.Dialogs;

public partial class EnterPasswordDialog : Window
{
    public EnterPasswordDialog()
    {
        InitializeComponent();
    }

    private void OnButtonEnterClick(object? sender, RoutedEventArgs e)
    {
        Close(PasswordBox.Text);
    }

    private void OnButtonCloseClick(object? sender, RoutedEventArgs e)
    {
        // Closing without a value leaves the dialog's awaited result as null.
        Close();
    }
}
