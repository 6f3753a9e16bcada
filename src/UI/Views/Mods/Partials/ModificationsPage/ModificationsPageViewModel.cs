/*
 * Backs the mods page: it fetches the server catalogue with a 20-second limit, merges it with the
 * mods in the installed store into one observable list, and runs the install, update, reinstall
 * and uninstall commands on the items. OnAttached starts this; it subscribes once to launcher
 * state and caches the load task, so later attaches share one load unless it faulted. Install,
 * update, reinstall and uninstall each refuse while the game runs and hold an operation-tracker
 * scope until they return. StartDownloadOperation and FinishDownloadOperation bracket each
 * install, update or reinstall to set and clear the item's busy, progress and cancel state.
 * ServerMods keeps the fetched list so an update can find the newer model by Id.
 */
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EVLAREL.ZenneVel.Models;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using EVLAREL.ZenneVel.Services.Modification.Models;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using Avalonia.Threading;
using EVLAREL.ZenneVel.ViewModels;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Views.Mods.Partials.Modification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EVLAREL.ZenneVel.UI.Views.Mods.Partials.ModificationsPage;

public partial class ModificationsPageViewModel : ViewModelBase
{
    #region Fields

    private readonly IModificationService _modificationService;
    private readonly IInstalledModsStore _installedModsStore;
    /// <summary>
    /// Begin() returns a disposable scope; commands hold it with using until the method returns, so
    /// it also spans the success or error dialog shown at the end.
    /// </summary>
    private readonly EVLAREL.ZenneVel.Tools.Managers.ModOperationTracker _operationTracker;
    private readonly LauncherFlow _launcherFlow;
    private readonly ILogger<ModificationsPageViewModel> _logger;
    /// <summary>
    /// Set by the first OnAttached so attaching the page again does not add a second StateChanged
    /// handler.
    /// </summary>
    private bool _isFlowSubscribed;
    private bool _disposed;
    /// <summary>
    /// Load started by OnAttached; a running or finished task is handed back again, and only a
    /// faulted one is replaced by a new load.
    /// </summary>
    private Task? _loadingTask;

    #endregion

    #region Properties

    /// <summary>
    /// True while the launcher flow is in MonitoringGameState; each change runs
    /// OnIsGameRunningChanged, which notifies every item.
    /// </summary>
    [ObservableProperty]
    public partial bool IsGameRunning { get; private set; }

    /// <summary>
    /// Set when the server fetch throws and cleared at the start of each load.
    /// </summary>
    [ObservableProperty]
    public partial bool HasLostConnection { get; private set; }

    /// <summary>
    /// Replaced as a whole by BuildModificationWithStorageMods: installed mods first, then server
    /// mods with no installed counterpart.
    /// </summary>
    [ObservableProperty]
    public partial ObservableCollection<ModificationViewModel>? Modifications { get; set; }

    /// <summary>
    /// Items built from the last server fetch; null when the fetch threw or the service returned
    /// null.
    /// </summary>
    private List<ModificationViewModel>? ServerMods { get; set; }

    #endregion

    #region Constructor

    public ModificationsPageViewModel(
        IModificationService modificationService,
        IInstalledModsStore installedModsStore,
        EVLAREL.ZenneVel.Tools.Managers.ModOperationTracker operationTracker,
        LauncherFlow launcherFlow,
        ILogger<ModificationsPageViewModel> logger)
    {
        _modificationService = modificationService;
        _installedModsStore = installedModsStore;
        _operationTracker = operationTracker;
        _launcherFlow = launcherFlow;
        _logger = logger;
    }

    #endregion

    #region Public Methods

    public Task OnAttached()
    {
        if (!_isFlowSubscribed)
        {
            _isFlowSubscribed = true;
            _launcherFlow.StateChanged += state =>
            {
                // Posted to the UI dispatcher so the property change, and the item notifications
                // it triggers, run on the UI thread whichever thread raises StateChanged.
                Dispatcher.UIThread.Post(() =>
                {
                    IsGameRunning = state is MonitoringGameState;
                });
            };
        }

        // Read directly because the handler only sees later state changes.
        IsGameRunning = _launcherFlow.Current is MonitoringGameState;

        // OnLoadModificationFromServer catches its own errors, so a fault here comes from the
        // installed store or the merge; a second attach during or after a good load returns the
        // same task.
        if (_loadingTask == null || _loadingTask.IsFaulted)
        {
            _loadingTask = OnLoadModification();
        }

        return _loadingTask;
    }

    /// <summary>
    /// Writes the enabled flag straight to the store; it shows no dialog, opens no tracker scope
    /// and does not touch the item's flags.
    /// </summary>
    public async Task OnSwitchModificationState(string modId, bool state)
    {
        await _installedModsStore.SetModState(modId, state);
    }

    #endregion

    #region Methods

    private async Task OnLoadModification()
    {
        // Cleared before fetching so a retry after a failure drops the offline state unless the
        // fetch fails again.
        HasLostConnection = false;

        ServerMods = await OnLoadModificationFromServer();
        // Runs even when ServerMods is null, so installed mods still show without a connection.
        await BuildModificationWithStorageMods(ServerMods);
    }

    /// <summary>
    /// Returns true and shows a warning when any installed mod's Id is in ConflictsWith. Titles
    /// follow the ConflictsWith order: with ConflictsWith [A, B] and only B installed, the dialog
    /// lists B's title alone.
    /// </summary>
    private async Task<bool> HasInstalledConflicts(ModificationViewModel modification)
    {
        var mod = modification.Model.Manifest;

        if (mod.ConflictsWith.Count == 0)
        {
            return false;
        }

        var installed = await _installedModsStore.GetAllAsync();

        var conflicts = installed
            .Where(m => mod.ConflictsWith.Contains(m.Manifest.Id))
            .ToList();

        if (!conflicts.Any())
        {
            return false;
        }

        var sb = new StringBuilder();
        sb.AppendLine("Установка невозможна. Данная модификация конфликтует с уже установленными:");

        foreach (var conflict in mod.ConflictsWith)
        {
            var existingMod = conflicts.FirstOrDefault(m => m.Manifest.Id == conflict);

            if (existingMod is not null)
            {
                sb.AppendLine($"- {existingMod.Manifest.Title}");
            }
        }

        await MessageDialogViewModel.Show(sb.ToString(), modification.Title ?? "", MessageDialogIcon.Warning, MessageDialogButtons.Ok, MessageDialogButton.None);
        return true;
    }

    [RelayCommand]
    private async Task OnUpdateModification(ModificationViewModel modification)
    {
        if (await IsGameRunningFor("обновить"))
        {
            return;
        }

        using var _ = _operationTracker.Begin();

        // The item on screen holds the installed model; the server item with the same Id carries
        // the newer manifest that ReinstallAsync receives. It is null when the server list did not
        // load or no longer has this mod.
        var newModification = ServerMods?.FirstOrDefault(m => m.Id == modification.Id);

        if (newModification is null)
        {
            await MessageDialogViewModel.ShowError("Произошла ошибка при попытке обновить модификацию.");

            _logger.LogError("Произошла ошибка при попытке обновить модификацию {Mod}. Не удалось обнаружить целевую модификацию.", modification.Id);
            return;
        }

        var cancellationToken = StartDownloadOperation(modification);
        // Cleared after StartDownloadOperation has begun the cancelable download, so an update
        // item reports that it cannot be cancelled.
        modification.CanCancelDownload = false;
        try
        {
            await _modificationService.ReinstallAsync(newModification.Model, CreateProgressCallback(modification), cancellationToken);

            modification.HasUpdate = false;
            // Uses the server item's manifest, so dependencies listed by the new version are
            // marked if the store now has them.
            await RefreshDependencies(newModification);

            await MessageDialogViewModel.ShowSuccess("Модификация " + modification.Title + " успешно обновлена.");
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Only an OperationCanceledException raised after this item's token was cancelled
            // counts as a user cancel; any other one falls through to the error handler.
            _logger.LogInformation("Пользователь отменил обновление модификации {ModName}", modification.Title);
        }
        catch (Exception e)
        {
            _logger.LogError("Произошла ошибка при попытке обновить мод {ModName}: {Exception} | {StackTrace}", modification.Title, e.Message, e.StackTrace);
            await MessageDialogViewModel.ShowError("Произошла ошибка при попытке обновить модификацию.\nПожалуйста, сообщите об этом в технический раздел.");
        }
        finally
        {
            // Runs after success, cancel or error, so the item never stays busy or shows stale
            // progress.
            FinishDownloadOperation(modification);
        }
    }

    /// <summary>
    /// For each DependsOn Id, marks the matching list item installed and enabled once the store has
    /// it; Ids missing from the list or from the store leave nothing changed.
    /// </summary>
    private async Task RefreshDependencies(ModificationViewModel modification)
    {
        foreach (var dependencyId in modification.Model.Manifest.DependsOn)
        {
            var dependencyVm = Modifications?.FirstOrDefault(m => m.Id == dependencyId);

            if (dependencyVm is null)
            {
                continue;
            }

            var installed = await _installedModsStore.GetAsync(dependencyId);

            if (installed is not null)
            {
                dependencyVm.IsInstalled = true;
                dependencyVm.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Returns true only when InstallAsync completes; the item's flags are set before dependencies
    /// are refreshed.
    /// </summary>
    private async Task<bool> InstallModification(ModificationViewModel modification)
    {
        var cancellationToken = StartDownloadOperation(modification);

        try
        {
            await _modificationService.InstallAsync(modification.Model, CreateProgressCallback(modification), cancellationToken);

            modification.IsInstalled = true;
            modification.IsEnabled = true;

            await RefreshDependencies(modification);
            return true;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogInformation("Пользователь отменил установку модификации {ModName}", modification.Title);
            return false;
        }
        catch (Exception e)
        {
            _logger.LogError("Произошла ошибка при попытке установить мод {ModName}: {Exception} | {StackTrace}", modification.Title, e.Message, e.StackTrace);
            await MessageDialogViewModel.ShowError("Произошла ошибка при попытке установить модификацию.\nПожалуйста, сообщите об этом в технический раздел.");
            return false;
        }
        finally
        {
            FinishDownloadOperation(modification);
        }
    }

    [RelayCommand]
    private async Task<bool> OnInstallModification(ModificationViewModel modification)
    {
        if (await IsGameRunningFor("установить"))
        {
            return false;
        }

        using var _ = _operationTracker.Begin();

        // Checked inside the tracker scope, so the conflict dialog is part of the tracked
        // operation.
        if (await HasInstalledConflicts(modification))
        {
            return false;
        }

        var mod = modification.Model.Manifest;

        // Only dependencies that are in the list and not installed are offered: with DependsOn [A,
        // B, C], A installed, B not, and C absent from the list, the dialog names only B.
        if (mod.DependsOn.Count > 0)
        {
            var missing = new List<ModificationViewModel>();

            foreach (var dependency in mod.DependsOn)
            {
                var dependencyVm = Modifications?.FirstOrDefault(m => m.Id == dependency);

                if (dependencyVm is null)
                {
                    continue;
                }

                if (dependencyVm.IsInstalled)
                {
                    continue;
                }

                missing.Add(dependencyVm);
            }

            if (missing.Count > 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine("Данная модификация зависит от:");

                foreach (var dep in missing)
                {
                    sb.AppendLine($"- {dep.Title}");
                }

                sb.AppendLine();
                sb.AppendLine("Желаете произвести установку зависимостей?");

                var dialogButton =
                    await MessageDialogViewModel.Show(sb.ToString(), modification.Title ?? "",
                    MessageDialogIcon.Info,
                    MessageDialogButtons.YesCancel,
                    MessageDialogButton.None);

                // Any answer but Yes, including closing the dialog, aborts without installing.
                if (dialogButton != MessageDialogButton.Yes)
                {
                    return false;
                }
            }
        }

        // InstallAsync receives only this mod's model; RefreshDependencies afterwards marks
        // whichever dependencies the store then holds.
        return await InstallModification(modification);
    }

    /// <summary>
    /// Uninstall cannot be cancelled, so it sets IsProcessing itself and hides the progress bar
    /// before and after instead of starting a cancelable download.
    /// </summary>
    private async Task<bool> UninstallModification(ModificationViewModel modification)
    {
        modification.IsProcessing = true;
        ResetDownloadProgress(modification);

        try
        {
            await _modificationService.UninstallAsync(modification.Id);

            modification.IsInstalled = false;
            modification.IsEnabled = false;
            modification.HasUpdate = false;
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError("Произошла ошибка при попытке удалить мод {ModName}: {Exception} | {StackTrace}", modification.Title, e.Message, e.StackTrace);
            await MessageDialogViewModel.ShowError("Произошла ошибка при попытке удалить модификацию.\nПожалуйста, сообщите об этом в технический раздел.");
            return false;
        }
        finally
        {
            modification.IsProcessing = false;
            ResetDownloadProgress(modification);
        }
    }

    [RelayCommand]
    private async Task OnUninstallModification(ModificationViewModel modification)
    {
        if (await IsGameRunningFor("удалить"))
        {
            return;
        }

        // Asked before the tracker scope opens, so the scope covers only the removal and its
        // result dialog.
        if (!await MessageDialogViewModel.ShowConfirmDelete("Вы уверены, что хотите удалить данную модификацию?"))
        {
            return;
        }

        using var _ = _operationTracker.Begin();

        if (await UninstallModification(modification))
        {
            await MessageDialogViewModel.ShowSuccess("Модификация " + modification.Title + " успешно удалена.");
        }
    }

    /// <summary>
    /// Static and based on the tracker's own IsGameRunning check, not on this class's IsGameRunning
    /// property; the verb passed in is put into the error text.
    /// </summary>
    private static async Task<bool> IsGameRunningFor(string action)
    {
        if (!EVLAREL.ZenneVel.Tools.Managers.ModOperationTracker.IsGameRunning())
        {
            return false;
        }

        await MessageDialogViewModel.ShowError("Закройте игру, чтобы " + action + " модификацию.");
        return true;
    }

    [RelayCommand]
    private void OnCancelModificationDownload(ModificationViewModel modification)
    {
        // Cancels the token that BeginCancelableDownload returned, which the catch filters of the
        // running command test.
        modification.CancelDownload();
    }

    [RelayCommand]
    private async Task OnReinstallModification(ModificationViewModel modification)
    {
        if (await IsGameRunningFor("переустановить"))
        {
            return;
        }

        // Anything but Yes leaves the mod as it is.
        if (await MessageDialogViewModel.Show("Эта модификация уже установлена. Вы уверены, что хотите переустановить данную модификацию?", "Переустановка",
            MessageDialogIcon.Question,
            MessageDialogButtons.YesNo,
            MessageDialogButton.None) != MessageDialogButton.Yes)
        {
            return;
        }

        using var _ = _operationTracker.Begin();
        var cancellationToken = StartDownloadOperation(modification);

        try
        {
            // Reinstalls from the item's own model, unlike an update, which takes the server copy;
            // HasUpdate is left unchanged.
            await _modificationService.ReinstallAsync(modification.Model, CreateProgressCallback(modification), cancellationToken);
            await RefreshDependencies(modification);

            await MessageDialogViewModel.ShowSuccess("Модификация " + modification.Title + " успешно переустановлена.");
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogInformation("Пользователь отменил переустановку модификации {ModName}", modification.Title);
        }
        catch (Exception e)
        {
            _logger.LogError("Произошла ошибка при попытке переустановить мод {ModName}: {Exception} | {StackTrace}", modification.Title, e.Message, e.StackTrace);
            await MessageDialogViewModel.ShowError("Произошла ошибка при попытке переустановить модификацию.\nПожалуйста, сообщите об этом в технический раздел.");
        }
        finally
        {
            FinishDownloadOperation(modification);
        }
    }

    /// <summary>
    /// Builds one item per installed mod, flags HasUpdate on those CompareModsForUpdates returns,
    /// then adds server mods not yet present. Example: installed [A v1], server [A v2, B] gives [A
    /// with HasUpdate if A is returned, B from the server].
    /// </summary>
    private async Task BuildModificationWithStorageMods(List<ModificationViewModel>? serverMods)
    {
        var installedMods = await _installedModsStore.GetAllAsync();
        var result = new List<ModificationViewModel>();

        foreach (var mod in installedMods)
        {
            result.Add(new ModificationViewModel(this, mod));
        }

        if (serverMods != null)
        {
            var updates = _modificationService.CompareModsForUpdates(serverMods.Select(s => s.Model.Manifest).ToList(), installedMods.ToList());
            if (updates != null)
            {
                foreach (var mod in updates)
                {
                    // Updates whose Id matches no installed item are skipped.
                    var localMod = result.FirstOrDefault(m => m.Id == mod.Id);

                    if (localMod == null)
                    {
                        continue;
                    }

                    localMod.HasUpdate = true;
                }
            }

            foreach (var serverMod in serverMods)
            {
                var localMod = result.FirstOrDefault(m => m.Id == serverMod.Id);

                if (localMod == null)
                {
                    result.Add(serverMod);
                    continue;
                }

                // A local item keeps its own data and only borrows the server image when it has
                // none; ImageBytes is copied only if still null.
                if (localMod.Image == null && serverMod.Image != null)
                {
                    localMod.Image = serverMod.Image;
                    localMod.Model.ImageBytes ??= serverMod.Model.ImageBytes;
                }
            }
        }

        // A new collection replaces the old one, so the view rebinds through the property change
        // instead of per-item events.
        Modifications = new ObservableCollection<ModificationViewModel>(result);
    }

    private async Task<List<ModificationViewModel>?> OnLoadModificationFromServer()
    {
        try
        {
            // Twenty-second limit; a timeout throws into the catch below like any other failure.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));

            var mods = await _modificationService.GetAvailableModsAsync(cts.Token);

            if (mods == null)
            {
                // A null result yields null without marking the connection as lost.
                return null;
            }

            var modifications = new List<ModificationViewModel>();

            foreach (var mod in mods)
            {
                var modification = new ModificationViewModel(this, mod);
                modifications.Add(modification);
            }

            return modifications;
        }
        catch (Exception e)
        {
            _logger.LogError("Произошла ошибка при попытке получить список модификаций. | {Error}", e.Message);

            // Any failure leaves ServerMods null, so the page lists only installed mods and
            // updates cannot find a target.
            HasLostConnection = true;
            return null;
        }
    }

    private void ResetDownloadProgress(ModificationViewModel modification)
    {
        modification.IsDownloadProgressVisible = false;
        modification.DownloadProgress = 0;
    }

    /// <summary>
    /// Resets progress to 0 before returning the token the service call uses, so a new operation
    /// never shows the previous percentage.
    /// </summary>
    private CancellationToken StartDownloadOperation(ModificationViewModel modification)
    {
        modification.IsProcessing = true;
        modification.IsDownloadProgressVisible = true;
        modification.DownloadProgress = 0;
        return modification.BeginCancelableDownload();
    }

    /// <summary>
    /// CompleteCancelableDownload runs before progress is hidden, ending the cancel window that
    /// StartDownloadOperation opened.
    /// </summary>
    private void FinishDownloadOperation(ModificationViewModel modification)
    {
        modification.IsProcessing = false;
        modification.CompleteCancelableDownload();
        ResetDownloadProgress(modification);
    }

    /// <summary>
    /// The string argument is ignored; the percentage is clamped before posting, so 120 shows as
    /// 100 and -5 as 0.
    /// </summary>
    private Action<string, double> CreateProgressCallback(ModificationViewModel modification)
    {
        return (_, percent) =>
        {
            var safePercent = Math.Clamp(percent, 0, 100);
            // Posted to the UI dispatcher so the item properties change on the UI thread whichever
            // thread reports progress.
            Dispatcher.UIThread.Post(() =>
            {
                modification.IsDownloadProgressVisible = true;
                modification.DownloadProgress = safePercent;
            });
        };
    }

    partial void OnIsGameRunningChanged(bool value)
    {
        // Falls back to an empty collection when Modifications is still null, so a state change
        // before loading finishes does nothing.
        foreach (var modification in Modifications ?? new ObservableCollection<ModificationViewModel>())
        {
            modification.NotifyCanModifyChanged();
        }
    }

    #endregion

}
