using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;
using EVLAREL.ZenneVel.Services.Manifest.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// Compares the game folder with the manifest: by size, or by hash when the verify cache asks for a
/// full check (which clears that request). Files needing download go to the verify cache's Files;
/// a folder holding none of the files counts as not installed and gets the whole archive.
/// </summary>
public class CheckingFilesState(
    IManifestService manifestService,
    IGameCheckerService gameCheckerService,
    IVerifyCacheService verifyCacheService,
    IUserSettingsService userSettingsService) : LauncherStateBase
{
    public override string StateMessage => "Проверка файлов";

    protected virtual bool IsFullCheck(bool isRequested) => isRequested;

    public override async Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken)
    {
        var cache = await verifyCacheService.GetAsync();
        var isFull = IsFullCheck(cache is { IsIntegrityCheckRequested: true } or { IsUpdateAccepted: true });
        if (cache is not { FileCount: > 0 } && !isFull)
            return typeof(DownloadingState);

        var manifest = await manifestService.GetManifestAsync(cancellationToken);
        var files = await gameCheckerService.GetFilesToDownloadAsync(
            manifest, userSettingsService.UserSettings.GamePath!, isFull, progress, cancellationToken);
        var isInstalled = files.Count < manifest.Files.Count;

        await verifyCacheService.UpdateAsync(c =>
        {
            c.Files = files;
            c.FileCount = isInstalled ? manifest.Files.Count : 0;
            if (isFull)
                c.IsIntegrityCheckRequested = c.IsUpdateAccepted = false;
        });

        if (!isInstalled)
            return typeof(DownloadingState);

        return files.Count > 0 ? typeof(NeedUpdateState) : typeof(CheckingDriverState);
    }
}
