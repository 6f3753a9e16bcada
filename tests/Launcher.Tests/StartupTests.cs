/*
 * Boots the launcher headless, waits for its launch bar to reach the ready-to-play state, then
 * checks the installed game file, the plugin config, the button label and the analytics log.
 */
using Avalonia.Headless.XUnit;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.UI.Views.Home;

namespace EVLAREL.ZenneVel.Tests;

public class StartupTests
{
    [AvaloniaFact]
    public async Task Start_InstallsTheGameIntoTheChosenFolder_AndSettlesReadyToPlay()
    {
        var vm = await TestHost.BootAsync();
        // The cast assumes boot leaves the home view current; any other view throws here.
        var launchBar = ((HomeViewModel)vm.CurrentView).LaunchBar;

        // The file checks follow this wait so they run only after installation settles.
        await TestHost.Until(() => launchBar.LauncherState is ReadyToPlayState, 60);

        Assert.True(File.Exists(Path.Combine(TestHost.GamePath, "gta_sa")));
        Assert.True(File.Exists(Path.Combine(TestHost.Paths.GetPluginsFolderPath(), "cef", "cef.conf")));
        Assert.Equal("ИГРАТЬ", launchBar.ButtonText);
        // The session start reached the analytics collector during the start.
        Assert.Contains("\"session_start\"", File.ReadAllText(Path.Combine(TestHost.Home, "analytics.log")));
    }
}
