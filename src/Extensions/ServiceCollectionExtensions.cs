/*
 * Registers the launcher's services, view models, launcher-flow states, dialog and tray handlers,
 * analytics and logging with the dependency injection container in one call. It must run before
 * the provider is built, since a built provider does not see later registrations. Singletons are
 * shared by every consumer for the app's lifetime, while transient registrations hand out a new
 * instance on each resolution. The two ISettingsPage registrations forward to concrete singletons
 * so that both lookups reach one object. Ga4Options is built lazily from a factory.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using EVLAREL.ZenneVel.Common.Helpers;
using EVLAREL.ZenneVel.Common.Log;
using EVLAREL.ZenneVel.Services.Downloader.Implementations;
using EVLAREL.ZenneVel.Services.Downloader.Interfaces;
using EVLAREL.ZenneVel.Services.GameDeployment.Implementations;
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;
using EVLAREL.ZenneVel.Services.Initializer.Implementations;
using EVLAREL.ZenneVel.Services.Initializer.Interfaces;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations.Factory;
using EVLAREL.ZenneVel.Services.LauncherState.Interfaces.Factory;
using EVLAREL.ZenneVel.Services.Manifest.Implementations;
using EVLAREL.ZenneVel.Services.Manifest.Interfaces;
using EVLAREL.ZenneVel.Services.Modification;
using EVLAREL.ZenneVel.Services.News.Implementations;
using EVLAREL.ZenneVel.Services.News.Interfaces;
using EVLAREL.ZenneVel.Services.Peeker.Implementations;
using EVLAREL.ZenneVel.Services.Peeker.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Implementations;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;
using EVLAREL.ZenneVel.Tools.Handlers.DialogHandler;
using EVLAREL.ZenneVel.Tools.Handlers.TrayHandler;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.UI.Dialogs.Update;
using EVLAREL.ZenneVel.UI.Views.Home;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.News;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Tips;
using EVLAREL.ZenneVel.UI.Views.Mods;
using EVLAREL.ZenneVel.UI.Views.Mods.Partials.ModificationsPage;
using EVLAREL.ZenneVel.UI.Views.Settings;
using EVLAREL.ZenneVel.UI.Views.Settings.Partials;
using EVLAREL.ZenneVel.UI.Views.Settings.Partials.General;
using EVLAREL.ZenneVel.UI.Views.Settings.Partials.Plugins;
using EVLAREL.ZenneVel.UI.Views.Shell.Partials.Rail;
using EVLAREL.ZenneVel.UI.Views.Shell.Partials.TitleBar;
using EVLAREL.ZenneVel.ViewModels;
using EVLAREL.ZenneVel.ViewModels.Dialogs;
using EVLAREL.ZenneVel.Services.Analytics.Implementations;
using EVLAREL.ZenneVel.Services.Analytics.Interfaces;
using EVLAREL.ZenneVel.Services.Analytics.Models;
using EVLAREL.Updater.Core.Implementations;
using EVLAREL.Updater.Core.Interfaces;
using IUserSettingsService = EVLAREL.ZenneVel.Services.UserSettings.Interfaces.IUserSettingsService;
using UserSettingsService = EVLAREL.ZenneVel.Services.UserSettings.Implementations.UserSettingsService;

namespace EVLAREL.ZenneVel.Extensions;

public static class ServiceCollectionExtensions
{
    public static void AddCommonServices(this IServiceCollection services)
    {


        // Services 
        services.AddSingleton<IInitializationService, InitializationService>();
        // Transient, so each consumer resolving INewsService gets its own NewsService.
        services.AddTransient<INewsService, NewsService>();
        services.AddConfiguredHttpClient<IPeekerService, PeekerService>();
        // VerifyCacheService and UserSettingsService are singletons, so any state they hold is
        // shared by every consumer.
        services.AddSingleton<IVerifyCacheService, VerifyCacheService>();
        services.AddSingleton<IUserSettingsService, UserSettingsService>();
        services.AddConfiguredHttpClient<IDownloaderService, DownloaderService>();
        // The game checker, extractor, CEF assets, launcher and driver services are transient:
        // every resolution creates a new instance and nothing is shared between callers.
        services.AddTransient<IGameCheckerService, GameCheckerService>();
        services.AddTransient<IGameExtractorService, GameExtractorService>();
        services.AddTransient<ICefAssetsService, CefAssetsService>();
        services.AddTransient<IGameLauncherService, GameLauncherService>();
        services.AddTransient<IGameDriverService, GameDriverService>();
        
        // ----> Updater Core <----
        services.AddConfiguredHttpClient<IUpdateHandler, UpdateHandler>();
        services.AddConfiguredHttpClient<IManifestService, ManifestService>();
        services.AddModificationService();

        // ViewModels
        services.AddSingleton<MainViewModel>();
        
        // The shell, home, settings and mods view models are singletons, so every resolution
        // returns one instance and its state lasts for the app's lifetime.
        services.AddSingleton<RailViewModel>();
        services.AddSingleton<TitleBarViewModel>();
        
        // Home
        services.AddSingleton<HomeViewModel>();
        services.AddSingleton<TipsViewModel>();
        services.AddSingleton<NewsViewModel>();
        services.AddSingleton<ServersViewModel>();
        services.AddSingleton<LaunchBarViewModel>();
        
        //settings
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<GeneralPageViewModel>();
        services.AddSingleton<PluginsPageViewModel>();
        
        services.AddSingleton<ModificationsPageViewModel>();
        services.AddSingleton<ModsViewModel>();

        
        // Each ISettingsPage entry resolves the concrete singleton instead of constructing a new
        // one. IEnumerable<ISettingsPage> therefore yields the same objects as
        // GeneralPageViewModel and PluginsPageViewModel, in this order, and resolving a single
        // ISettingsPage returns the last one, PluginsPageViewModel.
        services.AddSingleton<ISettingsPage>(sp => sp.GetRequiredService<GeneralPageViewModel>());
        services.AddSingleton<ISettingsPage>(sp => sp.GetRequiredService<PluginsPageViewModel>());

        // Dialog view models are transient, so each resolution gives a fresh instance with no data
        // left from an earlier dialog.
        services.AddTransient<InfoDialogViewModel>();
        services.AddTransient<UpdateDialogViewModel>();
        
        // The flow machinery is singleton: the state factory, transitions, flow and update manager
        // each exist once.
        services.AddSingleton<IStateFactory, StateFactory>();
        services.AddSingleton<LauncherTransitions>();
        services.AddSingleton<LauncherFlow>();
        services.AddSingleton<UpdateManager>();
        
        services.AddSingleton<GameStartManager>();
        services.AddSingleton<ModOperationTracker>();
        
        // Launcher flow
        services.AddTransient<ChooseGameFolderState>();
        // Launcher states are transient, so every resolution returns a new object and no two
        // resolutions share fields. A singleton that receives one through its constructor keeps
        // that one object for the app's lifetime.
        services.AddTransient<DownloadingState>();
        services.AddTransient<ExtractingState>();
        services.AddTransient<CheckingFilesState>();
        services.AddTransient<CheckingGameIntegrityState>();
        services.AddTransient<NeedUpdateState>();
        services.AddTransient<ReadyToPlayState>();
        services.AddTransient<CheckingGameRunningState>();
        services.AddTransient<MonitoringGameState>();
        services.AddTransient<CheckingDriverState>();
        services.AddTransient<CheckFileServerStatusState>();
        services.AddTransient<NoConnectionState>();
        services.AddTransient<RestoreGameState>();
        services.AddTransient<RetryState>();
        
        services.AddSingleton<IDialogHandler, DialogHandler>();
        services.AddSingleton<TrayHandler>();
        services.AddSingleton<DeveloperModeManager>();

        // Analytics
        services.AddSingleton<Ga4Options>(InitializeGa4Options);
        services.AddSingleton<IAnalyticsService, Ga4AnalyticsService>();

        // File logging is added alongside any providers already configured. The filters raise the
        // minimum level for categories starting with these prefixes, so their Information and
        // Debug messages are dropped.
        services.AddLogging(builder =>
        {
            builder.AddProvider(new FileLoggerProvider());
            // Quiet libraries to avoid noisy info logs
            builder.AddFilter("System.Net.Http.HttpClient", LogLevel.Warning);
            builder.AddFilter("Polly", LogLevel.Warning);
        });
    }

    /// <summary>
    /// Builds the analytics options. AppVersion reads App.ViewModel with no null check, so the
    /// first request for Ga4Options must come after App.ViewModel is set.
    /// </summary>
    private static Ga4Options InitializeGa4Options(IServiceProvider provider)
    {
        return new Ga4Options
        {
            MeasurementId = "<GA4_MEASUREMENT_ID>",
            ApiSecret = "<GA4_API_SECRET>",
            AppId = "com.example.gamehub",
            AppName = "Sample Game Hub",
            AppVersion = App.ViewModel.Version
        };
    }
}
