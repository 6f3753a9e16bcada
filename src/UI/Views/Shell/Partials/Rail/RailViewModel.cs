/*
 * Backs the shell's side rail: it exposes the launch bar view model and the settings object read
 * from the settings service, and offers commands to open a link through the system shell and to
 * flip and save the UI sound setting.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;
using EVLAREL.ZenneVel.ViewModels;
namespace EVLAREL.ZenneVel.UI.Views.Shell.Partials.Rail;

public partial class RailViewModel : ViewModelBase
{
	private IUserSettingsService _userSettingsService;

	public RailViewModel(LaunchBarViewModel launchBar, IUserSettingsService userSettingsService)
	{
		_userSettingsService = userSettingsService;
		LaunchBar = launchBar;
		// Read once here, so this property keeps the instance the service held at construction.
		UserSettings = _userSettingsService.UserSettings;
	}

	public LaunchBarViewModel LaunchBar { get; }

	public Models.Settings.UserSettings UserSettings { get; }

	[RelayCommand]
	private void OpenLink(string url)
	{
		if (string.IsNullOrWhiteSpace(url))
		{
			return;
		}

		// With UseShellExecute set, the OS opens the URL in its default handler instead of trying
		// to run it as an executable.
		Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
	}

	[RelayCommand]
	private Task ToggleUiSounds()
	{
		UserSettings.IsUiSoundsEnabled = !UserSettings.IsUiSoundsEnabled;
		// The flag is flipped in memory first; returning the save task lets the generated async
		// command await it.
		return _userSettingsService.SaveSettings();
	}
}
