/*
 * Ready-made button sets for message dialogs, each the bitwise OR of single MessageDialogButton
 * bits.
 */
using System.Diagnostics.CodeAnalysis;

namespace EVLAREL.ZenneVel.UI.Dialogs.Messages;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum MessageDialogButtons
{
    Ok = MessageDialogButton.Ok,
    /// <summary>
    /// For example, YesNo is 2 | 4 = 6, so masking it with Yes (2) gives a nonzero result.
    /// </summary>
    YesNo = MessageDialogButton.Yes | MessageDialogButton.No,
    YesNoCancel = MessageDialogButton.Yes | MessageDialogButton.No | MessageDialogButton.Cancel,
    YesCancel = MessageDialogButton.Yes | MessageDialogButton.Cancel
}
