using EVLAREL.ZenneVel.Services.Manifest.Interfaces;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// Returns the folder to a fresh install: uninstalls the mods, deletes everything inside the game
/// folder (third-party files included; the folder itself stays), marks the game as not installed
/// and downloads the whole archive again. The manifest is fetched first, so an unreachable mirror
/// leaves the folder untouched.
/// </summary>
public class RestoreGameState(
    IManifestService manifestService,
    IModificationService modificationService,
    IInstalledModsStore installedModsStore,
    IVerifyCacheService verifyCacheService,
    IUserSettingsService userSettingsService) : LauncherStateBase
{
    public override string StateMessage => "Восстановление игры";

    public override async Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken)
    {
        await manifestService.GetManifestAsync(cancellationToken);
        var gamePath = userSettingsService.UserSettings.GamePath!;
        foreach (var mod in await installedModsStore.GetAllAsync(cancellationToken))
            await modificationService.UninstallAsync(mod.Manifest.Id);

        await Task.Run(() =>
        {
            var folder = new DirectoryInfo(gamePath);
            foreach (var file in folder.EnumerateFiles())
                file.Delete();
            foreach (var directory in folder.EnumerateDirectories())
                directory.Delete(true);
        }, cancellationToken);

        await verifyCacheService.UpdateAsync(c =>
        {
            c.Files.Clear();
            c.FileCount = 0;
        });
        return typeof(DownloadingState);
    }
}
