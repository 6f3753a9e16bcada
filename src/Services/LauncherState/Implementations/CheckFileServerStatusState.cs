/*
 * Checks whether the file server is reachable by fetching the manifest. LauncherTransitions then
 * picks the next state from the result. Cancellation is not treated as the server being down.
 */
using EVLAREL.ZenneVel.Services.Manifest.Interfaces;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>The file server counts as reachable when it serves the game manifest.</summary>
public class CheckFileServerStatusState(
    IManifestService manifestService,
    LauncherTransitions transitions,
    ILogger<CheckFileServerStatusState> logger) : LauncherStateBase
{
    public override string StateMessage => "Подключение к серверу";

    public override async Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken)
    {
        var isReachable = true;
        try
        {
            await manifestService.GetManifestAsync(cancellationToken);
        }
        catch (Exception e) when (!cancellationToken.IsCancellationRequested)
        {
            logger.LogWarning("Файловый сервер недоступен | {Message}", e.Message);
            isReachable = false;
        }

        return await transitions.AfterServerCheckAsync(isReachable);
    }
}
