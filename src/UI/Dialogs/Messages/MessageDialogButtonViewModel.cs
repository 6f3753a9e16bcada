/*
 * Pairs a display name with a MessageDialogButton value, both required and fixed at
 * initialization.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EVLAREL.ZenneVel.UI.Dialogs.Messages;

public class MessageDialogButtonViewModel : ObservableObject
{
    public required string Name { get; init; }
    public required MessageDialogButton Button { get; init; }
}
