using EVLAREL.ZenneVel.Services.Modification.Models;

namespace EVLAREL.ZenneVel.Services.Modification.Interfaces;

/// <summary>
/// The installed mods, kept in installed.json in the mods folder.
/// </summary>
public interface IInstalledModsStore
{
    Task<IReadOnlyList<InstalledModEntry>> GetAllAsync(CancellationToken cancellationToken = default);

    Task<InstalledModEntry?> GetAsync(string id);

    Task SetModState(string id, bool enabled);

    /// <summary>Adds the entry or replaces the one with the same Id.</summary>
    Task SaveAsync(InstalledModEntry entry);

    Task RemoveAsync(string id);
}
