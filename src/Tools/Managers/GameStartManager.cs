/*
 * Launches the game on the selected server only after a chain of guards passes. It stops silently
 * during an update, tells the user to wait while a mod operation runs, and needs the launcher flow
 * to be in ReadyToPlayState. It then checks the nickname, game path and server password. Each
 * dialog first shows the main window and blurs the background, then clears the blur once the
 * dialog returns. After that it raises Launching, syncs modloader.ini, starts the game and moves
 * the flow to MonitoringGameState. Any exception in that sequence shows an error and returns the
 * flow to ReadyToPlayState.
 */
using EVLAREL.ZenneVel.Models;
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using EVLAREL.ZenneVel.Services.Modification.Models;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Tools.Handlers.DialogHandler;
using EVLAREL.ZenneVel.Tools.Handlers.IniHandler;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;
using Avalonia.Controls;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Tools.Managers
{
    public class GameStartManager(
        IUserSettingsService userSettingsService,
        IGameLauncherService gameLauncherService,
        IInstalledModsStore installedModsStore,
        IDialogHandler dialogHandler,
        ServersViewModel servers,
        LauncherFlow flow,
        ModOperationTracker modOperationTracker,
        ILogger<GameStartManager> logger)
    {
        private readonly IUserSettingsService _userSettingsService = userSettingsService;
        private readonly IGameLauncherService _gameLauncherService = gameLauncherService;
        private readonly IInstalledModsStore _installedModsStore = installedModsStore;
        private readonly IDialogHandler _dialogHandler = dialogHandler;
        private readonly ServersViewModel _servers = servers;
        private readonly LauncherFlow _flow = flow;
        private readonly ModOperationTracker _modOperationTracker = modOperationTracker;
        private readonly ILogger<GameStartManager> _logger = logger;

        /// <summary>
        /// Raised once every check has passed and the plugin list is built, but before the ini is
        /// rewritten and the game is started, so subscribers also see attempts that fail
        /// afterwards.
        /// </summary>
        public event Action? Launching;

        public async Task StartAsync()
        {
            if (App.ViewModel is { IsUpdating: true })
            {
                return;
            }
            // These first guards sit outside the try, so an exception from them skips the error
            // dialog and the ReadyToPlayState reset below.
            if (_modOperationTracker.IsBusy)
            {
                App.ViewModel.NeedBlurBackground = true;
                App.MainWindow.Show();
                await MessageDialogViewModel.ShowInfo(
                    "Дождитесь окончания установки модификации.",
                    "Уведомление");
                App.ViewModel.NeedBlurBackground = false;

                return;
            }
            // Any other state, including null, skips the launch and only logs the state's type
            // name.
            if (_flow.Current is not ReadyToPlayState)
            {
                _logger.LogInformation(
                    "Запуск игры пропущен: лаунчер не готов ({State})",
                    _flow.Current?.GetType().Name);

                return;
            }

            var userSettings = _userSettingsService.UserSettings;
            try
            {
                
                if (string.IsNullOrEmpty(userSettings.NickName))
                {
                    App.ViewModel.NeedBlurBackground = true;
                    App.MainWindow.Show();
                    await _dialogHandler.ShowInfoDialog("Для начала игры укажите свой никнейм.");
                    App.ViewModel.NeedBlurBackground = false;

                    return;
                }

                if (string.IsNullOrEmpty(userSettings.GamePath))
                {
                    App.ViewModel.NeedBlurBackground = true;
                    App.MainWindow.Show();
                    await _dialogHandler.ShowInfoDialog("Для начала установите игру.");
                    App.ViewModel.NeedBlurBackground = false;

                    return;
                }

                var server = _servers.SelectedServer;
                if (server == null)
                {
                    return;
                }

                // A saved password wins after trimming, and whitespace-only counts as none;
                // otherwise a protected server prompts, with null meaning the user cancelled; an
                // unprotected server with nothing saved starts with a null password.
                string? password = null;
                var savedPassword = server.SavedPassword?.Trim();
                if (!string.IsNullOrWhiteSpace(savedPassword))
                {
                    password = savedPassword;
                }
                else if (server.HasPassword)
                {
                    App.ViewModel.NeedBlurBackground = true;
                    App.MainWindow.Show();
                    password = await _dialogHandler.ShowPasswordDialogAsync();
                    App.ViewModel.NeedBlurBackground = false;
                    if (password == null)
                    {
                        return;
                    }
                }

                // Only built-in plugins that are switched on are passed, by ExecuteName: entries
                // [A on, B off, custom C on] yield just [A].
                var plugins = userSettings
                    .Plugins
                    .Where(p => p is not CustomPluginEntry)
                    .Where(p => p.State)
                    .Select(p => p.ExecuteName)
                    .ToArray();
                
                Launching?.Invoke();

                // Runs before StartGame so modloader.ini on disk already reflects each installed
                // mod's enabled state when the game process starts.
                await this.UpdateModloaderState(userSettings.GamePath);

                await _gameLauncherService.StartGame(
                    server.IpAddress,
                    server.Port.ToString(),
                    userSettings.NickName,
                    userSettings.GamePath,
                    plugins,
                    password);
                // The flow leaves ReadyToPlayState only after StartGame returns without throwing;
                // a throw from either call lands in the catch.
                await _flow.RunAsync<MonitoringGameState>();
            }
            catch (Exception e)
            {
                // A dialog above may have thrown while the background was blurred.
                App.ViewModel.NeedBlurBackground = false;
                await MessageDialogViewModel.ShowError(
                    "Произошла ошибка при запуске игры. Проверьте целостность файлов или обратитесь в технический раздел за помощью!");
                _logger.LogError("Не удалось запустить игру | {Message}", e.Message);
                // Puts the flow back so a later StartAsync call passes the ReadyToPlayState guard
                // again.
                await _flow.RunAsync<ReadyToPlayState>();
            }
        }
        
        /// <summary>
        /// Rewrites the mod list in gamePath/modloader/modloader.ini from the installed-mods store,
        /// and skips the step if the file is absent rather than creating it; the caller has already
        /// rejected an empty path.
        /// </summary>
        private async Task UpdateModloaderState(string? gamePath)
        {
            var modloaderPath = Path.Combine(gamePath, "modloader", "modloader.ini");
            if (!File.Exists(modloaderPath))
            {
                return;
            }
            var iniHandler = new ModloaderEntryHandler(modloaderPath);
            var installedModsEntries = await _installedModsStore.GetAllAsync(CancellationToken.None);
            var modloaderEntries = new List<ModloaderEntry>();
            // Mods whose manifest cannot be enabled are left out; each other mod maps Id to
            // ExecuteName, IsEnabled to State and Title to Name.
            foreach (var installedMod in installedModsEntries.Where(e => e.Manifest.CanBeEnabled))
            {
                modloaderEntries.Add(new ModloaderEntry
                {
                    ExecuteName = installedMod.Manifest.Id,
                    State = installedMod.IsEnabled,
                    Name = installedMod.Manifest.Title,
                });
            }
            iniHandler.UpdateMods(modloaderEntries);
        }
    }
}
