/*
 * Shows a splash window, builds the dependency-injection container and registers startup tasks
 * with the initialization service: folder setup, settings load, mirror location, analytics and
 * tray. It then awaits all of them before building the main window. Once initialization succeeds,
 * it ensures installation, sets up UI sounds, restores window state and saves settings. Finally it
 * swaps the splash for the main window and closes the splash with a fade. The static MainWindow
 * and ViewModel are published for other code once setup reaches them.
 */
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Extensions;
using EVLAREL.ZenneVel.Services.Analytics.Interfaces;
using EVLAREL.ZenneVel.Services.Initializer.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;
using EVLAREL.ZenneVel.Tools.Handlers.TrayHandler;
using EVLAREL.ZenneVel.Tools.Helpers;
using EVLAREL.ZenneVel.Tools.Anim;
using EVLAREL.ZenneVel.Tools.Helpers.UI;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.ViewModels;
using EVLAREL.ZenneVel.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel;

public class App : Application
{
    /// <summary>
    /// Assigned only in the desktop branch of OnFrameworkInitializationCompleted and disposed there
    /// once initialization ends.
    /// </summary>
    private IInitializationService _initializationService = null!;

    /// <summary>
    /// Stays null until the main window is built after initialization succeeds.
    /// </summary>
    public static Window? MainWindow { get; private set; }

    public static MainViewModel? ViewModel { get; private set; }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override async void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var splashScreen = new SplashScreenWindow();
            // The splash stands as the lifetime's main window until the real one replaces it
            // further down.
            desktop.MainWindow = splashScreen;
            splashScreen.Show();

            // Awaiting an empty UI-thread job lets work already queued on the dispatcher run
            // before the heavier setup below.
            await Dispatcher.UIThread.InvokeAsync(() => { });

            var services = new ServiceCollection();
            services.AddCommonServices();

            var provider = services.BuildServiceProvider();

            _initializationService = provider.GetRequiredService<IInitializationService>();
            var userSettingsService = provider.GetRequiredService<IUserSettingsService>();
            var logger = provider.GetRequiredService<ILogger<App>>();
            var appPaths = new ApplicationPaths();

            // Tasks are only registered here; none is awaited until WaitForInitializationAsync.
            _initializationService.AddInitTask(_ =>
                appPaths.InitializeFolders());

            _initializationService.AddInitTask(_ => userSettingsService.LoadSettings());

            _initializationService.AddInitTask(ct =>
                ResourceMirrorUrls.EnsureLocationAsync(logger, ct));

            ViewModel = provider.GetRequiredService<MainViewModel>();

            var trayHandler = provider.GetRequiredService<TrayHandler>();

            var analytics = provider.GetRequiredService<IAnalyticsService>();

            _initializationService.AddInitTask(_ =>
            {
                // UserSettings is read when the task runs, not at registration; the
                // null-conditional passes null if no settings object exists.
                analytics.SetUserId(userSettingsService.UserSettings?.NickName);
                return analytics.InitializeAsync();
            });

            _initializationService.AddInitTask(_ => trayHandler.Initialize());

            try
            {
                await _initializationService.WaitForInitializationAsync();
            }
            catch
            {
                _initializationService.CancelPendingTasks();
                splashScreen.Close();
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the service must not be used after this
                // block.
                _initializationService.Dispose();
            }

            SelfInstaller.EnsureInstalled(
                provider.GetRequiredService<IVerifyCacheService>(),
                logger);

            UiSoundPlayer.Initialize(userSettingsService.UserSettings,
                message => logger.LogError(message));

            var mainWindow = new MainWindow { DataContext = ViewModel };
            mainWindow.RestoreWindowState(userSettingsService.UserSettings);

            MainWindow = mainWindow;
            desktop.MainWindow = MainWindow;


            // Exceptions from EndSession are swallowed so they cannot disturb shutdown.
            desktop.Exit += (_, _) =>
            {
                try
                {
                    provider.GetRequiredService<IAnalyticsService>().EndSession();
                }
                catch
                {
                }
            };
            await userSettingsService.SaveSettings();

            MainWindow.Show();
            WindowFocusHelper.BringToFront(MainWindow);
            
            // The splash closes only after the main window is shown, so a window is always
            // visible.
            await splashScreen.CloseWithFadeAsync();
        }

        // Non-desktop lifetimes skip all of the setup above and reach only this call.
        base.OnFrameworkInitializationCompleted();
        
        SkeletonAnimation.Initialize();
    }
}
