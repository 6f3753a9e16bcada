using EVLAREL.ZenneVel.Tools.Managers;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>A game left running (e.g. from before a launcher restart) is watched instead of checked.</summary>
public class CheckingGameRunningState : LauncherStateBase
{
    public override string StateMessage => "Проверяем, не запущена ли игра";

    public override Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken) =>
        Task.FromResult<Type?>(ModOperationTracker.IsGameRunning()
            ? typeof(MonitoringGameState)
            : typeof(CheckFileServerStatusState));
}
