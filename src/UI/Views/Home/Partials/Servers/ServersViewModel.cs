/*
 * Builds the list of game servers shown on the home screen, resolves host names to addresses,
 * polls each server for availability and player counts, and keeps the selected card in step with
 * the saved settings index. Startup runs as an init task. It treats the user as a developer only
 * if a file exists, then adds LOCAL and TEST for developers or otherwise holds TEST aside for
 * developer mode. It then fills the cards, resolves addresses and polls. Toggling developer mode
 * reruns those three steps, and StartMonitoring repeats the poll every minute. ServerItemModels,
 * SelectedServer and TotalOnline are written only inside Dispatcher.UIThread.InvokeAsync.
 */
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Models;
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Services.Initializer.Interfaces;
using EVLAREL.ZenneVel.Services.Peeker.Data;
using EVLAREL.ZenneVel.Services.Peeker.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.ViewModels;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;

public partial class ServersViewModel : ViewModelBase
{
    private const string LocalServerName = "LOCAL";
    private const string LocalServerIp = "127.0.0.1";
    private const int LocalServerPort = 7777;

    private const string TestServerName = "TEST";
    private const string TestServerDefaultIp = "203.0.113.10";
    private const int TestServerDefaultPort = 7777;

    private readonly IPeekerService _peekerService;
    private readonly DeveloperModeManager _developerMode;
    private readonly ILogger<ServersViewModel> _logger;
    /// <summary>
    /// Servers that are always visible. Developers get LOCAL and TEST appended at init. The order
    /// here is the card order, so it is what SelectedServerIndex refers to.
    /// </summary>
    private readonly List<ServerItemModel> _servers;
    /// <summary>
    /// Holds TEST for non-developers, and GetVisibleServers shows it only while developer mode is
    /// on. It stays null for developers, whose TEST entry already sits in _servers.
    /// </summary>
    private ServerItemModel? _testServer;
    /// <summary>
    /// Set by the first StartMonitoring call, so later calls do not start a second polling loop.
    /// </summary>
    private bool _isMonitoringStarted;

    public ServersViewModel(
        IInitializationService initializationService,
        IUserSettingsService userSettingsService,
        IPeekerService peekerService,
        DeveloperModeManager developerMode,
        ILogger<ServersViewModel> logger)
    {
        // Player counts start at 0 and are filled in by UpdateServers.
        _servers =
        [
            new ServerItemModel("BLUE", 0, Color.Parse("#5B8DEF"), "blue.game-servers.example", 7777),
            new ServerItemModel("RED", 0, Color.Parse("#EF4444"), "red.game-servers.example", 7777),
            new ServerItemModel("GREEN", 0, Color.Parse("#22C55E"), "green.game-servers.example", 7777),
            new ServerItemModel("LIME", 0, Color.Parse("#BEF264"), "lime.game-servers.example", 7777),
            new ServerItemModel("CHOCOLATE", 0, Color.Parse("#B8763E"), "chocolate.game-servers.example", 7777),
        ];

        UserSettings = userSettingsService.UserSettings;
        _peekerService = peekerService;
        _developerMode = developerMode;
        _logger = logger;

        // Lets toggling IsEnabled add or drop TEST without a restart.
        _developerMode.PropertyChanged += OnDeveloperModeChanged;

        // Gives the view cards before the init task runs. ApplyServers replaces this collection
        // once the visible list differs.
        ServerItemModels = new ObservableCollection<ServerItemModel>(_servers);

        // Добавляем инициализацию серверов
        initializationService.AddInitTask(_ => InitializeServers());
    }

    [ObservableProperty]
    public partial ObservableCollection<ServerItemModel> ServerItemModels { get; private set; }
    public UserSettings UserSettings { get; }

    [ObservableProperty]
    public partial ServerItemModel? SelectedServer { get; set; }

    [ObservableProperty]
    public partial int TotalOnline { get; private set; }

    private static readonly TimeSpan MonitoringInterval = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Starts an endless thread-pool loop. Each pass recomputes the visible servers, so
    /// developer-mode changes are picked up. Addresses are not re-resolved here; each pass polls
    /// whatever IpAddress already holds.
    /// </summary>
    public void StartMonitoring()
    {
        if (_isMonitoringStarted)
            return;

        _isMonitoringStarted = true;

        _ = Task.Run(async () =>
        {
            while (true)
            {
                await UpdateServers(GetVisibleServers());
                await Task.Delay(MonitoringInterval);
            }
        });
    }

    /// <summary>
    /// The order matters. Cards and the selection appear before any network work, and resolving
    /// must finish first because the poll connects to IpAddress.
    /// </summary>
    private async Task InitializeServers()
    {
        _logger.LogInformation("Initializing servers");

        var paths = new ApplicationPaths();
        var secretFile = paths.GetSecretFilePath();
        // Only the file's existence decides developer status. Its contents only shape the TEST
        // address, port and password.
        var isDeveloper = File.Exists(secretFile);
        var testServerConfig = isDeveloper
            ? ReadTestServerConfig(secretFile)
            : new TestServerConfig(TestServerDefaultIp, TestServerDefaultPort, null);
        var testServer = new ServerItemModel(
            TestServerName,
            0,
            new Color(255, 27, 135, 126),
            testServerConfig.IpAddress,
            testServerConfig.Port,
            testServerConfig.Password);

        if (isDeveloper)
        {
            // LOCAL goes in before TEST, so a developer's list is the five fixed servers followed
            // by LOCAL at index 5 and TEST at index 6.
            _servers.Add(new ServerItemModel(
                LocalServerName,
                0,
                new Color(255, 255, 255, 0),
                LocalServerIp,
                LocalServerPort));
            _servers.Add(testServer);
        }
        else
        {
            _testServer = testServer;
        }

        var servers = GetVisibleServers();

        // 1. Заполняем элементы карточек
        await ApplyServers(servers);

        // 2. Получаем актуальные IP с серверов и обновляем список
        await GetRealServerIps(servers);

        // 3. Проверяем каждый сервер из списка
        await UpdateServers(servers);
    }

    private List<ServerItemModel> GetVisibleServers()
    {
        // Copies _servers so that appending TEST for developer mode never changes the stored list.
        // For example, a non-developer with the mode on gets six entries, with TEST at index 5.
        var servers = new List<ServerItemModel>(_servers);
        if (_developerMode.IsEnabled && _testServer != null)
            servers.Add(_testServer);

        return servers;
    }

    private async Task ApplyServers(List<ServerItemModel> servers)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Compares element by element and rebuilds the bound collection only when membership
            // or order changed. Ordinary polls therefore keep the same collection.
            if (!ServerItemModels.SequenceEqual(servers))
            {
                ServerItemModels = new ObservableCollection<ServerItemModel>(servers);
            }

            // Resets a saved index that no longer fits. For example, TEST selected at index 5 then
            // developer mode off leaves five cards, so index 5 becomes 0.
            if (UserSettings.SelectedServerIndex < 0 || UserSettings.SelectedServerIndex >= ServerItemModels.Count)
                UserSettings.SelectedServerIndex = 0;

            // Setting this runs OnSelectedServerChanged, which writes the same index back.
            SelectedServer = ServerItemModels[UserSettings.SelectedServerIndex];

            // Sums over the visible list only, so TEST counts toward the total only while it is
            // shown.
            TotalOnline = ServerItemModels.Sum(s => s.PlayersCount);
        });
    }

    /// <summary>
    /// Получает IP адреса серверов. Если вместо IP передан домен, то получает адрес через DNS и подставляет его.
    /// </summary>
    private async Task GetRealServerIps(List<ServerItemModel> servers)
    {
        _logger.LogInformation("Получение реальных Ip адресов.");

        // Проверяем все сервера, если вместо ip передан домен, разбираем его
        var tasks = servers.Select(async server =>
        {
            // Literal addresses skip the lookup. Host names are resolved concurrently, each with
            // its own 5-second limit. A null result leaves the host name in place, and the poll
            // still uses it.
            if (IPAddress.TryParse(server.IpAddress, out _))
                return;

            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

            var realIp = await _peekerService.GetIpFromGoogleDns(
                server.IpAddress,
                timeoutCts.Token);

            if (realIp != null)
                server.IpAddress = realIp;
        });

        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Polls every server concurrently with a 10-second limit each. Exceptions are caught per
    /// server and turned into a null result, so one failing server never faults Task.WhenAll or
    /// hides the other results.
    /// </summary>
    private async Task UpdateServers(List<ServerItemModel> servers)
    {
        // Проверяем статус каждого сервера
        var tasks = servers.Select(async server =>
        {
            try
            {
                using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(10));

                var serverInfo = await _peekerService.GetServerOnline(
                        server.IpAddress,
                        server.Port,
                        timeoutCts.Token);

                return (server, serverInfo);
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("Server {Ip} cancelled", server.IpAddress);
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to check server {Ip} : {Message}", server.IpAddress, ex.Message);
            }

            return (server, (ServerInfo?)null);
        });

        // Ждём результаты всех задач
        var results = await Task.WhenAll(tasks);

        // Обновляем свойства серверов на UI-потоке
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            foreach (var (server, serverInfo) in results)
            {
                // An unreachable server shows 0 players. HasPassword keeps its last known value.
                server.IsAvailable = serverInfo != null;

                if (serverInfo == null)
                {
                    server.PlayersCount = 0;
                }
                else
                {
                    server.PlayersCount = serverInfo.PlayersCount;
                    server.HasPassword = serverInfo.HasPassword;
                }
            }
        });

        // Reapplies the same list so TotalOnline is recomputed from the new counts and the
        // selection is rechecked.
        await ApplyServers(servers);
    }

    private void OnDeveloperModeChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Ignores every other property. The rebuild is started and not awaited.
        if (e.PropertyName != nameof(DeveloperModeManager.IsEnabled))
            return;

        _ = RefreshServers();
    }

    private async Task RefreshServers()
    {
        // The task is discarded by its caller, so failures are logged here rather than left
        // unobserved.
        try
        {
            var servers = GetVisibleServers();
            await ApplyServers(servers);
            await GetRealServerIps(servers);
            await UpdateServers(servers);
        }
        catch (Exception ex)
        {
            _logger.LogError("Не удалось перестроить список серверов | {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Reads a line-based key=value file in which later lines override earlier ones. Lines starting
    /// with #, // or ; are skipped. If reading throws, whatever was parsed before the error is
    /// kept. For example, "port=abc" and "port=70000" both leave the previous port.
    /// </summary>
    private TestServerConfig ReadTestServerConfig(string filePath)
    {
        var ip = TestServerDefaultIp;
        var port = TestServerDefaultPort;
        string? password = null;

        try
        {
            foreach (var rawLine in File.ReadLines(filePath))
            {
                var line = rawLine.Trim();
                if (string.IsNullOrWhiteSpace(line) ||
                    line.StartsWith('#') ||
                    line.StartsWith("//", StringComparison.Ordinal) ||
                    line.StartsWith(';'))
                {
                    continue;
                }

                var separatorIndex = line.IndexOf('=');
                // No '=' (index -1) or a leading '=' (index 0) means the line is tried in the
                // legacy colon form instead.
                if (separatorIndex <= 0)
                {
                    if (TryParseLegacyTestServerConfig(line, out var legacyConfig))
                    {
                        ip = legacyConfig.IpAddress;
                        port = legacyConfig.Port;
                        password = legacyConfig.Password;
                    }

                    continue;
                }

                // Splits at the first '=' only, so a value may itself contain '=', for example
                // password=a=b gives "a=b". Keys are case-insensitive.
                var key = line[..separatorIndex].Trim().ToLowerInvariant();
                var value = line[(separatorIndex + 1)..].Trim();
                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                // Unknown keys are ignored.
                switch (key)
                {
                    case "ip":
                    case "test_ip":
                        ip = value;
                        break;
                    case "port":
                    case "test_port":
                        if (TryParsePort(value, out var parsedPort))
                        {
                            port = parsedPort;
                        }

                        break;
                    case "password":
                    case "test_password":
                        password = value;
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Не удалось прочитать {ConfigPath}. Используются настройки TEST по умолчанию. {Message}", filePath, ex.Message);
        }

        return new TestServerConfig(ip, port, password);
    }

    /// <summary>
    /// Parses host:port or host:port:password. The split limit of 3 keeps later colons in the
    /// password, so "host:7777:pw:x" gives the password "pw:x". On failure, config holds the
    /// defaults and false is returned.
    /// </summary>
    private static bool TryParseLegacyTestServerConfig(string line, out TestServerConfig config)
    {
        config = new TestServerConfig(TestServerDefaultIp, TestServerDefaultPort, null);

        var parts = line.Split(':', 3, StringSplitOptions.TrimEntries);
        if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[0]) || !TryParsePort(parts[1], out var port))
        {
            return false;
        }

        // An empty third part means no password rather than an empty one.
        var password = parts.Length == 3 && !string.IsNullOrWhiteSpace(parts[2]) ? parts[2] : null;
        config = new TestServerConfig(parts[0], port, password);
        return true;
    }

    private static bool TryParsePort(string value, out int port)
    {
        port = 0;
        // Accepts 1 through 65535 only, so "0" and "65536" both fail.
        return int.TryParse(value, out port) && port is > 0 and <= 65535;
    }

    /// <summary>
    /// Generated hook for the SelectedServer setter. A null value or a server not in the current
    /// collection leaves the saved index unchanged.
    /// </summary>
    partial void OnSelectedServerChanged(ServerItemModel? value)
    {
        if (value == null)
            return;

        var index = ServerItemModels.IndexOf(value);
        if (index >= 0)
            UserSettings.SelectedServerIndex = index;
    }

    private sealed record TestServerConfig(string IpAddress, int Port, string? Password);
}
