/*
 * Plays a click sound whenever a pointer is released over the volume slider in the general
 * settings view.
 */
using EVLAREL.ZenneVel.Tools.Managers;
using Avalonia.Controls;
using Avalonia.Input;

namespace EVLAREL.ZenneVel.UI.Views.Settings.Partials.General;

public partial class GeneralPageView : UserControl
{
    public GeneralPageView()
    {
        InitializeComponent();
        // Tunnel routing with handledEventsToo lets this handler run even when another handler has
        // already marked the release as handled.
        VolumeSlider.AddHandler(
            InputElement.PointerReleasedEvent,
            OnVolumeReleased,
            Avalonia.Interactivity.RoutingStrategies.Tunnel,
            handledEventsToo: true);
    }

    private void OnVolumeReleased(object? sender, PointerReleasedEventArgs e)
    {
        UiSoundPlayer.PlayClick();
    }
}
