/*
 * Covers the shell around the pages: startup and shared settings, the init task runner,
 * single-instance handling, main window sizing, which pages may open in which launcher state, page
 * switching with saving, the tray menu, self-install, message dialogs and a type converter. The
 * internal helpers at the end are shared with SettingsTests through a static using. ReadyAsync
 * waits for the home view and returns the app's main view model, OpenSettings and HomeAsync switch
 * views, and SavedAsync reads settings.json the way a fresh start would. Tests that change shared
 * state restore it in finally.
 */
using Avalonia.Headless.XUnit;
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Services.Initializer.Interfaces;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.Services.LauncherState.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Implementations;
using EVLAREL.ZenneVel.Services.VerifyCache.Implementations;
using EVLAREL.ZenneVel.Tools.Converters;
using EVLAREL.ZenneVel.Tools.Helpers;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Views.Home;
using EVLAREL.ZenneVel.UI.Views.Settings;
using EVLAREL.ZenneVel.ViewModels;
using EVLAREL.ZenneVel.ViewModels.Dialogs;
using EVLAREL.ZenneVel.Views;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace EVLAREL.ZenneVel.Tests;

public class ShellTests
{
    [AvaloniaFact]
    public async Task Start_ShowsTheMainWindowOverMainViewModel_WithOneLoadedSettingsObject()
    {
        var vm = await ReadyAsync();
        var user = vm.TitleBar.UserSettings;
        var settings = OpenSettings(vm);
        await HomeAsync(vm);

        Assert.Same(vm, App.MainWindow!.DataContext);
        Assert.Equal(TestHost.GamePath, user.GamePath);
        Assert.All([vm.Rail.UserSettings, Home(vm).LaunchBar.UserSettings, settings.GeneralPageViewModel.UserSettings,
            settings.PluginsPageViewModel.UserSettings], s => Assert.Same(user, s));
    }

    /// <summary>
    /// A task added while the first one runs is queued behind the tasks already waiting, giving 1,
    /// 2, 3. A throwing task makes the wait rethrow, cancels the token it was given and keeps later
    /// tasks from running.
    /// </summary>
    [Fact]
    public async Task Initialization_RunsTasksInOrderWithLateOnes_AndAFailureCancelsTheRest()
    {
        var init = TestHost.Container().GetRequiredService<IInitializationService>();
        var ran = new List<int>();
        init.AddInitTask(_ => Run(1, () => init.AddInitTask(_ => Run(3))));
        init.AddInitTask(_ => Run(2));
        await init.WaitForInitializationAsync();
        Assert.Equal([1, 2, 3], ran);

        var token = CancellationToken.None;
        // The token is captured so the test can see it cancelled after the failure.
        init.AddInitTask(ct => { token = ct; throw new IOException(); });
        init.AddInitTask(_ => Run(4));
        await Assert.ThrowsAsync<IOException>(init.WaitForInitializationAsync);
        Assert.True(token.IsCancellationRequested);
        Assert.DoesNotContain(4, ran);

        Task Run(int n, Action? then = null)
        {
            ran.Add(n);
            then?.Invoke();
            return Task.CompletedTask;
        }
    }

    [AvaloniaFact]
    public async Task SecondInstance_IsRefused_AndShowsTheHiddenWindowOfTheFirst()
    {
        await ReadyAsync();
        // Program.Main makes the first call; the test process plays that first copy.
        Assert.True(PipeManager.EnsureSingleInstance());
        App.MainWindow!.Hide();

        // A second call from the same process finds the first instance and returns false; the
        // first instance must then show its hidden window again.
        Assert.False(PipeManager.EnsureSingleInstance());
        await TestHost.Until(() => App.MainWindow.IsVisible, 5);
    }

    [AvaloniaTheory]
    [InlineData(5000, 2000, false, 1880, 1240)] // capped to the 1920x1280 screen less 40
    [InlineData(100, 100, false, 800, 600)] // never below the minimum size
    [InlineData(0, 0, true, 1280, 800)] // nothing saved: the XAML size
    public async Task RestoreWindowState_FitsTheSavedSizeToTheScreen(double w, double h, bool max, double ew, double eh)
    {
        // A new window is built so the shared main window keeps its size; the finally block only
        // leaves the maximized state. For example, 5000x2000 becomes 1920-40 by 1280-40, that is
        // 1880x1240.
        await TestHost.BootAsync();
        var window = new MainWindow();
        try
        {
            window.RestoreWindowState(new UserSettings { WindowWidth = w, WindowHeight = h, IsWindowMaximized = max });
            Assert.Equal((ew, eh, max), (window.Width, window.Height, window.WindowState == WindowState.Maximized));
        }
        finally
        {
            window.WindowState = WindowState.Normal;
        }
    }

    /// <summary>
    /// The width reaches the settings asynchronously, so it is polled, while the maximize toggle
    /// updates both flags at once. The finally block toggles back and restores the width, and the
    /// last wait checks that both changes reach the settings.
    /// </summary>
    [AvaloniaFact]
    public async Task MainWindow_WritesItsSizeAndMaximizedFlagBackIntoTheSettings()
    {
        var vm = await ReadyAsync();
        var window = App.MainWindow!;
        var user = vm.TitleBar.UserSettings;
        var width = window.Width;
        try
        {
            window.Width = width + 100;
            await TestHost.Until(() => user.WindowWidth == width + 100);
            vm.ToggleMaximizeCommand.Execute(null);
            Assert.True(user.IsWindowMaximized && vm.IsWindowMaximized);
        }
        finally
        {
            vm.ToggleMaximizeCommand.Execute(null);
            window.Width = width;
        }

        await TestHost.Until(() => user.WindowWidth == width && !user.IsWindowMaximized);
    }

    [AvaloniaTheory]
    [InlineData(typeof(NeedUpdateState), true)]
    [InlineData(typeof(RetryState), true)]
    [InlineData(typeof(NoConnectionState), true)]
    [InlineData(typeof(MonitoringGameState), false)]
    [InlineData(typeof(CheckingGameRunningState), false)]
    [InlineData(typeof(ExtractingState), false)]
    public async Task SettingsAndMods_OpenOnlyWhileTheLauncherIsIdle(Type state, bool opens)
    {
        var vm = await ReadyAsync();
        var bar = Home(vm).LaunchBar;
        var was = bar.LauncherState;
        var folderRefreshed = false;
        EventHandler refreshed = (_, _) => folderRefreshed = true;
        vm.ChooseGameFolderCommand.CanExecuteChanged += refreshed;
        try
        {
            // The states' services go unused here, so each is given null.
            bar.LauncherState = (ILauncherState)Activator.CreateInstance(state, new object?[state.GetConstructors()[0].GetParameters().Length])!;
            // Settings and mods must open only in the idle states: needing an update, retry, or no
            // connection.
            Assert.Equal((opens, opens), (vm.SwitchToSettingsCommand.CanExecute(null), vm.SwitchToModsCommand.CanExecute(null)));
            // The folder button re-reads its rule on each state: only extraction disables it.
            Assert.True(folderRefreshed);
            Assert.Equal(state != typeof(ExtractingState), vm.ChooseGameFolderCommand.CanExecute(null));
        }
        finally
        {
            vm.ChooseGameFolderCommand.CanExecuteChanged -= refreshed;
            bar.LauncherState = was;
        }
    }

    /// <summary>
    /// Switching between the two settings pages selects each in turn. Flipping HideInTray and going
    /// home must save the flip, which SavedAsync reads back from disk. The finally block flips it
    /// again and saves explicitly.
    /// </summary>
    [AvaloniaFact]
    public async Task Pages_SwitchAndLeavingSettingsForHomeSavesThem()
    {
        var vm = await ReadyAsync();
        var settings = OpenSettings(vm);
        var user = settings.GeneralPageViewModel.UserSettings;
        try
        {
            await settings.SwitchPageCommand.ExecuteAsync(settings.PluginsPageViewModel);
            Assert.Same(settings.PluginsPageViewModel, settings.SelectedPage);
            await settings.SwitchPageCommand.ExecuteAsync(settings.GeneralPageViewModel);

            user.HideInTray = !user.HideInTray;
            await HomeAsync(vm);
            Assert.True(vm.IsHomeSelected);
            Assert.Equal(user.HideInTray, (await SavedAsync()).HideInTray);
        }
        finally
        {
            user.HideInTray = !user.HideInTray;
            await vm.SaveSettingsAsync();
        }
    }

    [AvaloniaFact]
    public async Task NicknameAndUiSounds_AreSavedAndReadBackOnTheNextStart()
    {
        var vm = await ReadyAsync();
        var user = vm.TitleBar.UserSettings;
        var (nick, sounds) = (user.NickName, user.IsUiSoundsEnabled);
        try
        {
            user.NickName = "Tester";
            // The nickname is set directly and the sound flag through the rail command. Both must
            // be on disk, with the window size matching what is in memory.
            await vm.Rail.ToggleUiSoundsCommand.ExecuteAsync(null);

            var saved = await SavedAsync();
            Assert.Equal(("Tester", !sounds, user.WindowWidth, user.WindowHeight),
                (saved.NickName, saved.IsUiSoundsEnabled, saved.WindowWidth, saved.WindowHeight));
        }
        finally
        {
            (user.NickName, user.IsUiSoundsEnabled) = (nick, sounds);
            await vm.SaveSettingsAsync();
        }
    }

    [AvaloniaFact]
    public async Task TrayMenu_ListsTheServers_AndAServerItemSelectsItAndStartsTheGame()
    {
        var vm = await ReadyAsync();
        var servers = Home(vm).LaunchBar.Servers;
        var before = servers.SelectedServer;
        // Separators are dropped. The items must be the open entry, one entry per server in list
        // order, then the exit entry.
        var items = TrayIcon.GetIcons(Application.Current!)![0].Menu!.Items.OfType<NativeMenuItem>()
            .Where(i => i is not NativeMenuItemSeparator).ToList();
        Assert.Equal(["Открыть", ..servers.ServerItemModels.Select(s => s.Name), "Выход"], items.Select(i => i.Header));

        App.MainWindow!.Hide();
        Click("Открыть");
        Assert.True(App.MainWindow.IsVisible);

        var server = servers.ServerItemModels.First(s => s != before);
        try
        {
            // Clicking a server item selects it and starts the game. The resulting info dialog is
            // closed through its window, and the blur must lift afterwards.
            Click(server.Name);
            Assert.Same(server, servers.SelectedServer);
            // No nickname yet: the start stops at the info dialog.
            var info = await TestHost.DialogAsync<InfoDialogViewModel>();
            Assert.Equal("Для начала игры укажите свой никнейм.", info.Message);
            TestHost.OpenWindows().Single(w => w.DataContext == info).Close();
            await TestHost.Until(() => !vm.NeedBlurBackground);
        }
        finally
        {
            servers.SelectedServer = before;
        }

        // Raises the click through the native menu bridge interface, as the platform would.
        void Click(string header) => ((INativeMenuItemExporterEventsImplBridge)items.Single(i => i.Header == header)).RaiseClicked();
    }

    /// <summary>
    /// Waits until the verify cache records the shortcut, then keeps the link's bytes, deletes the
    /// link and runs the installer again. The recorded flag must stop it from recreating the link,
    /// and the finally block writes the old bytes back.
    /// </summary>
    [AvaloniaFact]
    public async Task SelfInstall_CopiesTheLauncher_AndMakesTheDesktopShortcutOnlyOnce()
    {
        await TestHost.BootAsync();
        var app = TestHost.Paths.GetAppFolderPath();
        var link = Path.Combine(TestHost.Home, "Desktop", "Advance Launcher.lnk");
        // The start does not wait for the install.
        await TestHost.Until(() => File.ReadAllText(Path.Combine(app, "verify-cache.json")).Contains("\"WasShortcutCreated\": true"));
        // The launcher is copied into the app folder under the running process's file name.
        var target = Path.Combine(app, Path.GetFileName(Environment.ProcessPath!));
        var bytes = File.ReadAllBytes(link);

        Assert.True(File.Exists(target));

        File.Delete(link);
        try
        {
            await SelfInstaller.EnsureInstalled(new VerifyCacheService(), NullLogger.Instance);
            Assert.False(File.Exists(link));
        }
        finally
        {
            File.WriteAllBytes(link, bytes);
        }
    }

    /// <summary>
    /// Buttons appear in the given order, and only a set with Cancel allows a force close, which
    /// answers Cancel. The other sets are answered with their first button, and Show must return
    /// that button.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(MessageDialogButtons.YesNoCancel, "Да Нет Отмена", true)]
    [InlineData(MessageDialogButtons.YesNo, "Да Нет", false)]
    [InlineData(MessageDialogButtons.Ok, "OK", false)]
    public async Task MessageDialog_ShowsItsButtonsInOrder_AndOnlyWithCancelClosesUnanswered(MessageDialogButtons buttons, string names, bool canClose)
    {
        await TestHost.BootAsync();
        var shown = MessageDialogViewModel.Show("Текст", "Заголовок", MessageDialogIcon.Info, buttons);
        var dialog = await TestHost.DialogAsync<MessageDialogViewModel>();

        Assert.Equal(names, string.Join(" ", dialog.Answers.Select(a => a.Name)));
        Assert.Equal(canClose, dialog.CanForceClose);
        if (canClose)
            dialog.ForceCloseCommand.Execute(null);
        else
            dialog.AcceptAnswerCommand.Execute(dialog.Answers[0].Button);
        Assert.Equal(canClose ? MessageDialogButton.Cancel : dialog.Answers[0].Button, await shown);
    }

    /// <summary>
    /// Equal is true only when the value's runtime type is exactly the parameter type, so a string
    /// against object is false. NotEqual is true for 1 against string, but a null value gives
    /// false.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(false, "text", typeof(string), true)]
    [InlineData(false, "text", typeof(object), false)] // the exact type only
    [InlineData(true, 1, typeof(string), true)]
    [InlineData(true, null, typeof(string), false)]
    public void EqualsTypeConverter_MatchesTheExactType(bool not, object? value, Type type, bool expected)
    {
        var converter = not ? EqualsTypeConverter.NotEqual : EqualsTypeConverter.Equal;
        Assert.Equal(expected, converter.Convert(value, typeof(bool), type, null!));
    }

    internal static async Task<MainViewModel> ReadyAsync()
    {
        await TestHost.HomeAsync();
        return App.ViewModel!;
    }

    /// <summary>
    /// The cast fails if the switch was refused and the current view is still something other than
    /// settings.
    /// </summary>
    internal static SettingsViewModel OpenSettings(MainViewModel vm)
    {
        vm.SwitchToSettingsCommand.Execute(null);
        return (SettingsViewModel)vm.CurrentView;
    }

    /// <summary>
    /// The cast exposes the async form, so callers can await the switch, including the save that
    /// leaving settings triggers.
    /// </summary>
    internal static Task HomeAsync(MainViewModel vm) => ((IAsyncRelayCommand)vm.SwitchToHomeCommand).ExecuteAsync(null);

    /// <summary>The settings as the next start loads them from settings.json.</summary>
    internal static async Task<UserSettings> SavedAsync()
    {
        // A new service instance, so nothing comes from the app's in-memory settings.
        var service = new UserSettingsService(NullLogger<UserSettingsService>.Instance);
        await service.LoadSettings();
        return service.UserSettings;
    }

    private static HomeViewModel Home(MainViewModel vm) => (HomeViewModel)vm.CurrentView;
}
