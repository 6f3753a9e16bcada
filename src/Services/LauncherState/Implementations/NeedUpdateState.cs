namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>Some game files are missing or changed; the action downloads them.</summary>
public class NeedUpdateState : LauncherStateBase
{
    public override string StateMessage => "Доступно обновление игры";

    public override string ActionText => "Обновить";

    public override Task<Type?> ActAsync() => Task.FromResult<Type?>(typeof(DownloadingState));
}
