/*
 * Downloads a URL to disk by streaming the response body into a temporary ".part" file and
 * reporting progress along the way. Only a complete download replaces the destination. Any failure
 * or cancellation deletes the partial file and rethrows. DownloadBytesAsync is the in-memory
 * variant for small resources.
 */
using EVLAREL.ZenneVel.Services.Downloader.Interfaces;

namespace EVLAREL.ZenneVel.Services.Downloader.Implementations;

/// <summary>Streams downloads into "&lt;destination&gt;.part" and moves the file into place when complete.</summary>
public class DownloaderService(HttpClient httpClient) : IDownloaderService
{
    /// <summary>
    /// A double, so that divisions give fractional megabytes such as 2.5.
    /// </summary>
    private const double Megabyte = 1024 * 1024;

    public async Task DownloadFileAsync(string url, string destinationPath, Action<string, double>? progress, CancellationToken cancellationToken)
    {
        // GetFullPath makes a bare file name still resolve to a directory that can be created.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath))!);
        var partPath = destinationPath + ".part";
        try
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed rather
            // than buffered in memory.
            using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            // This is 0 when the server sends no length; the percentage is then reported as 0.
            var total = response.Content.Headers.ContentLength ?? 0;

            await using (var source = await response.Content.ReadAsStreamAsync(cancellationToken))
            await using (var target = File.Create(partPath))
            {
                var buffer = new byte[81920];
                long done = 0, reported = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                    done += read;
                    // Every megabyte and at the end, so the UI is not flooded.
                    if (progress == null || (done - reported < Megabyte && done != total))
                        continue;

                    reported = done;
                    progress(total > 0 ? $"{done / Megabyte:0.0} / {total / Megabyte:0.0} МБ" : $"{done / Megabyte:0.0} МБ",
                        total > 0 ? done * 100.0 / total : 0);
                }
            }

            // The move overwrites any existing file at the destination.
            File.Move(partPath, destinationPath, true);
        }
        catch
        {
            // File.Delete does not throw for a missing file, so this also covers failures that
            // happen before the part file exists.
            File.Delete(partPath);
            throw;
        }
    }

    public Task<byte[]> DownloadBytesAsync(string url, CancellationToken cancellationToken) =>
        httpClient.GetByteArrayAsync(url, cancellationToken);
}
