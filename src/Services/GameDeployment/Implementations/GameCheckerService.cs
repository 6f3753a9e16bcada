/*
 * Compares the files on disk against a game manifest and returns the relative paths of missing or
 * changed files. The quick mode checks only existence and size. The full mode also compares
 * SHA-256 hashes. The work runs on the thread pool and reports progress before each file.
 */
using System.Security.Cryptography;
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;
using EVLAREL.ZenneVel.Services.Manifest.Models;

namespace EVLAREL.ZenneVel.Services.GameDeployment.Implementations;

public class GameCheckerService : IGameCheckerService
{
    public Task<List<string>> GetFilesToDownloadAsync(GameManifest manifest, string gamePath, bool fullCheck,
        Action<string, double>? progress, CancellationToken cancellationToken) =>
        Task.Run(async () =>
        {
            var files = new List<string>();
            for (var i = 0; i < manifest.Files.Count; i++)
            {
                // Progress is reported before each check, so the last report shows, for example,
                // "checked 9 of 10" at 90%. An empty manifest reports nothing and returns an empty
                // list.
                progress?.Invoke($"Проверено {i} из {manifest.Files.Count}", i * 100.0 / manifest.Files.Count);
                var file = manifest.Files[i];
                if (!await IsValidAsync(new FileInfo(Path.Combine(gamePath, file.Path)), file, fullCheck, cancellationToken))
                    files.Add(file.Path);
            }

            return files;
        }, cancellationToken);

    private static async Task<bool> IsValidAsync(FileInfo info, ManifestFile file, bool fullCheck, CancellationToken cancellationToken)
    {
        // The cheap size check runs first; a size mismatch never reaches hashing.
        if (!info.Exists || info.Length != file.Size)
            return false;
        if (!fullCheck)
            return true;

        await using var stream = info.OpenRead();
        var hash = await SHA256.HashDataAsync(stream, cancellationToken);
        // ToHexString yields upper case, so the manifest hash may use either case.
        return Convert.ToHexString(hash).Equals(file.Sha256, StringComparison.OrdinalIgnoreCase);
    }
}
