namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>The file server is down and the game is not installed yet.</summary>
public class NoConnectionState : LauncherStateBase
{
    public override string StateMessage => "Нет подключения к серверу";

    public override string? AdditionalMessage => "Проверьте подключение к интернету";

    public override string ActionText => "Повторить";

    public override Task<Type?> ActAsync() => Task.FromResult<Type?>(typeof(CheckFileServerStatusState));
}
