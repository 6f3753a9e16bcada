/*
 * Shows modal dialogs owned by the main window: a password prompt that returns the entered text,
 * and an info message backed by a view model from the container. App.MainWindow must be set before
 * either is called.
 */
using EVLAREL.ZenneVel.ViewModels.Dialogs;
using EVLAREL.ZenneVel.Views.Dialogs;
using Microsoft.Extensions.DependencyInjection;

namespace EVLAREL.ZenneVel.Tools.Handlers.DialogHandler;

/// <summary>
/// Обработчик диалоговых окон
/// </summary>
/// <param name="serviceProvider">Провайдер сервисов приложения</param>
public sealed class DialogHandler(IServiceProvider serviceProvider) : IDialogHandler
{
    public async Task<string?> ShowPasswordDialogAsync()
    {
        var dialog = new EnterPasswordDialog();
        // The result may be null when the dialog closes without a string result.
        return await dialog.ShowDialog<string>(App.MainWindow!);
    }

    public Task ShowInfoDialog(string message)
    {
        var dialog = new InfoDialog();
        // The view model is resolved on each call and given the message before the dialog opens,
        // so the bound view shows it from the start.
        var vm = serviceProvider.GetRequiredService<InfoDialogViewModel>();
        vm.Message = message;

        dialog.DataContext = vm;

        return dialog.ShowDialog(App.MainWindow!);
    }
}
