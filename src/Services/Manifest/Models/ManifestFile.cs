namespace EVLAREL.ZenneVel.Services.Manifest.Models;

public class ManifestFile
{
    /// <summary>Relative to the game folder, with '/'; also served alone at game/files/&lt;path&gt;.</summary>
    public string Path { get; set; } = string.Empty;

    public long Size { get; set; }

    /// <summary>Hex SHA-256 of the file.</summary>
    public string Sha256 { get; set; } = string.Empty;
}
