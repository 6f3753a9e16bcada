/*
 * A settings page supplies a title and an async OnAttached hook that returns a Task.
 */
namespace EVLAREL.ZenneVel.UI.Views.Settings.Partials;

public interface ISettingsPage
{
    string Title { get; }

    Task OnAttached();
}
