/*
 * Syncs mod on and off states into the modloader ini's ignore list: disabled entries add their
 * file names to the Profiles.Default.IgnoreMods section, enabled ones remove them, and the merged
 * list is written back with one save.
 */
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Models.Settings;

namespace EVLAREL.ZenneVel.Tools.Handlers.IniHandler;

public class ModloaderEntryHandler
{
    private readonly ModloaderIniFile _modloaderIni;
    private readonly string _section;

    public ModloaderEntryHandler(string path)
    {
        _modloaderIni = new ModloaderIniFile(path);
        _section = "Profiles.Default.IgnoreMods";
    }

    public void UpdateMods(IEnumerable<ModloaderEntry> entries)
    {
        var rules = _modloaderIni
                    .GetSection(_section)
                    .ToList();

        // Entries are applied in order, so when two entries name the same file the later entry's
        // state wins.
        foreach (var entry in entries)
        {
            if (string.IsNullOrWhiteSpace(entry.ExecuteName))
                continue;

            // ExecuteName may hold several names separated by ';'; for example " A.asi; b.dll;"
            // becomes "a.asi" and "b.dll", lower-cased before they are added.
            var fileNames = entry.ExecuteName
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(x => x.ToLowerInvariant());

            if (!entry.State)
            {
                foreach (var value in fileNames)
                {
                    // The case-insensitive check keeps a name out of the list when it is already
                    // there in any casing.
                    if (!rules.Contains(value, StringComparer.OrdinalIgnoreCase))
                        rules.Add(value);
                }
            }
            else
            {
                // Removal is case-insensitive as well, so a rule stored as "A.ASI" is dropped when
                // its enabled entry lists "a.asi".
                rules.RemoveAll(m =>
                    fileNames.Contains(m, StringComparer.OrdinalIgnoreCase));
            }
        }

        // The section is replaced as a whole with the merged list, and saved once after every
        // entry has been applied.
        _modloaderIni.SetSection(_section, rules);
        _modloaderIni.Save();
    }
}
