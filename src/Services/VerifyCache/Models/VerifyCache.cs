namespace EVLAREL.ZenneVel.Services.VerifyCache.Models;

/// <summary>
/// What the last check of the game folder found, kept as JSON in the app folder.
/// </summary>
public class VerifyCache
{
    /// <summary>Files that failed to download or verify.</summary>
    public List<string> Files { get; set; } = [];

    /// <summary>Files tracked in the game folder; 0 means the game is not installed.</summary>
    public int FileCount { get; set; }

    public bool WasShortcutCreated { get; set; }

    /// <summary>The player accepted a launcher update; the next start checks every file.</summary>
    public bool IsUpdateAccepted { get; set; }

    /// <summary>The next file check hashes every file instead of the quick check.</summary>
    public bool IsIntegrityCheckRequested { get; set; }
}
