/*
 * Unpacks the downloaded game archive into the game folder, installs the CEF assets and records
 * the install in the verify cache. The recorded state is an extracted file count, no pending files
 * and cleared request flags.
 */
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// Unpacks the downloaded archive into the game folder, puts the CEF assets and records the game as
/// installed with fresh files.
/// </summary>
public class ExtractingState(
    IGameExtractorService gameExtractorService,
    ICefAssetsService cefAssetsService,
    IVerifyCacheService verifyCacheService,
    IUserSettingsService userSettingsService) : LauncherStateBase
{
    public override string StateMessage => "Распаковка файлов игры";

    public override async Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken)
    {
        // The number of extracted files becomes FileCount, which DownloadingState reads to tell
        // whether the game is installed.
        var count = await gameExtractorService.ExtractAsync(
            DownloadingState.ArchivePath, userSettingsService.UserSettings.GamePath!, progress, cancellationToken);
        await cefAssetsService.InstallAsync(progress, cancellationToken);
        // The archive is deleted only after both steps succeed; after a failure it stays on disk.
        File.Delete(DownloadingState.ArchivePath);

        await verifyCacheService.UpdateAsync(c =>
        {
            c.Files.Clear();
            c.FileCount = count;
            // Both flags are cleared, because the files were just written fresh.
            c.IsIntegrityCheckRequested = c.IsUpdateAccepted = false;
        });
        return typeof(CheckingDriverState);
    }
}
