/*
 * Runs the launcher update check: asks the update handler whether a newer version exists, gives up
 * when the game is not installed, shows an update dialog over a blurred background and, on
 * acceptance, records that in the verify cache and launches the external updater. Callers that
 * overlap share one in-progress check. UpdateStarted fires only after the updater was actually
 * launched; every failure, including exceptions, ends as Failed.
 */
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;
using EVLAREL.ZenneVel.Tools.Helpers.UI;
using EVLAREL.ZenneVel.UI.Dialogs.Update;
using EVLAREL.Updater.Core.Interfaces;
using EVLAREL.Updater.Core.Types;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Tools.Managers
{
    public class UpdateManager
    {
        private readonly IUpdateHandler _updateHandler;
        private readonly IVerifyCacheService _verifyCacheService;
        private readonly IServiceProvider _services;
        private readonly ILogger<UpdateManager> _logger;

        public UpdateManager(
            IUpdateHandler updateHandler,
            IVerifyCacheService verifyCacheService,
            IServiceProvider services,
            ILogger<UpdateManager> logger)
        {
            _updateHandler = updateHandler;
            _verifyCacheService = verifyCacheService;
            _services = services;
            _logger = logger;
        }

        /// <summary>
        /// The last check task; it is handed out again while still running and replaced once it has
        /// completed.
        /// </summary>
        private Task<UpdateCheckResult>? _updateCheck;

        public event Action? UpdateStarted;

        public Task<UpdateCheckResult> CheckForUpdatesAsync()
        {
            // While a check is in flight every caller gets the same task, so the dialog is not
            // shown twice; after it completes the next call starts a fresh check.
            if (_updateCheck is { IsCompleted: false })
                return _updateCheck;

            return _updateCheck = RunUpdateCheckAsync();
        }

        private async Task<UpdateCheckResult> RunUpdateCheckAsync()
        {
            try
            {
                _updateHandler.EnsureUpdaterPath();

                // The current launcher version is taken from the main view model and may be null
                // when no view model is set.
                var (newVersion, updateKind) = await _updateHandler.IsNeedUpdate(App.ViewModel?.Version);

                _logger.LogInformation("Launcher path " + Environment.ProcessPath);

                var verifyCache = await _verifyCacheService.GetAsync();

                // A missing cache or zero files counts as not installed; this is checked before
                // the update kind, so GameNotInstalled wins even when an update exists.
                if (verifyCache is null || verifyCache.FileCount == 0)
                    return UpdateCheckResult.GameNotInstalled;

                if (updateKind == UpdateKind.None)
                {
                    _logger.LogInformation("Обновление не требуется.");
                    return UpdateCheckResult.UpToDate;
                }

                // When no update info comes back, the dialog is shown with whatever texts the view
                // model already holds.
                var info = await _updateHandler.GetUpdateInfoAsync(CancellationToken.None);
                var updateDialog = _services.GetRequiredService<UpdateDialogViewModel>();

                if (info != null)
                {
                    // The description is the text the update info gives for the newly found
                    // version.
                    var versionMessage = info.GetMessageForVersion(newVersion);

                    updateDialog.UpdateMessage = info.DefaultMessage;
                    updateDialog.UpdateDescription = versionMessage;
                }
                // A decline returns without touching the cache or starting the updater.
                var accepted = await BackgroundBlurHelper.WithBlurAsync(updateDialog.ShowDialog);

                if (!accepted)
                    return UpdateCheckResult.Declined;

                // Acceptance is stored before the updater runs, so it is recorded even when the
                // launch then fails.
                await _verifyCacheService.SetUpdateAcceptedAsync(true);

                // The update kind is passed to the updater as its integer value; a false return
                // ends as Failed without marking the app as updating.
                if (!_updateHandler.RunUpdater(Environment.ProcessPath!, (int) updateKind))
                    return UpdateCheckResult.Failed;

                // IsUpdating is set and UpdateStarted raised only after the updater launched
                // successfully.
                App.ViewModel!.IsUpdating = true;
                UpdateStarted?.Invoke();

                return UpdateCheckResult.Updating;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and any exception from the steps above
                // maps to Failed.
                _logger.LogError("Не удалось проверить наличие обновлений | " + ex.Message);
                return UpdateCheckResult.Failed;
            }
        }
    }
}
