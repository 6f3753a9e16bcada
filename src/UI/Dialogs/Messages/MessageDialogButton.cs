/*
 * Each of the first four values is a distinct bit, so they can be combined with bitwise OR.
 */
namespace EVLAREL.ZenneVel.UI.Dialogs.Messages;

public enum MessageDialogButton
{
    Ok = 1 << 0,
    Yes = 1 << 1,
    No = 1 << 2,
    Cancel = 1 << 3,
    None = Ok | Cancel
}
