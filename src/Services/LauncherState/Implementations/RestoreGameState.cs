using EVLAREL.ZenneVel.Services.Manifest.Interfaces;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// Returns the folder to a fresh install: uninstalls the mods, deletes the manifest's files and the
/// modloader folder, marks the game as not installed and downloads the whole archive again.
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
        var manifest = await manifestService.GetManifestAsync(cancellationToken);
        var gamePath = userSettingsService.UserSettings.GamePath!;
        foreach (var mod in await installedModsStore.GetAllAsync(cancellationToken))
            await modificationService.UninstallAsync(mod.Manifest.Id);

        await Task.Run(() =>
        {
            foreach (var path in manifest.Files.Select(f => Path.Combine(gamePath, f.Path)).Where(File.Exists))
                File.Delete(path);

            var modloader = Path.Combine(gamePath, "modloader");
            if (Directory.Exists(modloader))
                Directory.Delete(modloader, true);
        }, cancellationToken);

        await verifyCacheService.UpdateAsync(c =>
        {
            c.Files.Clear();
            c.FileCount = 0;
        });
        return typeof(DownloadingState);
    }
}
