/*
 * Drives the mods page view model end to end against the test host: each test runs the page's
 * install, update, reinstall, cancel or uninstall commands, answers the dialogs they raise through
 * TestHost.AnswerAsync, and then checks the cards, the per-mod folders under the game's modloader
 * directory and installed.json. A command task is started first and awaited only after its dialogs
 * are answered, since the command waits for each answer. OnPageAsync reuses the app's shared page
 * and uninstalls whatever a test left installed, so the next test starts with nothing installed.
 * OnOwnPageAsync instead seeds the store with given entries, builds a fresh page in a new
 * container and uninstalls those entries at the end.
 */
using Avalonia.Headless.XUnit;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using EVLAREL.ZenneVel.Services.Modification.Models;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Views.Home;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;
using EVLAREL.ZenneVel.UI.Views.Mods;
using EVLAREL.ZenneVel.UI.Views.Mods.Partials.Modification;
using EVLAREL.ZenneVel.UI.Views.Mods.Partials.ModificationsPage;
using Microsoft.Extensions.DependencyInjection;

namespace EVLAREL.ZenneVel.Tests;

public class ModsTests
{
    /// <summary>
    /// hud-extra depends on HUD, so installing it first asks about the missing dependency. Cancel
    /// must leave no card flag and no folder, while a second run answered with Yes installs both
    /// mods, enabled, with their plugin files and image.
    /// </summary>
    [AvaloniaFact]
    public Task Install_WithMissingDependency_AsksFirst() => OnPageAsync(async page =>
    {
        var extra = Mod(page, "hud-extra");
        var run = page.InstallModificationCommand.ExecuteAsync(extra);
        // AnswerAsync returns the text of the dialog it answers, so the dependency list is checked
        // while the dialog is being cancelled.
        Assert.Contains("- HUD", await TestHost.AnswerAsync(MessageDialogButton.Cancel));
        await run;
        Assert.False(extra.IsInstalled || Directory.Exists(ModFolder("hud-extra")));

        run = page.InstallModificationCommand.ExecuteAsync(extra);
        await TestHost.AnswerAsync(MessageDialogButton.Yes);
        await run;
        Assert.True(extra.IsInstalled && extra.IsEnabled && File.Exists(ModsFile("hud-extra.png")));
        Assert.True(File.Exists(Path.Combine(ModFolder("hud-extra"), "hud-extra.asi")));
        // The page saves each card's enabled state without waiting, so installed.json may be mid-write.
        await TestHost.Until(() => InstalledJson.Contains("\"id\":\"hud-extra\""));
        // The dependency is installed too, and its card shows it.
        Assert.True(Mod(page, "hud").IsInstalled && Mod(page, "hud").IsEnabled && File.Exists(Path.Combine(ModFolder("hud"), "hud.asi")));
        await TestHost.Until(() => InstalledJson.Contains("\"id\":\"hud\""));
    });

    /// <summary>
    /// With HUD installed first, classic-hud conflicts with it. The refusal ends with the
    /// conflicting installed titles, each on its own line after a dash, and the refused mod gets no
    /// folder.
    /// </summary>
    [AvaloniaFact]
    public Task Install_ConflictingWithInstalled_IsRefused() => OnPageAsync(async page =>
    {
        await page.InstallModificationCommand.ExecuteAsync(Mod(page, "hud"));
        var classic = Mod(page, "classic-hud");
        var run = page.InstallModificationCommand.ExecuteAsync(classic);
        Assert.EndsWith("конфликтует с уже установленными:\n- HUD\n", await TestHost.AnswerAsync(MessageDialogButton.Ok));
        await run;
        Assert.False(classic.IsInstalled || Directory.Exists(ModFolder("classic-hud")));
    });

    [AvaloniaFact]
    public Task Install_CancelledDuringDownload_LeavesNothing() => OnPageAsync(async page =>
    {
        var hud = Mod(page, "hud");
        var run = page.InstallModificationCommand.ExecuteAsync(hud);
        // The cancel is issued right after the install starts, so the install task ends without
        // installing. The card must also drop IsProcessing, and installed.json must gain no hud
        // entry.
        page.CancelModificationDownloadCommand.Execute(hud);
        await run;
        Assert.False(hud.IsInstalled || hud.IsProcessing || Directory.Exists(ModFolder("hud")));
        Assert.DoesNotContain("\"id\":\"hud\"", InstalledJson);
    });

    /// <summary>
    /// Turning the card off must persist isEnabled false. After the plugin is overwritten, a
    /// reinstall confirmed with Yes and acknowledged with Ok must write back the file the server
    /// serves for hud.
    /// </summary>
    [AvaloniaFact]
    public Task Toggle_PersistsTheState_AndReinstallRestoresTheFiles() => OnPageAsync(async page =>
    {
        var hud = Mod(page, "hud");
        await page.InstallModificationCommand.ExecuteAsync(hud);
        // Setting the flag on the card is what triggers the save; that save is not awaited, so the
        // file is polled.
        hud.IsEnabled = false;
        await TestHost.Until(() => InstalledJson.Contains("\"isEnabled\":false"));

        var plugin = Path.Combine(ModFolder("hud"), "hud.asi");
        await File.WriteAllTextAsync(plugin, "broken");
        var run = page.ReinstallModificationCommand.ExecuteAsync(hud);
        await TestHost.AnswerAsync(MessageDialogButton.Yes);
        Assert.Equal("Модификация HUD успешно переустановлена.", await TestHost.AnswerAsync(MessageDialogButton.Ok));
        await run;
        Assert.Equal("stand-in plugin hud\n", await File.ReadAllTextAsync(plugin));
    });

    [AvaloniaFact]
    public Task Uninstall_AfterConfirm_RemovesFilesImageAndEntry() => OnPageAsync(async page =>
    {
        var hud = Mod(page, "hud");
        await page.InstallModificationCommand.ExecuteAsync(hud);
        await UninstallAsync(page, hud);
        Assert.False(hud.IsInstalled || Directory.Exists(ModFolder("hud")) || File.Exists(ModsFile("hud.png")));
        Assert.DoesNotContain("\"id\":\"hud\"", InstalledJson);
    });

    // The app's page loads its list once per run, so these tests take a page of their own.
    [AvaloniaFact]
    public Task List_InstalledFirst_ThenServerMods_WithUpdateFlags() => OnOwnPageAsync(async (page, store) =>
    {
        // The seeded entries are classic-hud 2.0.0 and hud 1.0.0, and the server list adds
        // hud-extra. The two installed ids must come before hud-extra, and only hud must report a
        // newer server version.
        var mods = page.Modifications!;
        Assert.Equal(["classic-hud", "hud", "hud-extra"], mods.Select(m => m.Id));
        Assert.Equal([true, true, false], mods.Select(m => m.IsInstalled));
        Assert.Equal([false, true, false], mods.Select(m => m.HasUpdate));

        // Building a card for an enabled installed mod saves nothing; a later read waits for any save.
        var json = ModsFile("installed.json");
        // Pinning the write time to the epoch makes any write by the card constructor show up as a
        // changed timestamp.
        File.SetLastWriteTimeUtc(json, DateTime.UnixEpoch);
        _ = new ModificationViewModel(page, (await store.GetAsync("hud"))!);
        await store.GetAllAsync();
        Assert.Equal(DateTime.UnixEpoch, File.GetLastWriteTimeUtc(json));
    }, Entry("classic-hud", "2.0.0"), Entry("hud", "1.0.0"));

    /// <summary>
    /// hud is seeded at 1.0.0 and disabled. The update must store the server's 1.1.0 with IsEnabled
    /// still false, keep the plugin file and clear the card's HasUpdate.
    /// </summary>
    [AvaloniaFact]
    public Task Update_InstallsServerVersion_KeepingEnabledState() => OnOwnPageAsync(async (page, store) =>
    {
        var hud = Mod(page, "hud");
        var run = page.UpdateModificationCommand.ExecuteAsync(hud);
        Assert.Equal("Модификация HUD успешно обновлена.", await TestHost.AnswerAsync(MessageDialogButton.Ok));
        await run;

        var entry = await store.GetAsync("hud");
        Assert.Equal(("1.1.0", false), (entry!.Manifest.Version, entry.IsEnabled));
        Assert.True(File.Exists(Path.Combine(ModFolder("hud"), "hud.asi")) && !hud.HasUpdate);
    }, Entry("hud", "1.0.0", isEnabled: false));

    /// <summary>
    /// The update count is read from the shared home view's launch bar. With hud 1.0.0 and
    /// classic-hud 2.0.0 seeded the count is 1, and removing hud from the store must bring it to 0
    /// once the checks rerun.
    /// </summary>
    [AvaloniaFact]
    public Task Rail_CountsInstalledModsWithAnUpdate() => OnOwnPageAsync(async (_, store) =>
    {
        var bar = ((HomeViewModel)App.ViewModel!.CurrentView).LaunchBar;
        await RecountAsync(bar, 1);
        Assert.True(bar.HasModsToUpdate);
        await store.RemoveAsync("hud");
        await RecountAsync(bar, 0);
    }, Entry("hud", "1.0.0"), Entry("classic-hud", "2.0.0"));

    /// <summary>
    /// Each case pairs one server manifest for hud with one installed hud entry. The server's
    /// not-installed 9.0 manifest must never be reported, because it has no installed entry. 1.10
    /// beats 1.9, so parts compare as numbers. A non-numeric server version or an empty installed
    /// one gives no update.
    /// </summary>
    [Theory]
    [InlineData("1.1.0", "1.0.0", true)]
    [InlineData("1.10", "1.9", true)]
    [InlineData("1.0.0", "1.0.0", false)]
    [InlineData("1.0.0", "1.1.0", false)]
    [InlineData("beta", "1.0.0", false)]
    [InlineData("2.0", "", false)]
    public async Task CompareModsForUpdates_ReportsOnlyNewerServerVersions(string server, string installed, bool isNewer)
    {
        await using var services = TestHost.Container();
        var updates = services.GetRequiredService<IModificationService>().CompareModsForUpdates(
            [Entry("hud", server).Manifest, Entry("not-installed", "9.0").Manifest], [Entry("hud", installed)]);

        Assert.Equal(isNewer ? ["hud"] : [], updates.Select(m => m.Id));
    }

    /// <summary>
    /// Returns empty text while installed.json does not exist, so DoesNotContain passes before the
    /// first save and Contains polls keep waiting.
    /// </summary>
    private static string InstalledJson => ModsFile("installed.json") is var f && File.Exists(f) ? File.ReadAllText(f) : "";

    /// <summary>
    /// Installed mod files land in a per-id folder under the game's modloader directory.
    /// </summary>
    private static string ModFolder(string id) => Path.Combine(TestHost.GamePath, "modloader", id);

    /// <summary>
    /// installed.json and the mods' card images live in the app's mods folder, not in the game
    /// folder.
    /// </summary>
    private static string ModsFile(string name) => Path.Combine(TestHost.Paths.GetModsFolderPath(), name);

    /// <summary>
    /// Single throws when the id is missing or repeated, which fails the test at once.
    /// </summary>
    private static ModificationViewModel Mod(ModificationsPageViewModel page, string id) => page.Modifications!.Single(m => m.Id == id);

    /// <summary>
    /// The title is the upper-cased id, which is why messages name hud as HUD.
    /// </summary>
    private static InstalledModEntry Entry(string id, string version, bool isEnabled = true) =>
        new() { Manifest = new() { Id = id, Title = id.ToUpperInvariant(), Version = version }, IsEnabled = isEnabled };

    /// <summary>
    /// Boots or reuses the shared app, switches to the mods view and attaches its page so the list
    /// loads, then runs the test. In finally it uninstalls every mod still installed, through the
    /// same dialog flow, and returns to the home view.
    /// </summary>
    private static async Task OnPageAsync(Func<ModificationsPageViewModel, Task> test)
    {
        var main = await TestHost.BootAsync();
        main.SwitchToModsCommand.Execute(null);
        var page = ((ModsViewModel)main.CurrentView).Page;
        await page.OnAttached();
        try
        {
            await test(page);
        }
        finally
        {
            // ToList snapshots the installed cards first, since each uninstall changes IsInstalled
            // while the loop runs.
            foreach (var mod in page.Modifications!.Where(m => m.IsInstalled).ToList())
                await UninstallAsync(page, mod);
            main.SwitchToHomeCommand.Execute(null);
        }
    }

    /// <summary>
    /// Uninstall asks for confirmation and then reports success with the mod's title. Both dialogs
    /// must be answered before the command task can finish.
    /// </summary>
    private static async Task UninstallAsync(ModificationsPageViewModel page, ModificationViewModel mod)
    {
        var run = page.UninstallModificationCommand.ExecuteAsync(mod);
        await TestHost.AnswerAsync(MessageDialogButton.Yes);
        Assert.Equal($"Модификация {mod.Title} успешно удалена.", await TestHost.AnswerAsync(MessageDialogButton.Ok));
        await run;
    }

    /// <summary>
    /// Settings are loaded into the new container first. The given entries are then written to the
    /// store before the page attaches, so the page's first load sees them. Cleanup calls the
    /// modification service directly by id, so no dialogs are answered there.
    /// </summary>
    private static async Task OnOwnPageAsync(Func<ModificationsPageViewModel, IInstalledModsStore, Task> test, params InstalledModEntry[] installed)
    {
        await TestHost.BootAsync();
        await using var services = TestHost.Container();
        await services.GetRequiredService<IUserSettingsService>().LoadSettings();
        var (store, mods) = (services.GetRequiredService<IInstalledModsStore>(), services.GetRequiredService<IModificationService>());
        foreach (var entry in installed)
            await store.SaveAsync(entry);
        try
        {
            var page = services.GetRequiredService<ModificationsPageViewModel>();
            await page.OnAttached();
            await test(page, store);
        }
        finally
        {
            foreach (var entry in installed)
                await mods.UninstallAsync(entry.Manifest.Id);
        }
    }

    // A settle during the previous ready checks is not counted, so the checks are re-run.
    private static async Task RecountAsync(LaunchBarViewModel bar, int expected)
    {
        // Runs at most three rounds. Each round waits for ReadyToPlayState with a longer timeout,
        // reruns the checks through RetryConnection, then gives the count a short while to match.
        // WhenAny never rethrows the poll's timeout, so a miss only moves on to the next round,
        // and the final assertion reports the actual count.
        for (var i = 0; i < 3 && bar.ModsToUpdateCount != expected; i++)
        {
            await TestHost.Until(() => bar.LauncherState is ReadyToPlayState, 60);
            await bar.RetryConnectionCommand.ExecuteAsync(null);
            await Task.WhenAny(TestHost.Until(() => bar.ModsToUpdateCount == expected, 3));
        }

        Assert.Equal(expected, bar.ModsToUpdateCount);
    }
}
