using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Common;

/// <summary>
/// Where the launcher's files live: the mirror that serves the game manifest and archive, news,
/// mods and launcher updates, and the other web endpoints. A file "endpoints.json" in the app
/// folder replaces the built-in values: { "mirrors": [...], "dnsOverHttps": "...", "analytics": "..." }.
/// </summary>
public static class ResourceMirrorUrls
{
    public const string SettingsFileName = "endpoints.json";
    private const string ProbePath = "launcher/version.json";

    private static readonly string[] DefaultMirrors =
    [
        "https://cdn.project.example/launcher",
        "https://mirror.project.example/launcher"
    ];

    /// <summary>The chosen mirror, without a trailing slash.</summary>
    public static string BaseUrl { get; private set; } = DefaultMirrors[0];

    public static string DnsOverHttpsUrl { get; private set; } = "https://dns.google/resolve";

    public static string AnalyticsUrl { get; private set; } = "https://www.google-analytics.com/mp/collect";

    public static string Combine(string relativePath) => $"{BaseUrl}/{relativePath.TrimStart('/')}";

    /// <summary>
    /// Reads the endpoints file and picks the first mirror that answers; when none does, the first
    /// one stays, so the launcher can still start offline.
    /// </summary>
    public static async Task EnsureLocationAsync(ILogger logger, CancellationToken cancellationToken)
    {
        var mirrors = DefaultMirrors;
        var settingsPath = Path.Combine(new ApplicationPaths().GetAppFolderPath(), SettingsFileName);
        if (File.Exists(settingsPath))
        {
            try
            {
                await using var stream = File.OpenRead(settingsPath);
                var settings = await JsonSerializer.DeserializeAsync<EndpointSettings>(stream, JsonSerializerOptions.Web, cancellationToken);
                if (settings?.Mirrors is { Length: > 0 } configured)
                    mirrors = configured;
                DnsOverHttpsUrl = settings?.DnsOverHttps ?? DnsOverHttpsUrl;
                AnalyticsUrl = settings?.Analytics ?? AnalyticsUrl;
            }
            catch (Exception ex) when (ex is JsonException or IOException)
            {
                logger.LogWarning("Не удалось прочитать {Path}: {Message}", settingsPath, ex.Message);
            }
        }

        mirrors = mirrors.Select(m => m.TrimEnd('/')).ToArray();
        BaseUrl = mirrors[0];
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        foreach (var mirror in mirrors)
        {
            try
            {
                using var response = await client.GetAsync($"{mirror}/{ProbePath}", cancellationToken);
                if (!response.IsSuccessStatusCode)
                    continue;

                BaseUrl = mirror;
                logger.LogInformation("Выбрано зеркало {Mirror}", mirror);
                return;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException && !cancellationToken.IsCancellationRequested)
            {
                logger.LogWarning("Зеркало {Mirror} недоступно: {Message}", mirror, ex.Message);
            }
        }
    }

    private sealed record EndpointSettings(string[]? Mirrors, string? DnsOverHttps, string? Analytics);
}
