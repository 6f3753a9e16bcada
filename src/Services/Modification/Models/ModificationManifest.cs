namespace EVLAREL.ZenneVel.Services.Modification.Models;

/// <summary>
/// One mod as listed in mods/mods.json on the mirror; Image and Archive are paths on the mirror.
/// </summary>
public class ModificationManifest
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string Author { get; set; } = "";
    /// <summary>Compared as <see cref="System.Version"/>.</summary>
    public string Version { get; set; } = "";
    public bool CanBeEnabled { get; set; }
    public ModificationDescription Description { get; set; } = new();
    /// <summary>Ids of mods that cannot be installed together with this one.</summary>
    public List<string> ConflictsWith { get; set => field = value ?? []; } = [];
    /// <summary>Ids of mods this one needs.</summary>
    public List<string> DependsOn { get; set => field = value ?? []; } = [];
    public string? Image { get; set; }
    public string Archive { get; set; } = "";
}

public class ModificationDescription
{
    public string Short { get; set; } = "";
    public string? Long { get; set; }
}
