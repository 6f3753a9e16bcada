namespace EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

public interface IGameDriverService
{
    /// <summary>Installs the drivers unless done before (or force); failures are logged, not thrown.</summary>
    Task CheckAndInstallDriversAsync(bool force);
}
