/*
 * View model that exposes, as a get-only property, the user settings read from the injected
 * settings service once, when it is constructed.
 */
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.ViewModels;

namespace EVLAREL.ZenneVel.UI.Views.Shell.Partials.TitleBar;

public class TitleBarViewModel : ViewModelBase
{
    public TitleBarViewModel(IUserSettingsService userSettingsService)
    {
        UserSettings = userSettingsService.UserSettings;
    }

    public Models.Settings.UserSettings UserSettings { get; }
}
