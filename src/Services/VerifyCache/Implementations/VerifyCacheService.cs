using System.Text.Json;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

namespace EVLAREL.ZenneVel.Services.VerifyCache.Implementations;

/// <summary>
/// Keeps the cache in "verify-cache.json" in the app folder; one caller at a time.
/// </summary>
public class VerifyCacheService : IVerifyCacheService
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _path = Path.Combine(new ApplicationPaths().GetAppFolderPath(), "verify-cache.json");
    private readonly SemaphoreSlim _lock = new(1, 1);

    public async Task<Models.VerifyCache?> GetAsync()
    {
        await _lock.WaitAsync();
        try
        {
            return await ReadAsync();
        }
        finally
        {
            _lock.Release();
        }
    }

    public async Task UpdateAsync(Action<Models.VerifyCache> update)
    {
        await _lock.WaitAsync();
        try
        {
            var cache = await ReadAsync() ?? new Models.VerifyCache();
            update(cache);
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            await File.WriteAllTextAsync(_path, JsonSerializer.Serialize(cache, Options));
        }
        finally
        {
            _lock.Release();
        }
    }

    public Task SetUpdateAcceptedAsync(bool accepted) => UpdateAsync(c => c.IsUpdateAccepted = accepted);

    public Task RequestIntegrityCheckAsync() => UpdateAsync(c => c.IsIntegrityCheckRequested = true);

    public Task ResetForNewGameFolderAsync() => UpdateAsync(c =>
    {
        c.Files.Clear();
        c.FileCount = 0;
        c.IsIntegrityCheckRequested = true;
    });

    private async Task<Models.VerifyCache?> ReadAsync() =>
        File.Exists(_path)
            ? JsonSerializer.Deserialize<Models.VerifyCache>(await File.ReadAllTextAsync(_path))
            : null;
}
