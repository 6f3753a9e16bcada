namespace EVLAREL.ZenneVel.Services.Initializer.Interfaces;

public interface IInitializationService : IDisposable
{
    /// <summary>Queues a task; queued tasks run in the order added once initialization is awaited.</summary>
    void AddInitTask(Func<CancellationToken, Task> task);

    /// <summary>Runs the queued tasks one after another; a failure cancels the rest and is rethrown.</summary>
    Task WaitForInitializationAsync();

    void CancelPendingTasks();
}
