using EVLAREL.ZenneVel.Services.Manifest.Models;

namespace EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

public interface IGameCheckerService
{
    /// <summary>
    /// The manifest paths whose file in gamePath is missing or differs: by size, and with fullCheck
    /// also by SHA-256.
    /// </summary>
    Task<List<string>> GetFilesToDownloadAsync(GameManifest manifest, string gamePath, bool fullCheck,
        Action<string, double>? progress, CancellationToken cancellationToken);
}
