/*
 * Runs the one-time driver install, whose failures are only logged, and always moves on to
 * ReadyToPlayState.
 */
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

public class CheckingDriverState(IGameDriverService gameDriverService) : LauncherStateBase
{
    public override string StateMessage => "Проверка драйверов";

    public override async Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken)
    {
        await gameDriverService.CheckAndInstallDriversAsync(false);
        return typeof(ReadyToPlayState);
    }
}
