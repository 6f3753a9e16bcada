namespace EVLAREL.ZenneVel.Services.Downloader.Interfaces;

public interface IDownloaderService
{
    /// <summary>
    /// Downloads url into destinationPath (folders created), reporting (message, percent 0..100).
    /// A cancelled or failed download leaves no partial file behind.
    /// </summary>
    Task DownloadFileAsync(string url, string destinationPath, Action<string, double>? progress, CancellationToken cancellationToken);

    Task<byte[]> DownloadBytesAsync(string url, CancellationToken cancellationToken);
}
