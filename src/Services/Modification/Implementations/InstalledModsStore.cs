/*
 * Keeps the list of installed mods as JSON in the mods folder. A single-slot semaphore lets only
 * one read or read-modify-write run at a time. Every change reads the whole file, applies the
 * change to the list and rewrites the file. A missing file reads as an empty list.
 */
using System.Text.Json;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using EVLAREL.ZenneVel.Services.Modification.Models;

namespace EVLAREL.ZenneVel.Services.Modification.Implementations;

/// <summary>
/// Reads and writes &lt;mods folder&gt;/installed.json; one operation at a time.
/// </summary>
public class InstalledModsStore : IInstalledModsStore
{
    private readonly string _filePath = Path.Combine(new ApplicationPaths().GetModsFolderPath(), "installed.json");
    /// <summary>
    /// A SemaphoreSlim rather than a lock statement, because the guarded code awaits.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);

    public async Task<IReadOnlyList<InstalledModEntry>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            // ReadAsync itself takes no lock; its callers must hold the semaphore.
            return await ReadAsync(cancellationToken);
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Reads the whole list; an unknown id gives null, and if ids repeat the first match wins.
    /// </summary>
    public async Task<InstalledModEntry?> GetAsync(string id) =>
        (await GetAllAsync()).FirstOrDefault(e => e.Manifest.Id == id);

    /// <summary>
    /// An unknown id changes nothing, but the file is still rewritten.
    /// </summary>
    public Task SetModState(string id, bool enabled) => UpdateAsync(entries =>
    {
        if (entries.Find(e => e.Manifest.Id == id) is { } entry)
            entry.IsEnabled = enabled;
    });

    /// <summary>
    /// An entry is replaced by id, or appended when its id is new.
    /// </summary>
    public Task SaveAsync(InstalledModEntry entry) => UpdateAsync(entries =>
    {
        var index = entries.FindIndex(e => e.Manifest.Id == entry.Manifest.Id);
        if (index < 0)
            entries.Add(entry);
        else
            entries[index] = entry;
    });

    /// <summary>
    /// Every entry with this id is removed.
    /// </summary>
    public Task RemoveAsync(string id) => UpdateAsync(entries => entries.RemoveAll(e => e.Manifest.Id == id));

    private async Task UpdateAsync(Action<List<InstalledModEntry>> change)
    {
        // Takes no token, so an update cannot be cancelled once it has started waiting.
        await _lock.WaitAsync();
        try
        {
            // Reading and writing inside one lock keeps concurrent updates from overwriting each
            // other's changes.
            var entries = await ReadAsync(CancellationToken.None);
            change(entries);
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            await File.WriteAllTextAsync(_filePath, JsonSerializer.Serialize(entries, JsonSerializerOptions.Web));
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<List<InstalledModEntry>> ReadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(_filePath))
            return [];

        await using var stream = File.OpenRead(_filePath);
        // A file containing the JSON literal null also reads as an empty list.
        return await JsonSerializer.DeserializeAsync<List<InstalledModEntry>>(stream, JsonSerializerOptions.Web, cancellationToken) ?? [];
    }
}
