// Stands in for the ShellLink package, which NuGet does not serve here. Only the members the
// launcher calls are written, after MS-SHLLINK: the 76-byte ShellLinkHeader and a LinkInfo that
// holds the target's local path (ANSI and Unicode), nothing else.
using System.Text;

namespace ShellLink;

public sealed class Shortcut
{
    private readonly string _target;

    private Shortcut(string target) => _target = target;

    /// <summary>
    /// A shortcut to the file at <paramref name="path"/>, made absolute.
    /// </summary>
    public static Shortcut CreateShortcut(string path) => new(Path.GetFullPath(path));

    /// <summary>
    /// Writes the .lnk file, replacing an existing one.
    /// </summary>
    public void WriteToFile(string path)
    {
        using var writer = new BinaryWriter(File.Create(path));

        // ShellLinkHeader: size, LinkCLSID, LinkFlags = HasLinkInfo; attributes, times, size and
        // icon index stay zero; ShowCommand = SW_SHOWNORMAL; hot key and reserved fields zero.
        writer.Write(0x4C);
        writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
        writer.Write(0x2);
        writer.Write(new byte[36]);
        writer.Write(1);
        writer.Write(new byte[12]);

        // LinkInfo with a 0x24-byte header, so the Unicode path is read (user folders may hold
        // non-ASCII names); the ANSI copy is only the required fallback.
        var ansi = Encoding.ASCII.GetBytes(_target + "\0");
        var unicode = Encoding.Unicode.GetBytes(_target + "\0");
        const int headerSize = 0x24, volumeIdSize = 0x11;
        var basePath = headerSize + volumeIdSize;
        var suffix = basePath + ansi.Length;
        var basePathUnicode = suffix + 1;
        var suffixUnicode = basePathUnicode + unicode.Length;

        writer.Write(suffixUnicode + 2);
        writer.Write(headerSize);
        writer.Write(1); // VolumeIDAndLocalBasePath
        writer.Write(headerSize);
        writer.Write(basePath);
        writer.Write(0); // no CommonNetworkRelativeLink
        writer.Write(suffix);
        writer.Write(basePathUnicode);
        writer.Write(suffixUnicode);

        // VolumeID: fixed drive, serial 0, empty label.
        writer.Write(volumeIdSize);
        writer.Write(3);
        writer.Write(0);
        writer.Write(0x10);
        writer.Write((byte)0);

        writer.Write(ansi);
        writer.Write((byte)0); // empty CommonPathSuffix
        writer.Write(unicode);
        writer.Write((short)0); // empty CommonPathSuffixUnicode

        writer.Write(0); // TerminalBlock
    }
}
