using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using EVLAREL.Updater.Core.Interfaces;
using EVLAREL.Updater.Core.Models;
using EVLAREL.Updater.Core.Types;
using EVLAREL.ZenneVel.Common;
using Microsoft.Extensions.Logging;

namespace EVLAREL.Updater.Core.Implementations;

/// <summary>Reads launcher/version.json and runs the updater kept as app/updater/updater.</summary>
public class UpdateHandler(HttpClient httpClient, ILogger<UpdateHandler> logger) : IUpdateHandler
{
    private static readonly string UpdaterPath = Path.Combine(new ApplicationPaths().GetAppFolderPath(), "updater",
        OperatingSystem.IsWindows() ? "updater.exe" : "updater");

    public void EnsureUpdaterPath()
    {
        if (File.Exists(UpdaterPath))
            return;

        Directory.CreateDirectory(Path.GetDirectoryName(UpdaterPath)!);
        using var response = httpClient.Send(new HttpRequestMessage(HttpMethod.Get, ResourceMirrorUrls.Combine("launcher/updater")));
        response.EnsureSuccessStatusCode();
        // Written aside first, so a broken download never passes for the updater.
        var partPath = UpdaterPath + ".part";
        using (var file = File.Create(partPath))
            response.Content.ReadAsStream().CopyTo(file);
        File.Move(partPath, UpdaterPath, true);

        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(UpdaterPath, File.GetUnixFileMode(UpdaterPath) | UnixFileMode.UserExecute);
    }

    public async Task<(string newVersion, UpdateKind kind)> IsNeedUpdate(string? currentVersion)
    {
        var info = await GetUpdateInfoAsync(CancellationToken.None)
                   ?? throw new InvalidDataException("Пустой ответ о версии лаунчера");
        var isNewer = Version.TryParse(currentVersion, out var current) && Version.Parse(info.Version) > current;
        return (info.Version, isNewer ? info.Kind : UpdateKind.None);
    }

    public Task<UpdateInfo?> GetUpdateInfoAsync(CancellationToken cancellationToken) =>
        httpClient.GetFromJsonAsync<UpdateInfo>(ResourceMirrorUrls.Combine("launcher/version.json"),
            JsonSerializerOptions.Web, cancellationToken);

    public bool RunUpdater(string launcherPath, int kind)
    {
        try
        {
            using var process = Process.Start(UpdaterPath, [launcherPath, kind.ToString()]);
            logger.LogInformation("Запущен апдейтер, тип обновления {Kind}", (UpdateKind)kind);
            return true;
        }
        catch (Exception e)
        {
            logger.LogError("Не удалось запустить апдейтер | {Message}", e.Message);
            return false;
        }
    }
}
