using System.Net.Http.Json;
using System.Text.Json;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.Manifest.Interfaces;
using EVLAREL.ZenneVel.Services.Manifest.Models;

namespace EVLAREL.ZenneVel.Services.Manifest.Implementations;

public class ManifestService(HttpClient httpClient) : IManifestService
{
    /// <summary>
    /// The Web options read camelCase JSON case-insensitively. A body that is the JSON literal null
    /// raises InvalidDataException instead of returning null.
    /// </summary>
    public async Task<GameManifest> GetManifestAsync(CancellationToken cancellationToken) =>
        await httpClient.GetFromJsonAsync<GameManifest>(
            ResourceMirrorUrls.Combine("game/manifest.json"), JsonSerializerOptions.Web, cancellationToken)
        ?? throw new InvalidDataException("Пустой манифест игры");
}
