/*
 * Backs the general settings page, which shows the current user settings and developer mode and
 * offers commands to install game drivers and export logs. ShareLog needs a game path from the
 * settings. It then builds two log paths under the game folder plus the launcher log path, asks
 * for a destination folder, and passes the three paths to PackToZip, which writes them into one
 * archive. Any exception along that path is logged and reported in an error dialog.
 */
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.IO.Compression;

namespace EVLAREL.ZenneVel.UI.Views.Settings.Partials.General;

public partial class GeneralPageViewModel(
    IUserSettingsService userSettingsService,
    IGameDriverService gameDriverService,
    DeveloperModeManager developerMode,
    ILogger<GeneralPageViewModel> logger) : ViewModelBase, ISettingsPage
{
    private readonly IUserSettingsService _userSettingsService = userSettingsService;
    private readonly IGameDriverService _gameDriverService = gameDriverService;
    private readonly ILogger<GeneralPageViewModel> _logger = logger;

    public string Title { get; } = "Основные";

    public Task OnAttached()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Read once from the settings service at construction; the setter is private and nothing here
    /// reassigns it.
    /// </summary>
    [ObservableProperty] public partial UserSettings UserSettings { get; private set; } = userSettingsService.UserSettings;

    public DeveloperModeManager DeveloperMode { get; } = developerMode;

    [RelayCommand]
    private async Task InstallDrivers()
    {
        await _gameDriverService.CheckAndInstallDriversAsync(true);
    }

    private async Task PackToZip(string outputPath, string[] files)
    {
        // FileMode.Create replaces any existing archive with the same name in the chosen folder.
        await using var zipStream = new FileStream(Path.Combine(outputPath, "arplogs.zip"), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        await using var archive = new ZipArchive(zipStream, ZipArchiveMode.Create);

        foreach (var file in files)
        {
            // A missing log is skipped rather than treated as an error, so the archive can hold
            // fewer than three entries, or none.
            if (!File.Exists(file)) continue;

            // Each entry is named by the file name alone, with no folder part.
            var entry = archive.CreateEntry(Path.GetFileName(file), CompressionLevel.SmallestSize);
            await using var fs = new FileStream(file, FileMode.Open, FileAccess.Read);
            await using var entryStream = await entry.OpenAsync();
            await fs.CopyToAsync(entryStream);
        }
    }

    [RelayCommand]
    private async Task ShareLog()
    {
        try
        {
            var gamePath = _userSettingsService.UserSettings.GamePath;

            // Both log paths under the game folder are built from this value, so the export stops
            // here when it is absent.
            if (string.IsNullOrEmpty(gamePath))
            {
                await MessageDialogViewModel.ShowError("Чтобы поделиться логами, сперва нужно установить игру.");
                return;
            }

            var appPaths = new Common.ApplicationPaths();
            var modloaderLog = Path.Combine(gamePath, "modloader", "modloader.log");
            var coreLog = Path.Combine(gamePath, "evlarel_core.log");
            var launcherLog = appPaths.GetLogsFilePath();
            var outputPath = await Common.Helpers.OpenFolderDialogHelper.OpenFolderDialog("Выберите папку для размещения архива.");

            // Handles a null result from the folder dialog as well as a blank path.
            if (outputPath == null || string.IsNullOrWhiteSpace(outputPath))
            {
                await MessageDialogViewModel.ShowError("Не удалось получить заданный путь.");
                return;
            }

            var outputFiles = new string[] { modloaderLog, coreLog, launcherLog };
            await PackToZip(outputPath, outputFiles);
            await MessageDialogViewModel.ShowSuccess("Архив с логами успешно сформирован!");
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, without the stack trace.
            _logger?.LogError("При экспорте логов что-то пошло не так: {Exception}", ex.Message);
            await MessageDialogViewModel.ShowError("Произошла ошибка при попытке экспортировать логи.");
        }
    }
}
