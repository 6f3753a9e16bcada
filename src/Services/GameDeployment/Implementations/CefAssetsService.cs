/*
 * Downloads the CEF archive into the app folder and unpacks it into plugins/cef. Progress goes to
 * the same callback for both steps. The archive is removed whether or not extraction succeeds.
 */
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.Downloader.Interfaces;
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

namespace EVLAREL.ZenneVel.Services.GameDeployment.Implementations;

public class CefAssetsService(IDownloaderService downloaderService, IGameExtractorService gameExtractorService)
    : ICefAssetsService
{
    public async Task InstallAsync(Action<string, double>? progress, CancellationToken cancellationToken)
    {
        var paths = new ApplicationPaths();
        var archivePath = Path.Combine(paths.GetAppFolderPath(), "cef.zip");
        await downloaderService.DownloadFileAsync(ResourceMirrorUrls.Combine("cef/cef.zip"), archivePath, progress, cancellationToken);
        try
        {
            await gameExtractorService.ExtractAsync(archivePath, Path.Combine(paths.GetPluginsFolderPath(), "cef"), progress, cancellationToken);
        }
        finally
        {
            // This runs only after a successful download; a failed download leaves no archive
            // behind.
            File.Delete(archivePath);
        }
    }
}
