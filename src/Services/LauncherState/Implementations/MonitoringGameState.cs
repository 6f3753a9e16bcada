using EVLAREL.ZenneVel.Tools.Managers;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>The game is running: waits until it exits, then checks the files again.</summary>
public class MonitoringGameState : LauncherStateBase
{
    public override string StateMessage => "Игра запущена";

    public override async Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken)
    {
        while (ModOperationTracker.IsGameRunning())
            await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);

        return typeof(CheckFileServerStatusState);
    }
}
