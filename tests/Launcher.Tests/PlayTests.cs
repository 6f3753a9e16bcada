/*
 * Exercises the launch bar's start command against the test host. PlayAsync sets a nickname and
 * picks a server by name, then restores both and deletes the argument file afterwards. A start
 * counts as real when the bar reaches MonitoringGameState and the argument file appears in the
 * game folder, one argument per line. ExitGameAsync kills that game process so the start command
 * can finish. Dialogs are found among the open windows and their buttons clicked by text.
 * ModloaderIniTests checks the ini editing that keeps mods from the loader, each case on its own
 * file.
 */
using System.Diagnostics;
using System.Reflection;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.Services.Modification.Implementations;
using EVLAREL.ZenneVel.Tools.Handlers.IniHandler;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;
using EVLAREL.ZenneVel.ViewModels.Dialogs;
using EVLAREL.ZenneVel.Views.Dialogs;

namespace EVLAREL.ZenneVel.Tests;

public class PlayTests
{
    /// <summary>
    /// The tests take this file's presence as proof of a start and compare its lines with the
    /// expected command line.
    /// </summary>
    private static readonly string ArgsFile = Path.Combine(TestHost.GamePath, "gta_sa.args");
    private static readonly string ModloaderIni = Path.Combine(TestHost.GamePath, "modloader", "modloader.ini");
    /// <summary>
    /// Each tuple is id, CanBeEnabled and IsEnabled: hud is toggleable and off, hud-extra is
    /// toggleable and on, and classic-hud is not toggleable.
    /// </summary>
    private static readonly (string, bool, bool)[] Mods = [("hud", true, false), ("hud-extra", true, true), ("classic-hud", false, false)];

    /// <summary>
    /// With no nickname, the start stops at an info dialog; after OK the bar stays ready and no
    /// argument file is written.
    /// </summary>
    [AvaloniaFact]
    public Task Start_WithoutNickname_AsksForIt() => PlayAsync(null, "LOCAL", async bar =>
    {
        var run = bar.ButtonActionCommand.ExecuteAsync(null);
        var dialog = await WindowAsync<InfoDialog>();
        Assert.Equal("Для начала игры укажите свой никнейм.", ((InfoDialogViewModel)dialog.DataContext!).Message);
        Click(dialog, "ОК");
        await AssertNotStartedAsync(bar, run);
    });

    [AvaloniaFact]
    public Task Start_WhileModOperationRuns_AsksToWait() => PlayAsync("Tester", "LOCAL", async bar =>
    {
        // The tracker is private, so reflection reads it. While the Begin scope is open the button
        // reports it cannot execute, and leaving the using block ends the operation.
        var tracker = (ModOperationTracker)typeof(LaunchBarViewModel)
            .GetField("_modOperationTracker", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(bar)!;
        using (tracker.Begin())
        {
            Assert.False(bar.ButtonActionCommand.CanExecute(null));
            // Like the tray menu, past the disabled button.
            var run = bar.ButtonActionCommand.ExecuteAsync(null);
            Assert.Equal("Дождитесь окончания установки модификации.", await TestHost.AnswerAsync(MessageDialogButton.Ok));
            await AssertNotStartedAsync(bar, run);
        }
    });

    [AvaloniaFact]
    public Task Start_WritesModloaderIni_RunsGame_WatchesUntilExit() => PlayAsync("Tester", "LOCAL", async bar =>
    {
        var ini = await File.ReadAllTextAsync(ModloaderIni);
        // A separate store instance writes the entries that the start reads. The finally block
        // restores the original ini text and removes these entries.
        var store = new InstalledModsStore();
        // hud-extra is listed in the ini beforehand, so the expected text shows it taken out again
        // once it is enabled.
        await File.AppendAllTextAsync(ModloaderIni, "hud-extra\n");
        foreach (var (id, canBeEnabled, isEnabled) in Mods)
            await store.SaveAsync(new() { Manifest = new() { Id = id, CanBeEnabled = canBeEnabled }, IsEnabled = isEnabled });
        try
        {
            var run = bar.ButtonActionCommand.ExecuteAsync(null);
            // The built-in cef plugin is on in the shared settings, so the arguments end with
            // -plugins cef; the password test turns it off and the flag disappears.
            await AssertGameArgsAsync(bar, "-c", "-h", "127.0.0.1", "-p", "7777", "-n", "Tester", "-plugins", "cef");
            // Disabled mods that can be toggled are ignored, enabled ones are not.
            Assert.Equal(ini + "hud\n", await File.ReadAllTextAsync(ModloaderIni));
            // Cancelling the watch offers no second start, only watching again.
            await bar.ButtonActionCommand.ExecuteAsync(null);
            // After the watch is cancelled the first run completes by itself and the bar sits in
            // RetryState. The press after that must only return to MonitoringGameState, so
            // ExitGameAsync still ends the same game.
            await TestHost.Until(() => run.IsCompleted && bar.LauncherState is RetryState);
            run = bar.ButtonActionCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is MonitoringGameState);
            await ExitGameAsync(bar, run);
        }
        finally
        {
            await File.WriteAllTextAsync(ModloaderIni, ini);
            foreach (var (id, _, _) in Mods)
                await store.RemoveAsync(id);
        }
    });

    [AvaloniaFact]
    public Task Start_OnPasswordServer_AsksForThePassword() => PlayAsync("Tester", "TEST", async bar =>
    {
        // Started from the tray with the window hidden there: the window comes back for the password.
        App.MainWindow!.Hide();
        var run = bar.ButtonActionCommand.ExecuteAsync(null);
        Click(await WindowAsync<EnterPasswordDialog>(), "Отмена");
        await AssertNotStartedAsync(bar, run);
        // Cancelling the password dialog must also lift the background blur.
        Assert.True(App.MainWindow.IsVisible && !App.ViewModel!.NeedBlurBackground);

        // Plugins[0] is the built-in cef entry. With it off, the typed password reaches the game
        // through -z and no plugin flag is sent. The finally block turns it back on for the other
        // tests.
        var cef = bar.UserSettings.Plugins[0];
        cef.State = false;
        try
        {
            run = bar.ButtonActionCommand.ExecuteAsync(null);
            var dialog = await WindowAsync<EnterPasswordDialog>();
            dialog.FindControl<TextBox>("PasswordBox")!.Text = "secret";
            Click(dialog, "Ввод");
            await AssertGameArgsAsync(bar, "-c", "-h", "127.0.0.1", "-p", $"{TestHost.TestServerPort}", "-n", "Tester", "-z", "secret");
            await ExitGameAsync(bar, run);
        }
        finally
        {
            cef.State = true;
        }
    });

    private static async Task PlayAsync(string? nickName, string server, Func<LaunchBarViewModel, Task> test)
    {
        // Uses the shared home launch bar. Single fails if no server in the list has the given
        // name.
        var bar = (await TestHost.HomeAsync()).LaunchBar;
        var (oldNick, oldServer) = (bar.UserSettings.NickName, bar.Servers.SelectedServer);
        bar.UserSettings.NickName = nickName;
        bar.Servers.SelectedServer = bar.Servers.ServerItemModels.Single(s => s.Name == server);
        try
        {
            await test(bar);
        }
        finally
        {
            bar.UserSettings.NickName = oldNick;
            bar.Servers.SelectedServer = oldServer;
            File.Delete(ArgsFile);
        }
    }

    // A started game keeps the command running until the game exits.
    private static async Task AssertNotStartedAsync(LaunchBarViewModel bar, Task run)
    {
        // The command ending is the proof that no game started. The bar must then be back in
        // ReadyToPlayState, with no argument file written.
        await TestHost.Until(() => run.IsCompleted);
        Assert.True(bar.LauncherState is ReadyToPlayState && !File.Exists(ArgsFile));
    }

    private static async Task AssertGameArgsAsync(LaunchBarViewModel bar, params string[] expected)
    {
        // Waiting for the full line count keeps the comparison from reading a file that is still
        // being written.
        await TestHost.Until(() => bar.LauncherState is MonitoringGameState);
        await TestHost.Until(() => File.Exists(ArgsFile) && File.ReadAllLines(ArgsFile).Length == expected.Length);
        Assert.Equal(expected, File.ReadAllLines(ArgsFile));
    }

    // Other runs may have a gta_sa of their own.
    private static async Task ExitGameAsync(LaunchBarViewModel bar, Task run)
    {
        // Only game processes whose /proc command line contains this test's game path are killed,
        // together with their child processes. The start command then gets a longer timeout to
        // finish, and the bar must return to ready.
        foreach (var game in Process.GetProcessesByName("gta_sa"))
            if (File.ReadAllText($"/proc/{game.Id}/cmdline").Contains(TestHost.GamePath))
                game.Kill(true);
        await TestHost.Until(() => run.IsCompleted, 60);
        await TestHost.Until(() => bar.LauncherState is ReadyToPlayState);
    }

    private static async Task<T> WindowAsync<T>() where T : Window
    {
        T? window = null;
        // LastOrDefault takes the most recently listed window of the type, and the poll keeps
        // going until one exists.
        await TestHost.Until(() => (window = TestHost.OpenWindows().OfType<T>().LastOrDefault()) != null);
        return window!;
    }

    /// <summary>
    /// Raises Click on the single button whose content equals the text, so no pointer input is
    /// needed. Single fails when no button matches or several do.
    /// </summary>
    private static void Click(Window window, string text) =>
        window.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, text))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
}

public class ModloaderIniTests
{
    private const string Section = "Profiles.Default.IgnoreMods";

    /// <summary>
    /// | separates lines in the seed and entries, and =1 enables (drops from the section) while =0
    /// ignores (adds). For example, "A.asi; b.asi;" is split at semicolons, trimmed and lower-cased
    /// into a.asi and b.asi. Adding a.asi beside A.ASI keeps A.ASI and adds no duplicate. Enabling
    /// a name that is absent changes nothing, and x.asi on, off, then off as X.ASI leaves one
    /// x.asi. The comment line in the section is not part of the result.
    /// </summary>
    [Theory]
    [InlineData("", "A.asi; b.asi;=0", "a.asi|b.asi")]
    [InlineData("A.ASI|keep", "a.asi=0", "A.ASI|keep")]
    [InlineData("A.ASI|keep", "x.asi;a.asi=1", "keep")]
    [InlineData("", "x.asi=1|x.asi=0|X.ASI=0", "x.asi")]
    public void UpdateMods_AppliesEntriesInOrder_IgnoringCase(string ignored, string entries, string expected)
    {
        var path = WriteIni($"[{Section}]\n; ignored mods\n{ignored.Replace('|', '\n')}\n\n[Other]\nk=v\n");

        // Each entry string is split at '=' into a name and a 1/0 state.
        new ModloaderEntryHandler(path).UpdateMods(entries.Split('|').Select(e => e.Split('=')).Select(e =>
            new ModloaderEntry { ExecuteName = e[0], State = e[1] == "1" }));

        // RemoveEmptyEntries turns an empty expectation into an empty list.
        Assert.Equal(expected.Split('|', StringSplitOptions.RemoveEmptyEntries), new ModloaderIniFile(path).GetSection(Section));
    }

    /// <summary>
    /// In the first case SetSection("S") replaces the body of [s], so section names match ignoring
    /// case, and the leading comment, the other sections and the blank separator lines survive. In
    /// the second case no such section exists, so [S] is appended after the last line.
    /// </summary>
    [Theory]
    [InlineData("; mods\n[A]\nx=1\n\n[s]\nold\n\n[B]\ny=2\n", "; mods\n[A]\nx=1\n\n[s]\nnew\n\n[B]\ny=2\n")]
    [InlineData("[A]\nx=1\n", "[A]\nx=1\n[S]\nnew\n")]
    public void SetSection_ReplacesOnlyThatSection_OrAppendsIt(string before, string after)
    {
        var path = WriteIni(before);
        var ini = new ModloaderIniFile(path);
        ini.SetSection("S", ["new"]);
        ini.Save();

        Assert.Equal(after, File.ReadAllText(path));
    }

    private static string WriteIni(string text)
    {
        // A GUID in the name gives each case its own file in the test home.
        var path = Path.Combine(TestHost.Home, $"modloader-{Guid.NewGuid():N}.ini");
        File.WriteAllText(path, text);
        return path;
    }
}
