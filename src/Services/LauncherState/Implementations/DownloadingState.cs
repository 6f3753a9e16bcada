/*
 * Fetches the game's files. When the verify cache records no installed files, it downloads the
 * whole archive named in the manifest and hands off to ExtractingState. Otherwise it downloads
 * each path in the cache's Files into the game folder. Any path that fails is written back to
 * Files, so a later pass can retry it. Cancellation stops the loop and propagates.
 */
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.Downloader.Interfaces;
using EVLAREL.ZenneVel.Services.Manifest.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// Not installed: downloads the whole game archive for ExtractingState. Installed: downloads the
/// verify cache's Files one by one; those that fail stay in Files.
/// </summary>
public class DownloadingState(
    IDownloaderService downloaderService,
    IManifestService manifestService,
    IVerifyCacheService verifyCacheService,
    IUserSettingsService userSettingsService,
    ILogger<DownloadingState> logger) : LauncherStateBase
{
    /// <summary>Where the game archive waits for extraction.</summary>
    public static string ArchivePath => Path.Combine(new ApplicationPaths().GetAppFolderPath(), "game.zip");

    public override string StateMessage => "Загрузка файлов игры";

    public override async Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken)
    {
        var cache = await verifyCacheService.GetAsync();
        // A missing cache or a FileCount of 0 both count as not installed.
        if (cache is not { FileCount: > 0 })
        {
            var manifest = await manifestService.GetManifestAsync(cancellationToken);
            await downloaderService.DownloadFileAsync(
                ResourceMirrorUrls.Combine(manifest.Archive), ArchivePath, progress, cancellationToken);
            return typeof(ExtractingState);
        }

        var failed = new List<string>();
        for (var i = 0; i < cache.Files.Count; i++)
        {
            var file = cache.Files[i];
            // For four files, the first shows "(1 / 4)" at 0%; the percentage never reaches 100
            // inside the loop.
            progress($"{file} ({i + 1} / {cache.Files.Count})", i * 100.0 / cache.Files.Count);
            try
            {
                await downloaderService.DownloadFileAsync(ResourceMirrorUrls.Combine($"game/files/{file}"),
                    Path.Combine(userSettingsService.UserSettings.GamePath!, file), null, cancellationToken);
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                logger.LogError("Не удалось скачать {File} | {Message}", file, e.Message);
                failed.Add(file);
            }
        }

        // Files is replaced by the failures; it becomes empty when every download succeeds.
        await verifyCacheService.UpdateAsync(c => c.Files = failed);
        // The launcher continues to the driver check even when some files failed.
        return typeof(CheckingDriverState);
    }
}
