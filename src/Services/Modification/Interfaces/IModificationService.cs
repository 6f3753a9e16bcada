using EVLAREL.ZenneVel.Services.Modification.Models;

namespace EVLAREL.ZenneVel.Services.Modification.Interfaces;

public interface IModificationService
{
    /// <summary>The mirror's mod list with each mod's image.</summary>
    Task<IEnumerable<ModificationInformation>?> GetAvailableModsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Unpacks the mod into &lt;game&gt;/modloader/&lt;id&gt;/ and records it enabled; a cancelled or
    /// failed install leaves nothing behind.
    /// </summary>
    Task InstallAsync(ModificationInformation modification, Action<string, double> progress, CancellationToken cancellationToken);

    /// <summary>Replaces the mod's files, keeping its enabled state.</summary>
    Task ReinstallAsync(ModificationInformation modification, Action<string, double> progress, CancellationToken cancellationToken);

    Task UninstallAsync(string id);

    /// <summary>The server manifests whose version is newer than the installed one.</summary>
    List<ModificationManifest> CompareModsForUpdates(List<ModificationManifest> serverManifests, List<InstalledModEntry> installed);

    /// <summary>How many installed mods have an update on the mirror; 0 when that cannot be learned.</summary>
    Task<int> GetModsForUpdatesCountAsync();
}
