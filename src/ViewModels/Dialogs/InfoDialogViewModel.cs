/*
 * Observable dialog model carrying one required message string, set at creation.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EVLAREL.ZenneVel.ViewModels.Dialogs;

public partial class InfoDialogViewModel : ObservableObject
{
    public required string Message { get; set; }
}
