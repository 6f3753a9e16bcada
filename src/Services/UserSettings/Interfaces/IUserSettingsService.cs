namespace EVLAREL.ZenneVel.Services.UserSettings.Interfaces;

public interface IUserSettingsService
{
    /// <summary>
    /// One instance for the app's lifetime: view models keep it from their constructors, so
    /// LoadSettings fills it in place.
    /// </summary>
    Models.Settings.UserSettings UserSettings { get; }

    Task LoadSettings();

    Task SaveSettings();
}
