/*
 * User control code-behind whose visual content is defined in markup.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Shell.Partials.WindowControls;

public partial class WindowControlsView : UserControl
{
    public WindowControlsView()
    {
        // Loads the markup's controls, which don't exist before this call.
        InitializeComponent();
    }
}
