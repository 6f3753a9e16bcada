/*
 * Drives the launcher's state flow end to end against the headless app and the stub mirror. Most
 * tests first wait for the launch bar to settle online on ReadyToPlayState. They then change game
 * files, the verify cache's file count or the mirror, run launch-bar or main view model commands,
 * and poll until the expected state appears. The app, game folder, cache and mirror are shared by
 * all tests, so most tests put back what they changed in a finally block. The last theory calls
 * UpdateHandler directly and needs no UI.
 */
using Avalonia.Headless.XUnit;
using EVLAREL.Updater.Core.Implementations;
using EVLAREL.Updater.Core.Types;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.Services.Modification.Implementations;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Implementations;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Dialogs.Update;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;
using EVLAREL.ZenneVel.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace EVLAREL.ZenneVel.Tests;

/// <summary>The launcher flow's jobs on the booted app (launch bar, main commands) or on a second container.</summary>
public class LauncherFlowTests
{
    /// <summary>
    /// The app folder is where the download's archive and part files and the updater's argument
    /// file are checked.
    /// </summary>
    private static readonly string AppFolder = TestHost.Paths.GetAppFolderPath();

    [AvaloniaFact]
    public async Task ChangedFile_NeedsUpdate_AndUpdateDownloadsOnlyIt()
    {
        var bar = await ReadyAsync();
        var changed = Path.Combine(TestHost.GamePath, "data/main.scm");
        var other = Path.Combine(TestHost.GamePath, "data/weapon.dat");
        var original = File.ReadAllText(changed);
        // The untouched file's write time is recorded so the test can later show the update did
        // not rewrite it.
        var otherWritten = File.GetLastWriteTimeUtc(other);
        try
        {
            // Appending grows the file, so the re-check that RetryConnection starts should mark
            // the game as needing an update.
            File.AppendAllText(changed, "patched\n");
            await bar.RetryConnectionCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is NeedUpdateState);
            Assert.Equal(("Доступно обновление игры", "ОБНОВИТЬ"), (bar.MessageStatus, bar.ButtonText));

            await bar.ButtonActionCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is ReadyToPlayState);
            Assert.Equal(original, File.ReadAllText(changed));
            // An unchanged write time on the other file shows that the update fetched only the
            // changed file.
            Assert.Equal(otherWritten, File.GetLastWriteTimeUtc(other));
        }
        finally
        {
            // The shared game folder must match the mirror again for later tests, even if an
            // assertion failed.
            File.WriteAllText(changed, original);
        }
    }

    [AvaloniaFact]
    public async Task FileServerDown_InstalledGamePlaysOffline_OtherwiseNoConnectionUntilRetrySucceeds()
    {
        var bar = await ReadyAsync();
        var cache = new VerifyCacheService();
        // The real file count is saved so it can be restored. Setting it to zero makes the
        // launcher treat the game as not installed.
        var count = (await cache.GetAsync())!.FileCount;
        // This flag lets finally restart the mirror only when the test body has not already
        // restarted it.
        var isDown = true;
        TestHost.SetMirrorRunning(false);
        try
        {
            await bar.RetryConnectionCommand.ExecuteAsync(null);
            // With the mirror stopped but the game installed, the flow falls back to offline play
            // instead of failing.
            await TestHost.Until(() => bar.LauncherState is ReadyToPlayState { IsOffline: true });
            Assert.True(bar.IsOffline);
            Assert.Equal("Автономный режим", bar.MessageStatus);

            // With no installed files recorded, offline play is no longer possible, so the same
            // retry ends in NoConnectionState.
            await cache.UpdateAsync(c => c.FileCount = 0);
            await bar.RetryConnectionCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is NoConnectionState);
            Assert.Equal("ПОВТОРИТЬ", bar.ButtonText);

            isDown = false;
            TestHost.SetMirrorRunning(true);
            await bar.ButtonActionCommand.ExecuteAsync(null);
            // The 30-second limit, twice the default, leaves room for the mirror to restart and
            // the next check to finish.
            await TestHost.Until(() => bar.LauncherState is ReadyToPlayState { IsOffline: false }, 30);
            Assert.False(bar.IsOffline);
        }
        finally
        {
            if (isDown)
                TestHost.SetMirrorRunning(true);
            await cache.UpdateAsync(c => c.FileCount = count);
        }
    }

    [AvaloniaFact]
    public async Task CancelledDownload_StopsOnRetryWithoutPartialFile_AndRetryInstalls()
    {
        await ReadyAsync();
        // The install goes into a separate folder, so cancelling cannot disturb the shared game
        // folder.
        var folder = Path.Combine(TestHost.Home, "game-cancel");
        // A second container holds its own LauncherFlow, and its settings point that flow at the
        // separate folder.
        using var provider = TestHost.Container();
        provider.GetRequiredService<IUserSettingsService>().UserSettings.GamePath = folder;
        var flow = provider.GetRequiredService<LauncherFlow>();
        var cache = new VerifyCacheService();
        var count = (await cache.GetAsync())!.FileCount;
        await cache.UpdateAsync(c => c.FileCount = 0);
        var cancelled = false;
        // The first report comes from the download's read loop, with its part file open.
        flow.ProgressChanged += (_, _) =>
        {
            // The guard makes only the first progress report cancel. CancelAsync is not awaited
            // inside the event handler.
            if (!cancelled)
                _ = flow.CancelAsync();
            cancelled = true;
        };
        try
        {
            // The flow starts directly in DownloadingState and returns once it stops, which here
            // is on RetryState.
            await flow.RunAsync<DownloadingState>();
            var retry = Assert.IsType<RetryState>(flow.Current);
            Assert.Equal("Действие отменено", retry.StateMessage);
            // After cancelling, neither the archive nor its part file may be left in the app
            // folder.
            Assert.Empty(Directory.GetFiles(AppFolder, "game.zip*"));
            Assert.False(Directory.Exists(folder));

            // ActAsync runs the current state's action, which for RetryState reruns the install.
            await flow.ActAsync();
            Assert.IsType<ReadyToPlayState>(flow.Current);
            Assert.True(File.Exists(Path.Combine(folder, "gta_sa")));
        }
        finally
        {
            // The count is restored and the separate folder is removed whether or not the test
            // passed.
            await cache.UpdateAsync(c => c.FileCount = count);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }

    [AvaloniaFact]
    public async Task FailedDownload_StopsOnRetry_WhoseActionRunsItAgain()
    {
        var bar = await ReadyAsync();
        var cache = new VerifyCacheService();
        var count = (await cache.GetAsync())!.FileCount;
        var archive = Path.Combine(TestHost.Mirror, "game/game.zip");
        // Renaming the archive keeps the mirror from serving it, so the install's download fails.
        File.Move(archive, archive + ".off");
        try
        {
            await cache.UpdateAsync(c => c.FileCount = 0);
            await bar.RetryUpdateCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is RetryState);
            Assert.Equal(("Произошла ошибка", "ПОВТОРИТЬ"), (bar.MessageStatus, bar.ButtonText));

            // The archive is put back before the retry, so the RetryState action can succeed.
            File.Move(archive + ".off", archive);
            await bar.ButtonActionCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is ReadyToPlayState);
        }
        finally
        {
            // If the test stopped before moving the archive back, it is restored here.
            if (!File.Exists(archive))
                File.Move(archive + ".off", archive);
            await cache.UpdateAsync(c => c.FileCount = count);
        }
    }

    [AvaloniaFact]
    public async Task IntegrityCheck_FindsSameSizeCorruptionThatTheQuickCheckMisses()
    {
        var bar = await ReadyAsync();
        var file = Path.Combine(TestHost.GamePath, "data/weapon.dat");
        var original = File.ReadAllBytes(file);
        try
        {
            // Each byte '5' becomes '6', so "25" turns into "26". The file keeps its length, so a
            // size-based check still sees it as intact.
            File.WriteAllBytes(file, [.. original.Select(b => b == '5' ? (byte)'6' : b)]);
            // The current state object is kept so the wait below can tell a finished re-check,
            // which gives a new ReadyToPlayState, from the old one.
            var quick = bar.LauncherState;
            await bar.RetryConnectionCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is ReadyToPlayState && bar.LauncherState != quick);

            // Unlike the quick check, the integrity check catches the same-size change and asks
            // for an update.
            await App.ViewModel!.StartGameIntegrityCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is NeedUpdateState);
            await bar.ButtonActionCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar.LauncherState is ReadyToPlayState);
            Assert.Equal(original, File.ReadAllBytes(file));
        }
        finally
        {
            File.WriteAllBytes(file, original);
        }
    }

    [AvaloniaFact]
    public async Task RestoreGame_AfterConfirm_ReturnsTheFolderToAFreshInstall()
    {
        var bar = await ReadyAsync();
        var extra = Path.Combine(TestHost.GamePath, "modloader/extra/extra.asi");
        var removed = Path.Combine(TestHost.GamePath, "data/main.scm");
        var thirdParty = Path.Combine(TestHost.GamePath, "thirdparty.txt");
        var thirdPartyFolder = Path.Combine(TestHost.GamePath, "thirdparty");
        // The setup adds a mod file, third-party files and a folder, and deletes a game file, so
        // the restore has something to undo.
        Directory.CreateDirectory(Path.GetDirectoryName(extra)!);
        Directory.CreateDirectory(thirdPartyFolder);
        File.WriteAllText(extra, "extra");
        File.WriteAllText(thirdParty, "third party");
        File.WriteAllText(Path.Combine(thirdPartyFolder, "file.txt"), "third party");
        File.Delete(removed);
        var mods = new InstalledModsStore();
        // Registering a mod named "extra" gives the restore a record it must clear.
        await mods.SaveAsync(new() { Manifest = new() { Id = "extra" } });

        // The command is started without awaiting it, because it waits on a confirmation dialog
        // that AnswerAsync then answers with Yes.
        var restore = App.ViewModel!.RestoreGameCommand.ExecuteAsync(null);
        Assert.Contains("восстановлению игры", await TestHost.AnswerAsync(MessageDialogButton.Yes));
        await restore;
        await TestHost.Until(() => bar.LauncherState is ReadyToPlayState);

        // A restore removes everything that a fresh install does not contain.
        Assert.False(File.Exists(extra) || File.Exists(thirdParty) || Directory.Exists(thirdPartyFolder));
        Assert.Empty(await mods.GetAllAsync());
        Assert.True(File.Exists(removed));
        // The modloader.ini is expected back as part of the fresh install.
        Assert.True(File.Exists(Path.Combine(TestHost.GamePath, "modloader/modloader.ini")));
    }

    [AvaloniaTheory]
    [InlineData(true, "У вас последняя версия.")]
    [InlineData(false, "Проверка станет доступна после установки игры.")]
    public async Task CheckForUpdates_WithoutNewerVersion_ReportsItsStatus(bool isInstalled, string status)
    {
        // A running check is shared, so the one the ready state starts must end before the files change.
        await (await ReadyAsync()).CheckForUpdatesAsync();
        var cache = new VerifyCacheService();
        var count = (await cache.GetAsync())!.FileCount;
        try
        {
            // A zero count makes the launcher see the game as not installed, which gives the
            // second status.
            if (!isInstalled)
                await cache.UpdateAsync(c => c.FileCount = 0);
            await App.ViewModel!.CheckForUpdatesCommand.ExecuteAsync(null);
            // StartsWith is used because the status may carry more text after this prefix.
            Assert.StartsWith(status, App.ViewModel.UpdateStatus);
        }
        finally
        {
            await cache.UpdateAsync(c => c.FileCount = count);
        }
    }

    [AvaloniaFact]
    public async Task CheckForUpdates_NewerVersion_DeclinedKeepsIt_AcceptedStartsTheUpdater()
    {
        var bar = await ReadyAsync();
        await bar.CheckForUpdatesAsync();
        var vm = App.ViewModel!;
        var versionFile = Path.Combine(TestHost.Mirror, "launcher/version.json");
        var current = File.ReadAllText(versionFile);
        // The mirror now announces a newer launcher version, so the check opens an update dialog.
        TestHost.WriteMirrorFile("launcher/version.json",
            """{"version":"1.0.3","kind":1,"message":"Доступно обновление лаунчера.","messages":{"1.0.3":"Версия 1.0.3"}}""");
        try
        {
            // The command waits for the dialog to close, so it is awaited only after the dialog
            // has been answered.
            var check = vm.CheckForUpdatesCommand.ExecuteAsync(null);
            var dialog = await TestHost.DialogAsync<UpdateDialogViewModel>();
            Assert.Equal(("Доступно обновление лаунчера.", "Версия 1.0.3"), (dialog.UpdateMessage, dialog.UpdateDescription));
            // Closing the dialog declines the update, and the status still reports that an update
            // is available.
            dialog.CloseCommand.Execute(null);
            await check;
            Assert.StartsWith("Доступно обновление.", vm.UpdateStatus);

            check = vm.CheckForUpdatesCommand.ExecuteAsync(null);
            (await TestHost.DialogAsync<UpdateDialogViewModel>()).AcceptCommand.Execute(null);
            await check;
            Assert.Equal("Устанавливаем обновление…", vm.UpdateStatus);
            Assert.True(vm.IsUpdating);
            Assert.False(bar.IsCancelAvailable);
            var args = Path.Combine(AppFolder, "updater/updater.args");
            // The updater's argument file appears only once the accepted update has started. Its
            // last line must begin with this process's path.
            await TestHost.Until(() => File.Exists(args));
            Assert.Equal($"{Environment.ProcessPath} 1", File.ReadLines(args).Last());
        }
        finally
        {
            File.WriteAllText(versionFile, current);
            // Clearing IsUpdating and re-checking brings back an online ReadyToPlayState with
            // cancel available, which later tests rely on.
            vm.IsUpdating = false;
            await bar.RetryConnectionCommand.ExecuteAsync(null);
            await TestHost.Until(() => bar is { LauncherState: ReadyToPlayState, IsCancelAvailable: true });
        }
    }

    [Theory]
    [InlineData("1.0.1", UpdateKind.Launcher)]
    [InlineData(MainViewModel.CurrentVersion, UpdateKind.None)]
    [InlineData("1.0.10", UpdateKind.None)]
    [InlineData("dev", UpdateKind.None)]
    [InlineData(null, UpdateKind.None)]
    public async Task IsNeedUpdate_OnlyAnOlderRunningVersionGetsTheMirrorsKind(string? running, UpdateKind kind)
    {
        // The mirror publishes MainViewModel.CurrentVersion. The handler returns that version with
        // Launcher only for "1.0.1", and with None for an equal version, "1.0.10", "dev" or null.
        var handler = new UpdateHandler(new HttpClient(), NullLogger<UpdateHandler>.Instance);
        Assert.Equal((MainViewModel.CurrentVersion, kind), await handler.IsNeedUpdate(running));
    }

    /// <summary>
    /// Every test starts from the online ReadyToPlayState, so the game is already installed and
    /// checked.
    /// </summary>
    private static async Task<LaunchBarViewModel> ReadyAsync() => (await TestHost.HomeAsync()).LaunchBar;
}
