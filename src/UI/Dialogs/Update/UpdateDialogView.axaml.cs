/*
 * Code-behind for the update dialog view; its constructor only loads the XAML-defined content.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Dialogs.Update;

public partial class UpdateDialogView : UserControl
{
    public UpdateDialogView()
    {
        InitializeComponent();
    }
}
