namespace EVLAREL.ZenneVel.Services.Modification.Models;

/// <summary>
/// A mod offered by the mirror; ImageBytes stays null when its image could not be loaded.
/// </summary>
public class ModificationInformation
{
    public required ModificationManifest Manifest { get; set; }
    public byte[]? ImageBytes { get; set; }
}
