using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// The flow's decisions that are no single state's own: where the file-server check leads, which
/// step a retry runs, and whether the last check found the server down.
/// </summary>
public class LauncherTransitions(IVerifyCacheService verifyCacheService)
{
    /// <summary>The last file-server check failed; ReadyToPlayState then runs in offline mode.</summary>
    public bool IsOffline { get; private set; }

    /// <summary>
    /// Reachable: the files are checked. Down: an installed game can still be played offline,
    /// otherwise the player can only retry the connection.
    /// </summary>
    public async Task<Type> AfterServerCheckAsync(bool isReachable)
    {
        IsOffline = !isReachable;
        if (isReachable)
            return typeof(CheckingFilesState);

        var cache = await verifyCacheService.GetAsync();
        return cache is { FileCount: > 0 } ? typeof(ReadyToPlayState) : typeof(NoConnectionState);
    }

    /// <summary>The step that RetryState runs again; an interrupted extraction downloads the archive anew.</summary>
    public Type RetryStepFor(Type failedStep) =>
        failedStep == typeof(ExtractingState) ? typeof(DownloadingState) : failedStep;
}
