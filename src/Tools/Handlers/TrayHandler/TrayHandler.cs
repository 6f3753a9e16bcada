/*
 * Puts the launcher in the system tray with a menu to reopen the window, start the game on any
 * listed server, or quit. Initialize creates the icon, builds the menu and registers the icon with
 * the application; Dispose hides and unregisters it. The menu is built once from the servers list
 * at Initialize time, so servers added afterwards do not appear in it. HideWindowToTray only hides
 * the window; it comes back through the icon click or the Open item.
 */
using EVLAREL.ZenneVel.Models;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;
using EVLAREL.ZenneVel.Tools.Helpers.UI;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;
using EVLAREL.Updater.Core.Interfaces;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Tools.Handlers.TrayHandler;

public class TrayHandler : IDisposable
{
    private readonly ServersViewModel _servers;
    private readonly GameStartManager _gameStartManager;

    private TrayIcon? _trayIcon;

    public TrayHandler(
        ServersViewModel servers,
        GameStartManager gameStartManager)
    {
        _servers = servers;
        _gameStartManager = gameStartManager;
    }

    private Window MainWindow => App.MainWindow!;

    private NativeMenu GenerateMenu()
    {
        var menu = new NativeMenu();

        var openItem = new NativeMenuItem("Открыть");
        openItem.Click += (_, _) => ShowWindow();
        menu.Add(openItem);

        menu.Add(new NativeMenuItemSeparator());

        // Each menu item captures its own server; a click makes that server the selected one and
        // then starts the game.
        foreach (var server in _servers.ServerItemModels)
        {
            var item = new NativeMenuItem(server.Name);

            item.Click += (_, _) =>
            {
                _servers.SelectedServer = server;
                // The click handler does not wait for the start to finish.
                _gameStartManager.StartAsync();
            };

            menu.Add(item);
        }

        menu.Add(new NativeMenuItemSeparator());

        var exitItem = new NativeMenuItem("Выход");
        // Exit closes the main window rather than calling application shutdown.
        exitItem.Click += (_, _) => MainWindow.Close();
        menu.Add(exitItem);

        return menu;
    }

    public Task Initialize()
    {
        var uri = new Uri("avares://evlarel-launcher/Assets/Images/evlarel-logo.ico");
        // The asset stream is disposed when Initialize returns, after the WindowIcon has been
        // built from it.
        using var iconStream = AssetLoader.Open(uri);

        _trayIcon = new TrayIcon
        {
            Icon = new WindowIcon(iconStream),
            ToolTipText = "Advance Launcher",
            IsVisible = true,
            Menu = GenerateMenu()
        };

        // A click on the icon itself does the same as the Open item.
        _trayIcon.Clicked += (_, _) => ShowWindow();

        var icons = new TrayIcons();

        icons.Add(_trayIcon);

        // Registering the collection on the application is what shows the icon; Dispose clears it
        // again by passing null.
        TrayIcon.SetIcons(Application.Current!, icons);

        // All the work is synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }

    private void ShowWindow()
    {
        // Show is needed only after the window was hidden to the tray; BringToFront then also
        // restores a minimized window.
        if (!MainWindow.IsVisible)
            MainWindow.Show();

        MainWindow.BringToFront();
    }

    public void HideWindowToTray()
    {
        MainWindow.Hide();
    }

    public void Dispose()
    {
        // Makes repeated Dispose, or Dispose before Initialize, a no-op.
        if (_trayIcon == null)
            return;

        _trayIcon.IsVisible = false;
        TrayIcon.SetIcons(Application.Current!, null);

        _trayIcon.Dispose();
        _trayIcon = null;
    }
}
