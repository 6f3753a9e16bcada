/*
 * Supplies the game manifest fetched from the file mirror.
 */
using EVLAREL.ZenneVel.Services.Manifest.Models;

namespace EVLAREL.ZenneVel.Services.Manifest.Interfaces;

public interface IManifestService
{
    Task<GameManifest> GetManifestAsync(CancellationToken cancellationToken);
}
