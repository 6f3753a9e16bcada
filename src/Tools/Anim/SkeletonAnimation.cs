/*
 * Builds one shared shimmer brush from the theme's two skeleton colours and animates it by sliding
 * its gradient sideways on a UI-thread timer. Initialize reads the resources of
 * Application.Current, so it has to run once the application and its theme resources exist, before
 * anything binds to SkeletonBrush.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;

namespace EVLAREL.ZenneVel.Tools.Anim;

internal static class SkeletonAnimation
{
    public static LinearGradientBrush SkeletonBrush { get; private set; }

    public static void Initialize()
    {
        object firstColor = null;
        object secondColor = null;
        Application.Current?.Resources.TryGetResource("Skeleton.FirstColor",
            Application.Current.ActualThemeVariant, out firstColor);
        Application.Current?.Resources.TryGetResource("Skeleton.SecondColor",
            Application.Current.ActualThemeVariant, out secondColor);

        // The stops run first, second, first colour, so the highlight sits in the middle of a band
        // one control-width wide that starts fully to the left of the control (x from -1 to 0).
        SkeletonBrush = new LinearGradientBrush
        {
            StartPoint = new Avalonia.RelativePoint(-1, 0.5, Avalonia.RelativeUnit.Relative),
            EndPoint = new Avalonia.RelativePoint(0, 0.5, Avalonia.RelativeUnit.Relative),
            GradientStops =
            {
                new GradientStop((Color)firstColor!, 0.0),
                new GradientStop((Color)secondColor!, 0.5),
                new GradientStop((Color)firstColor!, 1.0)
            }
        };

        var duration = TimeSpan.FromSeconds(2);

        var timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(16)
        };

        var start = DateTime.UtcNow;

        timer.Tick += (_, __) =>
        {
            var totalMs = (DateTime.UtcNow - start).TotalMilliseconds;
            // Progress comes from elapsed wall time modulo 2 s, giving 0 to 1 however many ticks
            // were missed; at 500 ms it is 500 % 2000 / 2000 = 0.25.
            var progress = totalMs % duration.TotalMilliseconds / duration.TotalMilliseconds;

            // Both ends move by 2 * progress, so the band sweeps from [-1, 0] to [1, 2] and then
            // jumps back; at progress 0.25 it spans -0.5 to 0.5.
            SkeletonBrush.StartPoint = new Avalonia.RelativePoint(-1 + (2 * progress), 0.5, Avalonia.RelativeUnit.Relative);
            SkeletonBrush.EndPoint = new Avalonia.RelativePoint(0 + (2 * progress), 0.5, Avalonia.RelativeUnit.Relative);
        };

        timer.Start();
    }
}
