using System.IO.Compression;
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

namespace EVLAREL.ZenneVel.Services.GameDeployment.Implementations;

public class GameExtractorService : IGameExtractorService
{
    public Task<int> ExtractAsync(string archivePath, string destinationPath, Action<string, double>? progress,
        CancellationToken cancellationToken) =>
        Task.Run(() =>
        {
            using var archive = ZipFile.OpenRead(archivePath);
            // Entries without a name are folders; they are created along with their files.
            var files = archive.Entries.Where(e => e.Name.Length > 0).ToList();
            for (var i = 0; i < files.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Invoke($"Распаковано {i} из {files.Count}", i * 100.0 / files.Count);
                var target = Path.Combine(destinationPath, files[i].FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                // Also restores the Unix permissions kept in the entry (the game's executable bit).
                files[i].ExtractToFile(target, true);
            }

            return files.Count;
        }, cancellationToken);
}
