/*
 * Asks whether to update now and resolves the dialog's bool result: Accept closes with true, Close
 * closes with false.
 */
using EVLAREL.ZenneVel.UI.Dialogs.Base;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EVLAREL.ZenneVel.UI.Dialogs.Update;

public partial class UpdateDialogViewModel : Dialog<bool>
{
    [ObservableProperty]
    private string updateMessage = "Доступно новое обновление! Обновить сейчас?";

    [ObservableProperty]
    private string? updateDescription;

    public UpdateDialogViewModel() : base("Подтверждение", true, false, 400, double.NaN) { }

    [RelayCommand]
    private void Accept()
    {
        Close(true);
    }

    [RelayCommand]
    private void Close()
    {
        // This call resolves to the inherited Close(bool) overload rather than this parameterless
        // method, so it does not recurse.
        Close(false);
    }
}
