/*
 * Splash window that is raised to the front and made fully opaque once opened, and closed by
 * zeroing its root border's opacity, then waiting 200 ms.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using EVLAREL.ZenneVel.Tools.Helpers.UI;

namespace EVLAREL.ZenneVel.Views;

public partial class SplashScreenWindow : Window
{
    private static readonly TimeSpan FadeDuration = TimeSpan.FromMilliseconds(200);

    public SplashScreenWindow()
    {
        InitializeComponent();
    }

    public async Task CloseWithFadeAsync()
    {
        RootBorder.Opacity = 0;
        // Close runs only after this delay, so the zero opacity shows for FadeDuration first.
        await Task.Delay(FadeDuration);
        Close();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        WindowFocusHelper.BringToFront(this);
        RootBorder.Opacity = 1;
    }
}
