using System.Text.Json;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Services.UserSettings.Implementations;

/// <summary>
/// Keeps the settings in "settings.json" in the app folder.
/// </summary>
public class UserSettingsService(ILogger<UserSettingsService> logger) : IUserSettingsService
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _path = Path.Combine(new ApplicationPaths().GetAppFolderPath(), "settings.json");

    public Models.Settings.UserSettings UserSettings { get; } = new();

    /// <summary>
    /// Copies the saved values into the existing instance. Built-in plugins stay as the defaults
    /// list them and take only their saved State; the player's own plugins are added as saved.
    /// </summary>
    public async Task LoadSettings()
    {
        if (!File.Exists(_path))
            return;

        Models.Settings.UserSettings? saved;
        try
        {
            saved = JsonSerializer.Deserialize<Models.Settings.UserSettings>(await File.ReadAllTextAsync(_path), Options);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Не удалось прочитать настройки, используются значения по умолчанию");
            return;
        }

        if (saved == null)
            return;

        foreach (var property in typeof(Models.Settings.UserSettings).GetProperties())
        {
            if (property.CanWrite && property.Name != nameof(UserSettings.Plugins))
                property.SetValue(UserSettings, property.GetValue(saved));
        }

        foreach (var plugin in saved.Plugins)
        {
            if (plugin is CustomPluginEntry)
                UserSettings.Plugins.Add(plugin);
            else if (UserSettings.Plugins.FirstOrDefault(p => p.ExecuteName == plugin.ExecuteName) is { } known)
                known.State = plugin.State;
        }
    }

    public async Task SaveSettings()
    {
        var json = JsonSerializer.Serialize(UserSettings, Options);
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        await File.WriteAllTextAsync(_path, json);
    }
}
