namespace EVLAREL.ZenneVel.Services.Manifest.Models;

/// <summary>game/manifest.json on the mirror: the game's files and the archive holding all of them.</summary>
public class GameManifest
{
    /// <summary>The whole game as a zip, relative to the mirror.</summary>
    public string Archive { get; set; } = "game/game.zip";

    public List<ManifestFile> Files { get; set; } = [];
}
