using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Extensions;
using EVLAREL.ZenneVel.Services.LauncherState.Implementations;
using EVLAREL.ZenneVel.UI.Dialogs.Base;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.UI.Views.Home;
using EVLAREL.ZenneVel.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: AvaloniaTestApplication(typeof(EVLAREL.ZenneVel.Tests.TestHost))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EVLAREL.ZenneVel.Tests;

/// <summary>
/// The launcher as its users run it, headless: a temporary HOME whose app folder points at the
/// stand-ins of stubs/ (mirror with DoH and analytics, LOCAL and TEST game servers), started on
/// 127.0.0.1 for the whole run.
/// </summary>
public static class TestHost
{
    public const int LocalServerPort = 7777;
    public static readonly string Home = Directory.CreateTempSubdirectory("evlarel-tests-").FullName;
    public static readonly string Mirror = Path.Combine(Home, "www");
    public static readonly string GamePath = Path.Combine(Home, "game");
    public static readonly ApplicationPaths Paths = new();
    public static int MirrorPort { get; private set; }
    public static int TestServerPort { get; private set; }

    private static readonly string Stubs = Path.Combine(FindRoot(), "stubs");
    private static readonly List<Process> StandIns = [];
    private static Process? _mirror;

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).WithInterFont();

    [ModuleInitializer]
    internal static void Start()
    {
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => StandIns.ForEach(p => p.Kill(true));

        Python("mirror/make_content.py", "--out", Mirror, "--version", MainViewModel.CurrentVersion).WaitForExit();
        MirrorPort = FreePort(SocketType.Stream, ProtocolType.Tcp);
        StartMirror();
        TestServerPort = FreePort(SocketType.Dgram, ProtocolType.Udp);
        StandIns.Add(Python("servers/samp_responder.py", "--port", $"{LocalServerPort}", "--name", "LOCAL", "--password", "0", "--players", "12"));
        StandIns.Add(Python("servers/samp_responder.py", "--port", $"{TestServerPort}", "--name", "TEST", "--password", "1", "--players", "3"));

        Paths.InitializeFolders().Wait();
        var url = $"http://127.0.0.1:{MirrorPort}";
        File.WriteAllText(Path.Combine(Paths.GetAppFolderPath(), ResourceMirrorUrls.SettingsFileName),
            $$"""{"mirrors":["{{url}}"],"dnsOverHttps":"{{url}}/resolve","analytics":"{{url}}/mp/collect"}""");
        File.WriteAllText(Paths.GetSecretFilePath(), $"test_ip=127.0.0.1\ntest_port={TestServerPort}\n");
        // The player chose an empty game folder earlier: the start installs the game into it.
        File.WriteAllText(Path.Combine(Paths.GetAppFolderPath(), "settings.json"),
            $$"""{"GamePath":"{{GamePath}}","WindowWidth":1000,"WindowHeight":700}""");
        WaitForMirror();
        ResourceMirrorUrls.EnsureLocationAsync(NullLogger.Instance, default).Wait();
    }

    /// <summary>Stops the mirror (the file server goes away) or starts it again.</summary>
    public static void SetMirrorRunning(bool running)
    {
        if (!running)
        {
            _mirror!.Kill(true);
            _mirror.WaitForExit();
            return;
        }

        StartMirror();
        WaitForMirror();
    }

    /// <summary>Writes a file of the mirror's content, e.g. "launcher/version.json".</summary>
    public static void WriteMirrorFile(string path, string text) => File.WriteAllText(Path.Combine(Mirror, path), text);

    /// <summary>
    /// Starts the app as Program does, under a desktop lifetime, once per run, and waits for its
    /// main window. The headless session installs no lifetime and refuses a new one once set up, so
    /// the lifetime goes into its field.
    /// </summary>
    public static async Task<MainViewModel> BootAsync()
    {
        var app = Application.Current!;
        if (app.ApplicationLifetime is null)
        {
            var lifetime = new ClassicDesktopStyleApplicationLifetime();
            // Subscribes the lifetime to window openings, so Windows lists the dialogs.
            lifetime.GetType().GetInterface("ISetupApplicationLifetime")!.GetMethod("BeforeAppInit")!.Invoke(lifetime, null);
            typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
                .SetValue(app, lifetime);
            app.OnFrameworkInitializationCompleted();
        }

        await Until(() => App.MainWindow is { IsVisible: true }, 30);
        return App.ViewModel!;
    }

    /// <summary>The booted app's home page, once its flow has settled online on ReadyToPlayState.</summary>
    public static async Task<HomeViewModel> HomeAsync()
    {
        var home = (HomeViewModel)(await BootAsync()).CurrentView;
        await Until(() => home.LaunchBar.LauncherState is ReadyToPlayState { IsOffline: false }, 60);
        return home;
    }

    /// <summary>A second container, built as App builds its own.</summary>
    public static ServiceProvider Container(Action<IServiceCollection>? configure = null)
    {
        var services = new ServiceCollection();
        services.AddCommonServices();
        configure?.Invoke(services);
        return services.BuildServiceProvider();
    }

    /// <summary>Waits for the dialog of type T to open and returns it.</summary>
    public static async Task<T> DialogAsync<T>() where T : class
    {
        T? dialog = null;
        await Until(() => (dialog = OpenWindows().Select(w => w.DataContext).OfType<T>().LastOrDefault()) != null);
        return dialog!;
    }

    /// <summary>Answers the next message dialog with the button and returns its text.</summary>
    public static async Task<string> AnswerAsync(MessageDialogButton button)
    {
        var dialog = await DialogAsync<MessageDialogViewModel>();
        dialog.AcceptAnswerCommand.Execute(button);
        return dialog.Message;
    }

    public static IEnumerable<Window> OpenWindows() =>
        ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).Windows.Where(w => w.IsVisible);

    /// <summary>Pumps the UI dispatcher until the condition holds; fails after the timeout.</summary>
    public static async Task Until(Func<bool> condition, int seconds = 15)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("The condition did not hold in time.");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    private static void StartMirror() =>
        StandIns.Add(_mirror = Python("mirror/serve.py", "--dir", Mirror, "--port", $"{MirrorPort}", "--log", Path.Combine(Home, "analytics.log")));

    private static void WaitForMirror()
    {
        using var client = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                client.GetStringAsync($"http://127.0.0.1:{MirrorPort}/launcher/version.json").Wait();
                return;
            }
            catch
            {
                Thread.Sleep(50);
            }
        }
    }

    private static Process Python(string script, params string[] args)
    {
        var info = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
        info.ArgumentList.Add(Path.Combine(Stubs, script));
        args.ToList().ForEach(info.ArgumentList.Add);
        return Process.Start(info)!;
    }

    private static int FreePort(SocketType type, ProtocolType protocol)
    {
        using var socket = new Socket(AddressFamily.InterNetwork, type, protocol);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint!).Port;
    }

    private static string FindRoot([CallerFilePath] string path = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path)!, "..", ".."));
}
