using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.ViewModels;

namespace EVLAREL.ZenneVel.Views;

public partial class MainWindow : Window
{
    private UserSettings? _userSettings;
    private static readonly CornerRadius NormalCornerRadius = new(10);
    private const double ScreenPadding = 40;

    public MainWindow()
    {
        InitializeComponent();

        // Replicate Electron's `frame: false` + `resizable: true` behaviour.
        //
        // Before Windows 11 (build 22000) the native system chrome takes precedence
        // over our custom title bar, so fall back to no window decorations and let
        // the XAML title bar be the only surface.
        if (OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000))
        {
            WindowDecorations = WindowDecorations.None;
            TransparencyLevelHint = [WindowTransparencyLevel.Transparent];
        }
    }

    /// <summary>
    /// Keeps the settings object so later size and maximize changes are written back into it.
    /// </summary>
    public void RestoreWindowState(UserSettings userSettings)
    {
        _userSettings = userSettings;

        // Zero or negative saved sizes mean nothing was stored, so the XAML defaults are kept.
        var w = userSettings.WindowWidth > 0 ? userSettings.WindowWidth : Width;
        var h = userSettings.WindowHeight > 0 ? userSettings.WindowHeight : Height;

        // Cap to working area so the window never starts larger than the screen.
        var screen = Screens.Primary;
        if (screen is not null)
        {
            // WorkingArea is in physical pixels; dividing by Scaling gives the DIPs that Width and
            // Height use, e.g. 2560x1400 at 2.0 becomes 1280x700.
            var workingSize = screen.WorkingArea.Size.ToSize(screen.Scaling);
            // The 40-DIP padding keeps a saved 1280x800 window to 1240x660 on a 1280x700 working
            // area.
            w = Math.Min(w, workingSize.Width  - ScreenPadding);
            h = Math.Min(h, workingSize.Height - ScreenPadding);
        }

        // MinWidth and MinHeight win over the screen cap, so a screen smaller than 800x600 still
        // gets a window that overflows it.
        Width  = Math.Max(w, MinWidth);
        Height = Math.Max(h, MinHeight);

        // Width and Height are set first so the normal-state size is in place to return to after
        // un-maximizing.
        if (userSettings.IsWindowMaximized)
            WindowState = WindowState.Maximized;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == WindowStateProperty)
        {
            ApplyWindowState();
        }
        else if (change.Property == ClientSizeProperty && WindowState == WindowState.Normal && _userSettings is not null)
        {
            // Persist normal-state size so a minimized window can restore correctly
            _userSettings.WindowWidth  = ClientSize.Width;
            _userSettings.WindowHeight = ClientSize.Height;
        }

        // Runs after the state branch above, so a minimize both saves state and mutes sounds.
        if (change.Property == WindowStateProperty || change.Property == IsVisibleProperty)
        {
            // UI sounds are silent while the window is hidden or minimized.
            UiSoundPlayer.SetActive(IsVisible && WindowState != WindowState.Minimized);
        }
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);

        // Prevent closing mid-update, unless the OS is shutting down.
        if (App.ViewModel is { } vm && vm.IsUpdating && e.CloseReason != WindowCloseReason.OSShutdown)
        {
            e.Cancel = true;
        }

        // If we're not cancelling this close, persist settings synchronously so
        // nothing is lost when the process exits after the window closes.
        if (!e.Cancel && App.ViewModel is not null)
        {
            // Blocks the UI thread until the save finishes; running it on the thread pool keeps
            // its continuations off the UI context, which would otherwise deadlock this wait.
            Task.Run(() => App.ViewModel.SaveSettingsAsync()).GetAwaiter().GetResult();
        }
    }

    private void ApplyWindowState()
    {
        var isMaximized = WindowState == WindowState.Maximized;

        // Maximized windows fill the screen edge-to-edge — no rounded corners or frame.
        RootBorder.CornerRadius = isMaximized ? default : NormalCornerRadius;
        // OffScreenMargin is applied only while maximized and cleared back to zero otherwise.
        RootBorder.Margin       = isMaximized ? OffScreenMargin : default;

        // Mirror Electron's on-landing restore: skip Minimized state so the app always
        // starts in Normal or Maximized, matching the pre-minimize WindowState.
        if (_userSettings is not null && WindowState != WindowState.Minimized)
            _userSettings.IsWindowMaximized = isMaximized;

        // Share window state with the VM so bindings can react to it.
        if (App.ViewModel is not null)
            App.ViewModel.IsWindowMaximized = isMaximized;
    }

    private void OnResizeGripPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control { Tag: string tag }) return;
        var point = e.GetCurrentPoint(this);
        if (!point.Properties.IsLeftButtonPressed) return;

        // An unknown tag falls back to the south-east corner instead of being ignored.
        var edge = tag switch
        {
            "W"  => WindowEdge.West,
            "E"  => WindowEdge.East,
            "N"  => WindowEdge.North,
            "S"  => WindowEdge.South,
            "NW" => WindowEdge.NorthWest,
            "NE" => WindowEdge.NorthEast,
            "SW" => WindowEdge.SouthWest,
            "SE" => WindowEdge.SouthEast,
            _    => WindowEdge.SouthEast
        };

        BeginResizeDrag(edge, e);
        // Marks the press handled so content underneath the grip does not also react to it.
        e.Handled = true;
    }
}
