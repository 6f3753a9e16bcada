/*
 * The icon kinds a message dialog can show, numbered 0 to 4 in listed order.
 */
namespace EVLAREL.ZenneVel.UI.Dialogs.Messages;

public enum MessageDialogIcon
{
    Info,
    Question,
    Warning,
    Error,
    Success
}
