/*
 * Runs queued start-up tasks one at a time, in the order they were added, all sharing one
 * cancellation token. When a task fails or cancellation is requested, every remaining task is
 * dropped.
 */
using EVLAREL.ZenneVel.Services.Initializer.Interfaces;

namespace EVLAREL.ZenneVel.Services.Initializer.Implementations;

public sealed class InitializationService : IInitializationService
{
    private readonly Queue<Func<CancellationToken, Task>> _tasks = new();
    private readonly CancellationTokenSource _cts = new();

    public void AddInitTask(Func<CancellationToken, Task> task) => _tasks.Enqueue(task);

    /// <summary>Tasks added while running are run too.</summary>
    public async Task WaitForInitializationAsync()
    {
        try
        {
            while (_tasks.TryDequeue(out var task))
            {
                // Checked before each task, so a cancellation stops the queue even between tasks
                // that ignore the token.
                _cts.Token.ThrowIfCancellationRequested();
                await task(_cts.Token);
            }
        }
        catch
        {
            // Any failure, including cancellation, clears the queue and cancels the token before
            // rethrowing.
            CancelPendingTasks();
            throw;
        }
    }

    public void CancelPendingTasks()
    {
        _tasks.Clear();
        // The source cannot be reset, so tasks added after this point fail their token check.
        _cts.Cancel();
    }

    public void Dispose() => _cts.Dispose();
}
