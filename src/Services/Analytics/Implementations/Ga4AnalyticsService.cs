/*
 * Reports a session to GA4 as two events: session_start from InitializeAsync and session_end from
 * EndSession. Both events are posted by SendAsync, which carries the per-run client id, the
 * session id, the time since the session began and the optional user id. InitializeAsync must run
 * first, because it sets the session id and starts the stopwatch. A send never throws to its
 * caller: it gives up after five seconds and logs why it failed.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.Analytics.Interfaces;
using EVLAREL.ZenneVel.Services.Analytics.Models;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Services.Analytics.Implementations;

/// <summary>
/// Sends session events through the GA4 Measurement Protocol. Failures are only logged.
/// </summary>
public class Ga4AnalyticsService(
    Ga4Options options,
    IHttpClientFactory httpClientFactory,
    ILogger<Ga4AnalyticsService> logger) : IAnalyticsService
{
    /// <summary>
    /// This one limit bounds both each HTTP request and how long EndSession blocks.
    /// </summary>
    private static readonly TimeSpan SendTimeout = TimeSpan.FromSeconds(5);

    // A new client id every run: the launcher keeps no analytics state on disk.
    private readonly string _clientId = Guid.NewGuid().ToString();
    /// <summary>
    /// Measures time since InitializeAsync, for engagement_time_msec.
    /// </summary>
    private readonly Stopwatch _session = new();
    /// <summary>
    /// Unix seconds at InitializeAsync; it stays 0 if that method was never called.
    /// </summary>
    private long _sessionId;
    private string? _userId;

    /// <summary>
    /// A null, empty or blank id is stored as null, so no user_id is sent.
    /// </summary>
    public void SetUserId(string? userId) => _userId = string.IsNullOrWhiteSpace(userId) ? null : userId;

    public Task InitializeAsync()
    {
        _sessionId = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        _session.Restart();
        return SendAsync("session_start");
    }

    public void EndSession()
    {
        // Run off the UI thread's context, so waiting here cannot deadlock it.
        Task.Run(() => SendAsync("session_end")).Wait(SendTimeout);
    }

    private async Task SendAsync(string eventName)
    {
        try
        {
            using var cts = new CancellationTokenSource(SendTimeout);
            using var client = httpClientFactory.CreateClient();
            // Both query values are escaped, so any characters in the options stay intact in the
            // URL.
            var url = $"{ResourceMirrorUrls.AnalyticsUrl}?measurement_id={Uri.EscapeDataString(options.MeasurementId)}" +
                      $"&api_secret={Uri.EscapeDataString(options.ApiSecret)}";
            var body = new Dictionary<string, object>
            {
                ["client_id"] = _clientId,
                ["events"] = new[]
                {
                    new
                    {
                        name = eventName,
                        @params = new
                        {
                            session_id = _sessionId,
                            engagement_time_msec = Math.Max(1, _session.ElapsedMilliseconds),
                            app_id = options.AppId,
                            app_name = options.AppName,
                            app_version = options.AppVersion
                        }
                    }
                }
            };
            // user_id is added to the body only when SetUserId received a non-blank id.
            if (_userId != null)
                body["user_id"] = _userId;

            // A buffered body, so the request carries a Content-Length.
            using var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            using var response = await client.PostAsync(url, content, cts.Token);
            // A non-success status becomes an exception and ends up logged like a network error or
            // a timeout.
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            logger.LogWarning("Не удалось отправить событие аналитики {Event}: {Message}", eventName, ex.Message);
        }
    }
}
