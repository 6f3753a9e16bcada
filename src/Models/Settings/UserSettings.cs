using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EVLAREL.ZenneVel.Models.Settings;

/// <summary>
/// The player's settings, saved as JSON in the app folder; the views bind them two-way.
/// </summary>
public partial class UserSettings : ObservableObject
{
    [ObservableProperty] public partial string? NickName { get; set; }
    [ObservableProperty] public partial string? GamePath { get; set; }
    [ObservableProperty] public partial bool HideInTray { get; set; }
    [ObservableProperty] public partial double WindowWidth { get; set; }
    [ObservableProperty] public partial double WindowHeight { get; set; }
    [ObservableProperty] public partial bool IsWindowMaximized { get; set; }
    [ObservableProperty] public partial bool IsUiSoundsEnabled { get; set; } = true;
    /// <summary>0..100.</summary>
    [ObservableProperty] public partial int UiSoundsVolume { get; set; } = 60;
    [ObservableProperty] public partial int SelectedServerIndex { get; set; }

    public ObservableCollection<PluginEntry> Plugins { get; set; } =
    [
        new PluginEntry
        {
            PluginName = "Улучшенные интерфейсы (CEF)",
            PluginDescription = "Современные окна интерфейса в игре.",
            ExecuteName = "cef",
            State = true
        }
    ];
}

/// <summary>
/// A game plugin: enabled entries are passed to the game by ExecuteName.
/// </summary>
[JsonDerivedType(typeof(PluginEntry), "plugin")]
[JsonDerivedType(typeof(CustomPluginEntry), "custom")]
public partial class PluginEntry : ObservableObject
{
    public string PluginName { get; set; } = string.Empty;
    public string? PluginDescription { get; set; }
    public string ExecuteName { get; set; } = string.Empty;
    [ObservableProperty] public partial bool State { get; set; }
}

/// <summary>
/// A plugin the player added; it is not passed to the game's arguments.
/// </summary>
public partial class CustomPluginEntry : PluginEntry;

public class ModloaderEntry
{
    public string ExecuteName { get; set; } = string.Empty;
    public bool State { get; set; }
    public string? Name { get; set; }
}
