namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>A step failed or was cancelled; the action runs it again.</summary>
public class RetryState : LauncherStateBase
{
    /// <summary>The step the action runs again.</summary>
    public Type Step { get; set; } = typeof(CheckFileServerStatusState);

    public bool IsCancelled { get; set; }

    public override string StateMessage => IsCancelled ? "Действие отменено" : "Произошла ошибка";

    public override string ActionText => "Повторить";

    public override Task<Type?> ActAsync() => Task.FromResult<Type?>(Step);
}
