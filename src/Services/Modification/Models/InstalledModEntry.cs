namespace EVLAREL.ZenneVel.Services.Modification.Models;

/// <summary>
/// An installed mod as kept in installed.json; ImagePath is relative to the mods folder.
/// </summary>
public class InstalledModEntry
{
    public required ModificationManifest Manifest { get; set; }
    public bool IsEnabled { get; set; }
    public string? ImagePath { get; set; }
}
