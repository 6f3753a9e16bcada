namespace EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

public interface IGameExtractorService
{
    /// <summary>Extracts the zip into destinationPath, overwriting; returns the number of files.</summary>
    Task<int> ExtractAsync(string archivePath, string destinationPath, Action<string, double>? progress,
        CancellationToken cancellationToken);
}
