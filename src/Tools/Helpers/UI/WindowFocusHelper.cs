/*
 * Extension that restores a minimized window and activates it, making it topmost just for the
 * activation so it rises above other windows, then puts back its own Topmost setting.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.Tools.Helpers.UI;

public static class WindowFocusHelper
{
    public static void BringToFront(this Window window)
    {
        if (window.WindowState == WindowState.Minimized)
            window.WindowState = WindowState.Normal;

        var wasTopmost = window.Topmost;

        window.Topmost = true;
        window.Activate();

        window.Topmost = wasTopmost;
    }
}
