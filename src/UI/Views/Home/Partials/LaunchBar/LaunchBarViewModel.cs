/*
 * Drives the home screen's launch bar by mirroring the launcher flow's state, progress and
 * messages into bindable properties and routing one main button to cancel, start the game, or let
 * the current state act. StartAsync must be called to begin the flow; it runs only once per
 * instance. Flow events are posted to the Avalonia UI thread before properties change. When the
 * flow settles in ReadyToPlayState, follow-up checks count failed cached files, check for launcher
 * updates and count mods with updates, while a busy mod operation blocks the button only in that
 * ready state.
 */
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.Services.LauncherState.Interfaces;
using EVLAREL.ZenneVel.Services.LauncherState.Interfaces.Factory;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;
using EVLAREL.ZenneVel.ViewModels;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;

public partial class LaunchBarViewModel : ViewModelBase
{
    private readonly LauncherFlow _flow;
    private readonly IStateFactory _stateFactory;
    private readonly UpdateManager _updateManager;
    private readonly GameStartManager _gameStartManager;
    private readonly ModOperationTracker _modOperationTracker;
    private readonly IVerifyCacheService _verifyCacheService;
    private readonly IServiceProvider _services;
    private readonly ILogger<LaunchBarViewModel> _logger;

    private bool _isStarted;
    private bool _isReadyCheckRunning;

    public LaunchBarViewModel(IUserSettingsService userSettingsService,
        IVerifyCacheService verifyCacheService,
        IStateFactory stateFactory,
        LauncherFlow flow,
        UpdateManager updateManager,
        GameStartManager gameStartManager,
        ModOperationTracker modOperationTracker,
        ServersViewModel servers,
        IServiceProvider services,
        ILogger<LaunchBarViewModel> logger)
    {
        UserSettings = userSettingsService.UserSettings;
        Servers = servers;
        _verifyCacheService = verifyCacheService;
        _stateFactory = stateFactory;
        _flow = flow;
        _updateManager = updateManager;
        _gameStartManager = gameStartManager;
        _modOperationTracker = modOperationTracker;
        _services = services;
        _logger = logger;

        // The button is enabled only while cancelling is allowed and play is not blocked by mods.
        // AllowConcurrentExecutions lets a second press reach ExecuteAction while an earlier press
        // is still awaiting, which is how a running flow gets cancelled.
        ButtonActionCommand = new AsyncRelayCommand(ExecuteAction,
            () => IsCancelAvailable && !IsPlayBlockedByMods,
            AsyncRelayCommandOptions.AllowConcurrentExecutions);

        IsCancelAvailable = true;
        Progress = 0;
        AdditionalStatus = string.Empty;
        MessageStatus = "Проверка файлов";
        ButtonText = "Играть".ToUpper();

        // Placeholder state shown until the flow raises its first StateChanged.
        LauncherState = _stateFactory.CreateState<CheckingFilesState>();

        _flow.StateChanged += OnStateChanged;
        _flow.ProgressChanged += OnProgressChanged;
        _flow.Settled += OnSettled;
        _gameStartManager.Launching += OnGameLaunching;
        _updateManager.UpdateStarted += OnUpdateStarted;
        // IsBusy is re-read on every property change of the tracker, whichever property changed.
        _modOperationTracker.PropertyChanged += (_, _) => IsModOperationRunning = _modOperationTracker.IsBusy;
    }

    public UserSettings UserSettings { get; }

    public ServersViewModel Servers { get; }

    #region Status

    [ObservableProperty] private string _messageStatus = null!;
    [ObservableProperty] private double _progress;
    [ObservableProperty] private string _additionalStatus = null!;
    [ObservableProperty] private string _buttonText = null!;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ButtonActionCommand))]
    private bool _isCancelAvailable;

    #endregion

    #region Launcher State

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsReadyToPlay))]
    [NotifyPropertyChangedFor(nameof(IsPlayBlockedByMods))]
    [NotifyCanExecuteChangedFor(nameof(ButtonActionCommand))]
    private ILauncherState _launcherState = null!;

    public bool IsReadyToPlay => LauncherState is ReadyToPlayState;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPlayBlockedByMods))]
    [NotifyCanExecuteChangedFor(nameof(ButtonActionCommand))]
    public partial bool IsModOperationRunning { get; private set; }

    /// <summary>
    /// True only when both hold, so a mod operation during any other state leaves the button
    /// usable, for example to cancel.
    /// </summary>
    public bool IsPlayBlockedByMods => IsModOperationRunning && IsReadyToPlay;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasModsToUpdate))]
    private int _modsToUpdateCount;

    public bool HasModsToUpdate => ModsToUpdateCount > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFailedFiles))]
    [NotifyPropertyChangedFor(nameof(FailedFilesMessage))]
    public partial int FailedFilesCount { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFailedFiles))]
    public partial bool IsOffline { get; private set; }

    /// <summary>
    /// An offline ready state hides the failed-files notice even when the count is above zero.
    /// </summary>
    public bool HasFailedFiles => FailedFilesCount > 0 && !IsOffline;
    public string FailedFilesMessage => $"Не удалось обновить файлов: {FailedFilesCount}";

    #endregion

    public IAsyncRelayCommand ButtonActionCommand { get; }

    #region Commands

    [RelayCommand]
    private Task RetryUpdate() => _flow.RunAsync<DownloadingState>();

    [RelayCommand]
    private Task RetryConnection() => _flow.RunAsync<CheckFileServerStatusState>();

    #endregion

    public async Task StartAsync()
    {
        // A second call returns at once, so the flow is started a single time.
        if (_isStarted)
            return;

        _isStarted = true;

        _logger.LogInformation("Launcher emit. Version: {Version}", App.ViewModel?.Version);

        // With no game path stored, the flow begins by choosing a folder; otherwise it checks
        // whether the game is already running.
        if (string.IsNullOrEmpty(UserSettings.GamePath))
            await _flow.RunAsync<ChooseGameFolderState>();
        else
            await _flow.RunAsync<CheckingGameRunningState>();
    }

    public Task StartGameIntegrity() => _flow.RunAsync<CheckingGameIntegrityState>();

    public Task RestoreGame() => _flow.RunAsync<RestoreGameState>();

    public async Task OnCheckingFilesState()
    {
        // The integrity check request is awaited before the file-server check starts, so the two
        // run one after the other.
        await _verifyCacheService.RequestIntegrityCheckAsync();
        await _flow.RunAsync<CheckFileServerStatusState>();
    }

    public Task<UpdateCheckResult> CheckForUpdatesAsync() => _updateManager.CheckForUpdatesAsync();

    private async Task ExecuteAction()
    {
        _logger.LogInformation($"Executed state {LauncherState}");

        // While the flow runs, the button is disabled during cancellation plus a 500 ms pause,
        // then re-enabled unless the app is updating.
        if (_flow.IsRunning)
        {
            IsCancelAvailable = false;
            await _flow.CancelAsync();
            await Task.Delay(500);
            IsCancelAvailable = !IsUpdating;
            return;
        }

        // Reads the flow's own current state rather than LauncherState, which is only updated
        // later through a UI-thread post.
        if (_flow.Current is ReadyToPlayState)
        {
            await _gameStartManager.StartAsync();
            return;
        }

        await _flow.ActAsync();
    }

    private static bool IsUpdating => App.ViewModel?.IsUpdating == true;

    private void OnStateChanged(ILauncherState state)
    {
        // Every state change is queued to the UI thread, so the bound properties are set there in
        // the order the events arrived.
        Dispatcher.UIThread.Post(() =>
        {
            LauncherState = state;
            MessageStatus = state.StateMessage;
            AdditionalStatus = state.AdditionalMessage ?? string.Empty;
            Progress = state.Progress;
            // When the state awaits the user its action text becomes the label; otherwise the
            // button offers cancelling.
            ButtonText = state.IsAwaitingUserAction ? state.ActionText.ToUpper() : "ОТМЕНИТЬ";
            IsCancelAvailable = !IsUpdating;
            IsOffline = state is ReadyToPlayState { IsOffline: true };

            // The failed count is cleared on leaving the ready state and set again only by
            // RunReadyChecksAsync.
            if (state is not ReadyToPlayState)
                FailedFilesCount = 0;
        });
    }

    private void OnProgressChanged(string message, double progress)
    {
        Dispatcher.UIThread.Post(() =>
        {
            Progress = progress;
            // Uses the last posted state's message, so progress text pairs with whatever state the
            // UI currently shows.
            MessageStatus = LauncherState.StateMessage;
            AdditionalStatus = message;
        });
    }

    private void OnSettled(ILauncherState state)
    {
        if (state is ReadyToPlayState)
            Dispatcher.UIThread.Post(() => _ = RunReadyChecksAsync());
    }

    private void OnGameLaunching()
    {
        // Unlike the flow handlers, these setters run directly on whichever thread raises the
        // event.
        IsCancelAvailable = false;
        MessageStatus = "Запускаем игру..";
    }

    private void OnUpdateStarted()
    {
        IsCancelAvailable = false;
    }

    private async Task RunReadyChecksAsync()
    {
        // Guards against overlapping runs when the flow settles again before a check finishes; the
        // flag is cleared in finally.
        if (_isReadyCheckRunning)
            return;

        _isReadyCheckRunning = true;

        try
        {
            var verify = await _verifyCacheService.GetAsync();

            // The state is re-checked after the await, so a flow that has moved on keeps
            // FailedFilesCount at zero; a null result counts as zero.
            if (LauncherState is ReadyToPlayState)
                FailedFilesCount = verify?.Files.Count ?? 0;

            // The result is not used here; this call only triggers the update check.
            await CheckForUpdatesAsync();

            // Resolved from the provider on each run instead of being injected in the constructor.
            var modificationService = _services.GetRequiredService<IModificationService>();
            ModsToUpdateCount = await modificationService.GetModsForUpdatesCountAsync();
        }
        catch (Exception e)
        {
            // Only the message is logged, and any steps after the failing one in this run are
            // skipped.
            _logger.LogError("Не удалось выполнить проверки после запуска | {Message}", e.Message);
        }
        finally
        {
            _isReadyCheckRunning = false;
        }
    }
}
