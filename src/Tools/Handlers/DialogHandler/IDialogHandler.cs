/*
 * Abstracts dialogs into an async password prompt returning a string and an info message.
 */
namespace EVLAREL.ZenneVel.Tools.Handlers.DialogHandler;

public interface IDialogHandler
{
    Task<string> ShowPasswordDialogAsync();
    Task ShowInfoDialog(string message);
}
