/*
 * Checks settings-page commands against the shared app. Each test opens settings from the ready
 * main view model, runs a command, answers the dialogs it raises and returns home in finally, so
 * the next test finds the home view. The developer-mode test uses a container of its own, and the
 * load test rewrites settings.json and puts the original text back afterwards.
 */
using Avalonia.Headless.XUnit;
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Views.Settings;
using Microsoft.Extensions.DependencyInjection;
using static EVLAREL.ZenneVel.Tests.ShellTests;

namespace EVLAREL.ZenneVel.Tests;

public class SettingsTests
{
    [AvaloniaFact]
    public async Task ShareLog_AsksToInstallTheGameFirst_AndReportsAFolderNotChosen()
    {
        var vm = await ReadyAsync();
        var general = OpenSettings(vm).GeneralPageViewModel;
        var path = general.UserSettings.GamePath;
        try
        {
            // With no game path the command stops at its first message. The path is restored
            // before the second run, which then reaches the folder step.
            general.UserSettings.GamePath = null;
            var run = general.ShareLogCommand.ExecuteAsync(null);
            Assert.Equal("Чтобы поделиться логами, сперва нужно установить игру.", await TestHost.AnswerAsync(MessageDialogButton.Ok));
            await run;

            // Headless has no folder picker: it answers like a cancelled one.
            general.UserSettings.GamePath = path;
            run = general.ShareLogCommand.ExecuteAsync(null);
            Assert.Equal("Не удалось получить заданный путь.", await TestHost.AnswerAsync(MessageDialogButton.Ok));
            await run;
        }
        finally
        {
            general.UserSettings.GamePath = path;
            await HomeAsync(vm);
        }
    }

    [AvaloniaFact]
    public async Task ClearCefCache_DeletesTheCacheOnlyWhenConfirmed_AndReportsAMissingOne()
    {
        var vm = await ReadyAsync();
        var plugins = OpenSettings(vm).PluginsPageViewModel;
        // A cache folder holding one file is created so a clear has something to delete.
        var cache = Path.Combine(TestHost.Paths.GetPluginsFolderPath(), "cef", "cache");
        Directory.CreateDirectory(cache);
        File.WriteAllText(Path.Combine(cache, "data"), "");
        try
        {
            // Cancel on the confirmation must leave the folder in place.
            var declined = plugins.ClearCefCacheCommand.ExecuteAsync(null);
            await TestHost.AnswerAsync(MessageDialogButton.Cancel);
            await declined;
            Assert.True(Directory.Exists(cache));

            Assert.Equal("Кэш успешно очищен.", await ClearAsync());
            Assert.False(Directory.Exists(cache));
            // A second confirmed clear finds no folder and reports that instead.
            Assert.Equal("Папка кэша Улучшенные интерфейсы(CEF) не существует.", await ClearAsync());
        }
        finally
        {
            await HomeAsync(vm);
        }

        // Confirms and returns the message that follows.
        async Task<string> ClearAsync()
        {
            var run = plugins.ClearCefCacheCommand.ExecuteAsync(null);
            await TestHost.AnswerAsync(MessageDialogButton.Yes);
            var text = await TestHost.AnswerAsync(MessageDialogButton.Ok);
            await run;
            return text;
        }
    }

    [AvaloniaFact]
    public async Task DeveloperMode_UnlocksOnTenClicksWithinTwoSecondsEach()
    {
        await TestHost.BootAsync();
        // A container of its own: the unlock cannot be undone in the shared app.
        var settings = TestHost.Container().GetRequiredService<SettingsViewModel>();
        var developer = settings.GeneralPageViewModel.DeveloperMode;

        // Nine quick clicks do not unlock. After a gap of more than two seconds, nine more still
        // do not, which shows the first nine were dropped from the count.
        Click(9);
        Assert.False(developer.IsUnlocked);
        await Task.Delay(2100); // a longer gap starts the count again
        Click(9);
        Assert.False(developer.IsUnlocked);

        // The tenth click of the new run unlocks and shows a message, so its task is kept and
        // awaited only after the answer. Unlocking must also turn developer mode on.
        var tenth = settings.RegisterDeveloperModeClick();
        Assert.Equal("Вы открыли режим разработчика.", await TestHost.AnswerAsync(MessageDialogButton.Ok));
        await tenth;
        Assert.True(developer.IsUnlocked && developer.IsEnabled);

        void Click(int times)
        {
            for (var i = 0; i < times; i++)
                _ = settings.RegisterDeveloperModeClick();
        }
    }

    [AvaloniaFact]
    public async Task InstallDrivers_RunsTheInstallerQuietlyEvenWhenInstalled()
    {
        var vm = await ReadyAsync();
        var folder = Path.Combine(TestHost.Paths.GetAppFolderPath(), "drivers");
        var args = Path.Combine(folder, "installer.args");
        Assert.True(File.Exists(Path.Combine(folder, "installed")));
        File.Delete(args);
        try
        {
            await OpenSettings(vm).GeneralPageViewModel.InstallDriversCommand.ExecuteAsync(null);
            Assert.Equal("/quiet\n", File.ReadAllText(args));
        }
        finally
        {
            await HomeAsync(vm);
        }
    }

    /// <summary>
    /// The saved cef entry keeps its false state but takes the built-in display name instead of the
    /// saved "old". The custom entry is kept as a CustomPluginEntry. A file that does not parse
    /// yields defaults: no nickname and only the built-in plugin, turned on.
    /// </summary>
    [Fact]
    public async Task LoadSettings_KeepsBuiltInPluginsWithTheirSavedState_AddsCustomOnes_AndSkipsABrokenFile()
    {
        var file = Path.Combine(TestHost.Paths.GetAppFolderPath(), "settings.json");
        var original = File.ReadAllText(file);
        try
        {
            File.WriteAllText(file, """
                {"NickName":"Tester","Plugins":[{"$type":"plugin","PluginName":"old","ExecuteName":"cef","State":false},
                {"$type":"custom","PluginName":"Мой","ExecuteName":"my.asi","State":true}]}
                """);
            var saved = await SavedAsync();
            Assert.Equal("Tester", saved.NickName);
            Assert.Collection(saved.Plugins,
                p => Assert.Equal(("Улучшенные интерфейсы (CEF)", false), (p.PluginName, p.State)),
                p => Assert.Equal("my.asi", Assert.IsType<CustomPluginEntry>(p).ExecuteName));

            File.WriteAllText(file, "{broken");
            saved = await SavedAsync();
            Assert.Equal((null, true), (saved.NickName, Assert.Single(saved.Plugins).State));
        }
        finally
        {
            File.WriteAllText(file, original);
        }
    }
}
