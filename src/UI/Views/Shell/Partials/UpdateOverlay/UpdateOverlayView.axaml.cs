using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Shell.Partials.UpdateOverlay;

/// <summary>
///     Update-in-progress screen: dimmed backdrop, a drag strip with the window controls,
///     and a centred card with the logo, a progress ring and a caption asking the user
///     to wait for the automatic relaunch.
/// </summary>
public partial class UpdateOverlayView : UserControl
{
    public UpdateOverlayView()
    {
        // Loads the markup from UpdateOverlayView.axaml; the drag strip, window controls and card
        // only exist after this call.
        InitializeComponent();
    }
}
