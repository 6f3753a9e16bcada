namespace EVLAREL.ZenneVel.Services.LauncherState.Interfaces;

/// <summary>
/// One step of the launcher flow: what the launch bar shows while it is current, the work it does
/// and, when it waits for the player, the button's action.
/// </summary>
public interface ILauncherState
{
    string StateMessage { get; }

    string? AdditionalMessage { get; }

    double Progress { get; }

    bool IsAwaitingUserAction { get; }

    /// <summary>The button's text while the state waits for the player.</summary>
    string ActionText { get; }

    /// <summary>
    /// Does the step's work, reporting (message, percent 0..100); returns the next state, or null
    /// when the flow stops here.
    /// </summary>
    Task<Type?> RunAsync(Action<string, double> progress, CancellationToken cancellationToken);

    /// <summary>The player's action; returns the state to continue with, or null to stay.</summary>
    Task<Type?> ActAsync();
}
