/*
 * Sets the main view model's blur flag while an async dialog or action runs and clears it in
 * finally, so the background unblurs even when the awaited work throws. App.ViewModel must be set
 * before either overload is called.
 */
namespace EVLAREL.ZenneVel.Tools.Helpers.UI;

public static class BackgroundBlurHelper
{
    public static async Task<T> WithBlurAsync<T>(Func<Task<T>> dialogFunc)
    {
        App.ViewModel!.NeedBlurBackground = true;
        try
        {
            return await dialogFunc.Invoke();
        }
        finally
        {
            App.ViewModel.NeedBlurBackground = false;
        }
    }

    public static async Task WithBlurAsync(Func<Task> action)
    {
        App.ViewModel!.NeedBlurBackground = true;
        try
        {
            await action.Invoke();
        }
        finally
        {
            App.ViewModel.NeedBlurBackground = false;
        }
    }
}
