namespace EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

public interface IGameLauncherService
{
    /// <summary>Starts the game's executable in gamePath connected to the server; throws when it cannot start.</summary>
    Task StartGame(string ip, string port, string nickName, string gamePath, string[] plugins, string? password);
}
