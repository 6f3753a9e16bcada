/*
 * Shell view model that picks the visible page (home, settings or mods), handles closing,
 * minimizing and maximizing the main window, and exposes game-file commands that delegate to the
 * home page's launch bar. Whether a command can run depends on the exact runtime type of the
 * launch bar's LauncherState and on the mod operation tracker's busy flag. Property-change
 * subscriptions made at the end of the constructor re-query those commands whenever either source
 * changes. User settings are saved on going home, before closing, and after a game folder change,
 * where the verify cache is reset before the launch bar rechecks files.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using EVLAREL.ZenneVel.Common.Helpers;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;
using EVLAREL.ZenneVel.Tools.Handlers.TrayHandler;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Views.Home;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;
using EVLAREL.ZenneVel.UI.Views.Mods;
using EVLAREL.ZenneVel.UI.Views.Settings;
using EVLAREL.ZenneVel.UI.Views.Shell.Partials.Rail;
using EVLAREL.ZenneVel.UI.Views.Shell.Partials.TitleBar;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Surfaced through Version and, with a prefix, through LauncherVersion, giving "AB-1.0.2".
    /// </summary>
    public const string CurrentVersion = "1.0.2";

    private readonly HomeViewModel _homeViewModel;
    private readonly SettingsViewModel _settingsViewModel;
    private readonly ModsViewModel _modsViewModel;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IVerifyCacheService _verifyCacheService;
    private readonly TrayHandler _trayHandler;
    private readonly ModOperationTracker _modOperationTracker;
    private readonly ILogger<MainViewModel> _logger;

    /// <summary>
    /// The three Is*Selected flags compare this by reference against the injected page instances,
    /// so each change also raises notices for them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHomeSelected), nameof(IsSettingsSelected), nameof(IsModsSelected))]
    public partial ViewModelBase CurrentView { get; set; }

    /// <summary>
    /// Initial hint text, replaced by CheckForUpdates as a check runs and completes.
    /// </summary>
    [ObservableProperty]
    public partial string UpdateStatus { get; set; } = "Проверим, вышла ли новая версия лаунчера или файлов игры.";

    /// <summary>Управляет анимацией для размытия фона.</summary>
    [ObservableProperty] public partial bool NeedBlurBackground { get; set; }

    /// <summary>Хранит информацию развернуто ли окно или нет.</summary>
    [ObservableProperty] public partial bool IsWindowMaximized { get; set; }

    /// <summary>Указывает, идут ли какие-нибудь изменения или загрузки файлов (обновление лаунчера или игры).</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CloseAppCommand))]
    public partial bool IsUpdating { get; set; }

    /// <summary>
    /// Dependencies are stored first, then the commands are built, and the event handlers are
    /// attached last, because those handlers call NotifyCanExecuteChanged on the command
    /// properties. RestoreGameCommand comes from the RelayCommand attribute on RestoreGame rather
    /// than from this body.
    /// </summary>
    public MainViewModel(
        HomeViewModel homeViewModel,
        SettingsViewModel settingsViewModel,
        ModsViewModel modsViewModel,
        RailViewModel rail,
        TitleBarViewModel titleBar,
        IUserSettingsService userSettingsService,
        IVerifyCacheService verifyCacheService,
        TrayHandler trayHandler,
        ModOperationTracker modOperationTracker,
        ILogger<MainViewModel> logger)
    {
        _homeViewModel = homeViewModel;
        _settingsViewModel = settingsViewModel;
        _modsViewModel = modsViewModel;
        Rail = rail;
        TitleBar = titleBar;
        _userSettingsService = userSettingsService;
        _verifyCacheService = verifyCacheService;
        _trayHandler = trayHandler;
        _modOperationTracker = modOperationTracker;
        _logger = logger;
        // Set only after _homeViewModel is stored, so IsHomeSelected is true from the start.
        CurrentView = _homeViewModel;

        // Settings are saved on every return to the home page, not only when leaving settings.
        SwitchToHomeCommand = new AsyncRelayCommand(async () =>
        {
            CurrentView = _homeViewModel;
            await userSettingsService.SaveSettings();
        });

        // Settings and mods share one guard, so both stay disabled in any launcher state outside
        // the four that CanOpenSettings accepts.
        SwitchToSettingsCommand = new RelayCommand(() =>
        {
            CurrentView = _settingsViewModel;
        }, CanOpenSettings);

        SwitchToModsCommand = new RelayCommand(SwitchToMods, CanOpenSettings);

        // Settings are saved before the window is hidden or closed. HideInTray decides between the
        // two, and the command is disabled while IsUpdating is true.
        CloseAppCommand = new AsyncRelayCommand(async () =>
        {
            await userSettingsService.SaveSettings();

            if (_userSettingsService.UserSettings.HideInTray)
            {
                _trayHandler.HideWindowToTray();
            }
            else
            {
                App.MainWindow.Close();
            }
        }, () => !IsUpdating);

        MinimizeAppCommand = new RelayCommand(() =>
        {
            App.MainWindow.WindowState = WindowState.Minimized;
        });

        ToggleMaximizeCommand = new RelayCommand(() =>
        {
            // From Minimized this goes to Maximized, since only Maximized maps back to Normal.
            App.MainWindow.WindowState = App.MainWindow.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        });

        // Switches to the home page before awaiting the launch bar's integrity run.
        StartGameIntegrityCommand = new AsyncRelayCommand(async () =>
        {
            CurrentView = _homeViewModel;
            await LaunchBar.StartGameIntegrity();
        }, CanExecuteIntegrity);

        // Blocked only while the launcher state is exactly ExtractingState or a mod operation is
        // busy. The exact type comparison means a subclass of ExtractingState would not block it.
        ChooseGameFolderCommand = new AsyncRelayCommand(async () =>
        {
            await ChooseGameFolder();
        }, () => LaunchBar.LauncherState.GetType() != typeof(ExtractingState) && !_modOperationTracker.IsBusy);

        CheckForUpdatesCommand = new AsyncRelayCommand(CheckForUpdates, CanExecuteIntegrity);

        // Only LauncherState changes matter. The handler filters out every other property.
        LaunchBar.PropertyChanged += OnLaunchBarPropertyChanged;
        // Any tracker property change refreshes the game-file commands but not the navigation
        // commands, whose guard ignores the tracker.
        _modOperationTracker.PropertyChanged += (_, _) => RefreshGameFileCommands();
    }

    public IAsyncRelayCommand CheckForUpdatesCommand { get; }

    /// <summary>
    /// Shows an interim status, awaits the launch bar's check, then maps the result to text stamped
    /// with local time. For example, UpToDate at 14:05 yields the up-to-date message ending in
    /// 14:05. Any unlisted result falls to the failure text.
    /// </summary>
    private async Task CheckForUpdates()
    {
        UpdateStatus = "Проверяем обновления…";
        var result = await LaunchBar.CheckForUpdatesAsync();
        var time = DateTime.Now.ToString("HH:mm");
        UpdateStatus = result switch
        {
            UpdateCheckResult.UpToDate => $"У вас последняя версия. Проверено в {time}.",
            UpdateCheckResult.Updating => "Устанавливаем обновление…",
            UpdateCheckResult.Declined => $"Доступно обновление. Проверено в {time}.",
            UpdateCheckResult.GameNotInstalled => "Проверка станет доступна после установки игры.",
            _ => "Не удалось проверить обновления. Попробуйте позже."
        };
    }

    public RailViewModel Rail { get; }
    public TitleBarViewModel TitleBar { get; }
    /// <summary>
    /// Read through the home view model on every access rather than cached.
    /// </summary>
    private LaunchBarViewModel LaunchBar => _homeViewModel.LaunchBar;

    public bool IsHomeSelected => CurrentView == _homeViewModel;
    public bool IsSettingsSelected => CurrentView == _settingsViewModel;
    public bool IsModsSelected => CurrentView == _modsViewModel;

    public string Version => CurrentVersion;
    public string LauncherVersion => GetVersionInfo();

    /// <summary>Команда для перемещения на главную страницу.</summary>
    public IRelayCommand SwitchToHomeCommand { get; }

    /// <summary>Команда для перемещения к странице настроек.</summary>
    public IRelayCommand SwitchToSettingsCommand { get; }

    public IRelayCommand SwitchToModsCommand { get; }

    public IRelayCommand CloseAppCommand { get; }

    public IRelayCommand MinimizeAppCommand { get; }

    public IRelayCommand ToggleMaximizeCommand { get; }

    public IAsyncRelayCommand StartGameIntegrityCommand { get; }

    public IAsyncRelayCommand ChooseGameFolderCommand { get; }

    /// <summary>
    /// Exact type matches against ReadyToPlay, NeedUpdate, Retry and NoConnection; every other
    /// state returns false. The mod tracker is not consulted here.
    /// </summary>
    private bool CanOpenSettings()
    {
        var state = LaunchBar.LauncherState.GetType();
        return state == typeof(ReadyToPlayState) || state == typeof(NeedUpdateState) ||
               state == typeof(RetryState) || state == typeof(NoConnectionState);
    }

    /// <summary>
    /// The busy tracker short-circuits to false first. The accepted states are the same as
    /// CanOpenSettings minus NoConnectionState, so with no connection the game-file commands stay
    /// disabled while navigation works.
    /// </summary>
    private bool CanExecuteIntegrity()
    {
        if (_modOperationTracker.IsBusy) return false;
        var state = LaunchBar.LauncherState.GetType();
        return state == typeof(ReadyToPlayState) || state == typeof(NeedUpdateState) || state == typeof(RetryState);
    }

    /// <summary>
    /// Run on mod-tracker changes; launcher-state changes refresh these commands as well.
    /// </summary>
    private void RefreshGameFileCommands()
    {
        // The navigation commands are left out because their guard reads only the launcher state.
        StartGameIntegrityCommand.NotifyCanExecuteChanged();
        ChooseGameFolderCommand.NotifyCanExecuteChanged();
        CheckForUpdatesCommand.NotifyCanExecuteChanged();
        RestoreGameCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// OnAttached runs on every switch to mods, even if mods is already the current view.
    /// </summary>
    private void SwitchToMods()
    {
        CurrentView = _modsViewModel;
        _modsViewModel.OnAttached();
    }

    private void OnLaunchBarPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // All six state-dependent commands are re-queried, because each guard reads LauncherState.
        if (e.PropertyName != nameof(LaunchBarViewModel.LauncherState)) return;
        SwitchToSettingsCommand.NotifyCanExecuteChanged();
        SwitchToModsCommand.NotifyCanExecuteChanged();
        StartGameIntegrityCommand.NotifyCanExecuteChanged();
        ChooseGameFolderCommand.NotifyCanExecuteChanged();
        CheckForUpdatesCommand.NotifyCanExecuteChanged();
        RestoreGameCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Save user settings.</summary>
    public Task SaveSettingsAsync() => _userSettingsService.SaveSettings();

    /// <summary>
    /// Concatenates the prefix with Version, for example "AB-1.0.2".
    /// </summary>
    private string GetVersionInfo() => "AB-" + Version;

    /// <summary>
    /// Команда для восстановление игры до состояние как будто она ни разу не устанавливалась, без наличия файлов от обновлений.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteIntegrity))]
    private async Task RestoreGame()
    {
        // Asks for confirmation with Cancel as the default button. A false result leaves the view
        // and game untouched.
        var text = "Вы уверены, что хотите приступить к восстановлению игры?\n" +
                   "Данное действие необратимо.";
        var choice = await MessageDialogViewModel.ShowConfirmDelete(
            text,
            "Подтверждение",
            MessageDialogIcon.Question,
            MessageDialogButtons.YesCancel,
            MessageDialogButton.Cancel);
        if (!choice) return;

        // The home page is shown before the restore starts on the launch bar.
        CurrentView = _homeViewModel;
        await LaunchBar.RestoreGame();
    }

    private async Task ChooseGameFolder()
    {
        // A null or whitespace result is treated as a cancelled dialog.
        var path = await OpenFolderDialogHelper.OpenFolderDialog();
        if (path == null || string.IsNullOrWhiteSpace(path)) return;
        // Picking the current folder again returns early, so the cache reset and recheck below are
        // skipped.
        if (path == _userSettingsService.UserSettings.GamePath) return;

        // Logged before the assignment so the old path is still readable.
        _logger.LogInformation(
            "Папка с игрой была изменена с {OldPath} на {NewPath}",
            _userSettingsService.UserSettings.GamePath,
            path);
        _userSettingsService.UserSettings.GamePath = path;
        await _userSettingsService.SaveSettings();
        // The cache is reset after the new path is saved and before the launch bar re-enters the
        // file-checking state.
        await _verifyCacheService.ResetForNewGameFolderAsync();
        await LaunchBar.OnCheckingFilesState();
    }
}
