namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// The game can be started (the launch bar starts it itself). Offline when the last file-server
/// check failed: the files were not checked.
/// </summary>
public class ReadyToPlayState(LauncherTransitions transitions) : LauncherStateBase
{
    public bool IsOffline { get; } = transitions.IsOffline;

    public override string StateMessage => IsOffline ? "Автономный режим" : "Игра готова к запуску";

    public override string? AdditionalMessage => IsOffline ? "Сервер недоступен, файлы не проверены" : null;

    public override double Progress => 100;

    public override string ActionText => "Играть";
}
