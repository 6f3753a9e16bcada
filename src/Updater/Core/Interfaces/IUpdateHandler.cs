using EVLAREL.Updater.Core.Models;
using EVLAREL.Updater.Core.Types;

namespace EVLAREL.Updater.Core.Interfaces;

public interface IUpdateHandler
{
    /// <summary>Makes sure the updater program is in the app folder, downloading it when missing.</summary>
    void EnsureUpdaterPath();

    /// <summary>The mirror's launcher version and the update it needs; None unless it is newer than currentVersion.</summary>
    Task<(string newVersion, UpdateKind kind)> IsNeedUpdate(string? currentVersion);

    Task<UpdateInfo?> GetUpdateInfoAsync(CancellationToken cancellationToken);

    /// <summary>Starts the updater with (launcherPath, kind); false when it cannot start.</summary>
    bool RunUpdater(string launcherPath, int kind);
}
