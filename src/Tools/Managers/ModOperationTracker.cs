/*
 * Counts overlapping mod operations through disposable handles, and IsBusy stays true while the
 * count is above zero; GameStartManager reads IsBusy to block launches. A static check also
 * reports whether a gta_sa process is running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics;

namespace EVLAREL.ZenneVel.Tools.Managers;

/// <summary>
/// Process-wide counter of in-flight modification operations:
/// while any of them is running, the game cannot be launched.
/// </summary>
public partial class ModOperationTracker : ObservableObject
{
    private const string GameProcessName = "gta_sa";

    private int _count;

    [ObservableProperty]
    public partial bool IsBusy { get; private set; }

    public IDisposable Begin()
    {
        _count++;
        IsBusy = true;

        // Each handle ends its operation once: after two Begin calls the count is 2, disposing one
        // leaves IsBusy true, and disposing the other drops it to false; a repeated Dispose is
        // ignored.
        return new Operation(this);
    }

    public static bool IsGameRunning()
    {
        var processes = Process.GetProcessesByName(GameProcessName);
        foreach (var process in processes)
        {
            process.Dispose();
        }

        return processes.Length > 0;
    }

    private void End()
    {
        _count--;
        IsBusy = _count > 0;
    }

    private sealed class Operation(ModOperationTracker tracker) : IDisposable
    {
        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            tracker.End();
        }
    }
}
