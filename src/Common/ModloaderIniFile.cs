namespace EVLAREL.ZenneVel.Common;

/// <summary>
/// modloader.ini read as lines: a section is a "[Name]" header and the lines up to the next header.
/// Only the sections that are set change; the rest of the file is saved as it was.
/// </summary>
public class ModloaderIniFile(string path)
{
    private readonly List<string> _lines = File.Exists(path) ? [..File.ReadAllLines(path)] : [];

    /// <summary>The section's non-empty lines without comments; empty when the section is absent.</summary>
    public IEnumerable<string> GetSection(string name)
    {
        var (start, end) = FindSection(name);
        return _lines.GetRange(start, end - start)
            .Select(l => l.Trim())
            .Where(l => l.Length > 0 && l[0] is not (';' or '#'))
            .ToList();
    }

    /// <summary>Replaces the section's lines, appending the section when the file lacks it.</summary>
    public void SetSection(string name, IEnumerable<string> lines)
    {
        var (start, end) = FindSection(name);
        if (start == 0)
        {
            _lines.Add($"[{name}]");
            start = end = _lines.Count;
        }

        var body = lines.ToList();
        // Keeps a blank line before the next section.
        if (end < _lines.Count)
            body.Add(string.Empty);
        _lines.RemoveRange(start, end - start);
        _lines.InsertRange(start, body);
    }

    public void Save() => File.WriteAllLines(path, _lines);

    /// <summary>The range of the section's lines after its header; (0, 0) when it is absent.</summary>
    private (int Start, int End) FindSection(string name)
    {
        var header = _lines.FindIndex(l => l.Trim().Equals($"[{name}]", StringComparison.OrdinalIgnoreCase));
        if (header < 0)
            return (0, 0);
        var next = _lines.FindIndex(header + 1, l => l.TrimStart().StartsWith('['));
        return (header + 1, next < 0 ? _lines.Count : next);
    }
}
