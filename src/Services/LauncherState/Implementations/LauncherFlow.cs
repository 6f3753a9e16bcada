using EVLAREL.ZenneVel.Services.LauncherState.Interfaces;
using EVLAREL.ZenneVel.Services.LauncherState.Interfaces.Factory;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>
/// Runs launcher states one after another: each state does its work and names the next one, until
/// a state waits for the player. One chain runs at a time; starting another cancels the running
/// one first. A failed step stops on RetryState, whose action runs that step again.
/// </summary>
public class LauncherFlow(IStateFactory stateFactory, LauncherTransitions transitions, ILogger<LauncherFlow> logger)
{
    private CancellationTokenSource _cts = new();
    private Task _chain = Task.CompletedTask;

    public event Action<ILauncherState>? StateChanged;

    public event Action<string, double>? ProgressChanged;

    /// <summary>Raised when the chain stops on a state that waits for the player.</summary>
    public event Action<ILauncherState>? Settled;

    public ILauncherState? Current { get; private set; }

    /// <summary>A step is doing its work; the launch bar's button then cancels it.</summary>
    public bool IsRunning => !_chain.IsCompleted;

    /// <summary>Cancels any running chain, then runs T and the states after it until one settles.</summary>
    public Task RunAsync<T>() where T : ILauncherState => RunAsync(typeof(T));

    /// <summary>Runs the current state's action when it waits for the player; it may continue the chain.</summary>
    public async Task ActAsync()
    {
        if (IsRunning || Current is not { IsAwaitingUserAction: true } state)
            return;

        Type? next;
        try
        {
            next = await state.ActAsync();
        }
        catch (Exception e)
        {
            logger.LogError("Не удалось выполнить действие {State} | {Message}", state.GetType().Name, e.Message);
            return;
        }

        if (next != null)
            await RunAsync(next);
    }

    /// <summary>Cancels the running step and waits until the flow stops on a state the player can act on.</summary>
    public Task CancelAsync()
    {
        _cts.Cancel();
        return _chain;
    }

    private Task RunAsync(Type stateType)
    {
        var previous = _chain;
        _cts.Cancel();
        _cts = new CancellationTokenSource();
        return _chain = RunChainAsync(previous, stateType, _cts);
    }

    private async Task RunChainAsync(Task previous, Type? next, CancellationTokenSource cts)
    {
        // Steps never overlap: the cancelled chain winds down first.
        await previous;
        if (cts != _cts)
            return;

        Type? failedStep = null;
        while (next != null)
        {
            var state = stateFactory.CreateState(next);
            if (state is RetryState retry && failedStep != null)
            {
                retry.Step = transitions.RetryStepFor(failedStep);
                retry.IsCancelled = cts.IsCancellationRequested;
            }

            Current = state;
            StateChanged?.Invoke(state);
            try
            {
                next = await state.RunAsync((message, progress) =>
                {
                    // A cancelled step's late reports would overwrite the next state's bar.
                    if (!cts.IsCancellationRequested)
                        ProgressChanged?.Invoke(message, progress);
                }, cts.Token);
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested)
            {
                // Superseded by another RunAsync: that chain takes over.
                if (cts != _cts)
                    return;

                logger.LogInformation("Шаг {State} отменён", state.GetType().Name);
                // Stops on RetryState, watching the game too: it is still running, so no second start.
                failedStep = state.GetType();
                next = typeof(RetryState);
            }
            catch (Exception e)
            {
                logger.LogError("Шаг {State} завершился с ошибкой | {Message}", state.GetType().Name, e.Message);
                failedStep = state.GetType();
                next = typeof(RetryState);
            }
        }

        Settled?.Invoke(Current!);
    }
}
