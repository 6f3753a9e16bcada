/*
 * Installs the mirror's drivers once per machine by running the downloaded installer with /quiet
 * and recording success in a marker file. When the marker exists, nothing happens unless a run is
 * forced. Every failure is only logged. Because the marker is written only after exit code 0, a
 * failed install is retried on the next call.
 */
using System.Diagnostics;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.Downloader.Interfaces;
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Services.GameDeployment.Implementations;

/// <summary>
/// Runs the mirror's driver installer quietly; a marker file in app/drivers records a successful
/// install so it runs once.
/// </summary>
public class GameDriverService(IDownloaderService downloaderService, ILogger<GameDriverService> logger) : IGameDriverService
{
    public async Task CheckAndInstallDriversAsync(bool force)
    {
        var folder = Path.Combine(new ApplicationPaths().GetAppFolderPath(), "drivers");
        var marker = Path.Combine(folder, "installed");
        // force ignores the marker and reinstalls.
        if (File.Exists(marker) && !force)
            return;

        try
        {
            var installer = Path.Combine(folder, OperatingSystem.IsWindows() ? "installer.exe" : "installer");
            // The download gets no progress and cannot be cancelled. The downloader creates the
            // drivers folder, which the marker written later relies on.
            await downloaderService.DownloadFileAsync(ResourceMirrorUrls.Combine("drivers/installer"), installer, null, CancellationToken.None);
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(installer, File.GetUnixFileMode(installer) | UnixFileMode.UserExecute);

            // Through the shell, so Windows can ask for the elevation the installers need.
            using var process = Process.Start(new ProcessStartInfo(installer, "/quiet") { UseShellExecute = true })!;
            await process.WaitForExitAsync();
            // A non-zero exit code goes to the catch block, which skips writing the marker.
            if (process.ExitCode != 0)
                throw new InvalidOperationException($"установщик завершился с кодом {process.ExitCode}");

            // Only the marker's existence is checked; the timestamp inside it is informational.
            await File.WriteAllTextAsync(marker, DateTime.Now.ToString("O"));
            logger.LogInformation("Драйверы установлены");
        }
        catch (Exception e)
        {
            logger.LogError("Не удалось установить драйверы | {Message}", e.Message);
        }
    }
}
