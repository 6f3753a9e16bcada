/*
 * The five outcomes an update check can report, including declined, not installed and failed.
 */
namespace EVLAREL.ZenneVel.Tools.Managers;

public enum UpdateCheckResult
{
    UpToDate,
    Updating,
    Declined,
    GameNotInstalled,
    Failed
}
