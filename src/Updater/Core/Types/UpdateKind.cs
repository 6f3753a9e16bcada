namespace EVLAREL.Updater.Core.Types;

/// <summary>What the updater replaces; passed to it as an integer.</summary>
public enum UpdateKind
{
    None = 0,
    Launcher = 1,
    Full = 2
}
