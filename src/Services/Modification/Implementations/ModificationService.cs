/*
 * Lists, installs, updates and removes mods described by the mirror's mod list. Each install
 * downloads the mod's zip to a unique temp file, replaces the mod's folder in the game, saves its
 * image, and records an entry through the installed-mods store. Dependencies are installed before
 * the mod itself. A failure after the download removes the mod completely, files and store entry
 * alike. Update checks compare the mirror's versions with the stored manifests' versions.
 */
using System.IO.Compression;
using System.Text.Json;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.Downloader.Interfaces;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using EVLAREL.ZenneVel.Services.Modification.Models;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Services.Modification.Implementations;

/// <summary>
/// Mods come from mods/mods.json on the mirror; an installed mod's files live in
/// &lt;game&gt;/modloader/&lt;id&gt;/ and its image in &lt;mods folder&gt;/&lt;id&gt;.png.
/// </summary>
public class ModificationService(
    IDownloaderService downloader,
    IInstalledModsStore store,
    IUserSettingsService userSettingsService,
    ILogger<ModificationService> logger) : IModificationService
{
    private readonly IDownloaderService _downloader = downloader;
    private readonly IInstalledModsStore _store = store;
    private readonly IUserSettingsService _userSettingsService = userSettingsService;
    private readonly ILogger<ModificationService> _logger = logger;
    /// <summary>
    /// Resolves the mods folder that holds the images.
    /// </summary>
    private readonly ApplicationPaths _paths = new();

    public async Task<IEnumerable<ModificationInformation>?> GetAvailableModsAsync(CancellationToken cancellationToken)
    {
        var manifests = await GetServerManifestsAsync(cancellationToken);
        // Images are fetched concurrently. An image that fails to download leaves ImageBytes null,
        // but a failed list download throws.
        return await Task.WhenAll(manifests.Select(m => GetInformationAsync(m, cancellationToken)));
    }

    /// <summary>
    /// Dependencies that the store does not hold yet are installed first, from the mirror's list;
    /// ids missing from that list are skipped.
    /// </summary>
    public async Task InstallAsync(ModificationInformation modification, Action<string, double> progress, CancellationToken cancellationToken)
    {
        // Only direct dependencies are handled; a dependency's own DependsOn list is not followed.
        if (modification.Manifest.DependsOn.Count > 0)
        {
            var manifests = await GetServerManifestsAsync(cancellationToken);
            foreach (var dependency in modification.Manifest.DependsOn)
            {
                // A dependency is skipped when the mirror list lacks its id or the store already
                // has an entry for it.
                if (manifests.Find(m => m.Id == dependency) is not { } manifest || await _store.GetAsync(dependency) is not null)
                    continue;

                // Dependencies are always installed enabled, with their image fetched fresh from
                // the mirror.
                await InstallCoreAsync(await GetInformationAsync(manifest, cancellationToken), true, progress, cancellationToken);
            }
        }

        // The mod itself is installed even when it is already installed, replacing its files.
        await InstallCoreAsync(modification, true, progress, cancellationToken);
    }

    public async Task ReinstallAsync(ModificationInformation modification, Action<string, double> progress, CancellationToken cancellationToken)
    {
        var installed = await _store.GetAsync(modification.Manifest.Id);
        // The current enabled state is kept; a mod that is not installed yet is installed enabled.
        await InstallCoreAsync(modification, installed?.IsEnabled ?? true, progress, cancellationToken);
    }

    public async Task UninstallAsync(string id)
    {
        // This throws InvalidOperationException when no game path is set.
        var folder = GetModFolder(id);
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        // File.Delete does not throw when no image exists.
        File.Delete(GetImagePath(id));
        await _store.RemoveAsync(id);
    }

    /// <summary>
    /// Only mods that are installed and whose two versions both parse are compared. For example,
    /// server "1.10" against local "1.2" is an update, while "1.0-beta" never parses and is
    /// skipped.
    /// </summary>
    public List<ModificationManifest> CompareModsForUpdates(List<ModificationManifest> serverManifests, List<InstalledModEntry> installed) =>
        serverManifests
            .Where(s => installed.FirstOrDefault(i => i.Manifest.Id == s.Id) is { } local
                        && Version.TryParse(s.Version, out var serverVersion)
                        && Version.TryParse(local.Manifest.Version, out var localVersion)
                        && serverVersion > localVersion)
            .ToList();

    /// <summary>
    /// Any failure, such as an unreachable mirror, is logged and counted as 0 updates.
    /// </summary>
    public async Task<int> GetModsForUpdatesCountAsync()
    {
        try
        {
            var manifests = await GetServerManifestsAsync(CancellationToken.None);
            var installed = await _store.GetAllAsync();
            return CompareModsForUpdates(manifests, installed.ToList()).Count;
        }
        catch (Exception e)
        {
            _logger.LogError("Не удалось проверить обновления модификаций | {Message}", e.Message);
            return 0;
        }
    }

    /// <summary>
    /// The archive is downloaded before the old files are touched, so a cancelled download keeps
    /// the installed version; a failure after that removes the mod entirely.
    /// </summary>
    private async Task InstallCoreAsync(ModificationInformation modification, bool isEnabled, Action<string, double> progress, CancellationToken cancellationToken)
    {
        var manifest = modification.Manifest;
        var folder = GetModFolder(manifest.Id);
        var imagePath = GetImagePath(manifest.Id);
        // The Guid makes the temp name unique, so parallel installs of the same id do not share
        // one file.
        var archivePath = Path.Combine(Path.GetTempPath(), $"{manifest.Id}-{Guid.NewGuid():N}.zip");
        try
        {
            // If the download fails, the installed files are untouched and only the finally block
            // runs.
            await _downloader.DownloadFileAsync(ResourceMirrorUrls.Combine(manifest.Archive), archivePath, progress, cancellationToken);
            try
            {
                // The old folder is removed first, so files dropped from the new version do not
                // remain.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                await ZipFile.ExtractToDirectoryAsync(archivePath, folder, true, cancellationToken);
                // Without image bytes, an image kept from an earlier install stays in place and is
                // still recorded below.
                if (modification.ImageBytes is not null)
                    await File.WriteAllBytesAsync(imagePath, modification.ImageBytes, cancellationToken);

                await _store.SaveAsync(new InstalledModEntry
                {
                    Manifest = manifest,
                    IsEnabled = isEnabled,
                    ImagePath = File.Exists(imagePath) ? Path.GetFileName(imagePath) : null
                });
                _logger.LogInformation("Модификация {Id} {Version} установлена", manifest.Id, manifest.Version);
            }
            catch
            {
                // Cancellation or failure during extraction or saving also lands here, and removes
                // the mod's folder, image and store entry.
                await UninstallAsync(manifest.Id);
                throw;
            }
        }
        finally
        {
            // The temp archive is removed on every path; a missing file does not throw.
            File.Delete(archivePath);
        }
    }

    private async Task<List<ModificationManifest>> GetServerManifestsAsync(CancellationToken cancellationToken)
    {
        var json = await _downloader.DownloadBytesAsync(ResourceMirrorUrls.Combine("mods/mods.json"), cancellationToken);
        // A JSON body of null yields an empty list.
        return JsonSerializer.Deserialize<List<ModificationManifest>>(json, JsonSerializerOptions.Web) ?? [];
    }

    private async Task<ModificationInformation> GetInformationAsync(ModificationManifest manifest, CancellationToken cancellationToken) => new()
    {
        Manifest = manifest,
        ImageBytes = await TryDownloadImageAsync(manifest, cancellationToken)
    };

    private async Task<byte[]?> TryDownloadImageAsync(ModificationManifest manifest, CancellationToken cancellationToken)
    {
        // A mod with no image path gets no image and no request.
        if (string.IsNullOrEmpty(manifest.Image))
            return null;

        try
        {
            return await _downloader.DownloadBytesAsync(ResourceMirrorUrls.Combine(manifest.Image), cancellationToken);
        }
        catch (Exception e) when (!cancellationToken.IsCancellationRequested)
        {
            _logger.LogWarning("Не удалось загрузить изображение модификации {Id} | {Message}", manifest.Id, e.Message);
            return null;
        }
    }

    private string GetModFolder(string id) =>
        Path.Combine(_userSettingsService.UserSettings.GamePath ?? throw new InvalidOperationException("Не указан путь к игре."), "modloader", id);

    private string GetImagePath(string id) => Path.Combine(_paths.GetModsFolderPath(), $"{id}.png");
}
