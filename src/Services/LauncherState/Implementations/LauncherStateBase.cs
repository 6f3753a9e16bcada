using EVLAREL.ZenneVel.Services.LauncherState.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// Defaults for the states: no extra text or progress; a state waits for the player when it has an
/// action text, and by default its RunAsync stops the flow on it.
/// </summary>
public abstract class LauncherStateBase : ILauncherState
{
    public abstract string StateMessage { get; }

    public virtual string? AdditionalMessage => null;

    public virtual double Progress => 0;

    public bool IsAwaitingUserAction => ActionText.Length > 0;

    public virtual string ActionText => string.Empty;

    public virtual Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken) =>
        Task.FromResult<Type?>(null);

    public virtual Task<Type?> ActAsync() => Task.FromResult<Type?>(null);
}
