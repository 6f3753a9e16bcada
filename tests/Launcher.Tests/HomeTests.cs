using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using EVLAREL.ZenneVel.Models;
using EVLAREL.ZenneVel.Services.Initializer.Interfaces;
using EVLAREL.ZenneVel.Services.Peeker.Data;
using EVLAREL.ZenneVel.Services.Peeker.Interfaces;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Tips;
using Microsoft.Extensions.DependencyInjection;

namespace EVLAREL.ZenneVel.Tests;

public class HomeTests
{
    [AvaloniaFact]
    public async Task Tips_LoadFromTheAppsFile_WrapAround_AndAdvanceAfterTenSecondsOfUnpausedTicks()
    {
        var tips = (await TestHost.HomeAsync()).Tips;
        var titles = JsonDocument.Parse(File.ReadAllText(SourcePath("src/Assets/Data/tips.json"))).RootElement
            .EnumerateArray().Select(t => t.GetProperty("title").GetString());
        Assert.Equal(titles.Order(), tips.Tips.Select(t => t.Title).Order());
        Assert.All(tips.Tips, t => Assert.NotNull(t.Icon));

        var count = tips.Tips.Count;
        while (tips.CurrentIndex != 0) tips.NextTipCommand.Execute(null);
        Assert.Equal($"01 / {count:00}", tips.Counter);
        tips.PreviousTipCommand.Execute(null);
        Assert.Equal($"{count:00} / {count:00}", tips.Counter);
        tips.NextTipCommand.Execute(null);
        Assert.Same(tips.Tips[0], tips.CurrentTip);

        // The home view started the timer; a 1 ms interval runs its 40 ms ticks quickly.
        var timer = (DispatcherTimer)typeof(TipsViewModel).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(tips)!;
        var ticks = 0;
        EventHandler onTick = (_, _) => ticks++;
        await TestHost.Until(() => timer.IsEnabled);
        timer.Tick += onTick;
        timer.Interval = TimeSpan.FromMilliseconds(1);
        try
        {
            await TestHost.Until(() => tips.Progress >= 0.5);
            tips.IsPaused = true;
            var kept = tips.Progress;
            var pausedAt = ticks;
            await TestHost.Until(() => ticks >= pausedAt + 10);
            Assert.Equal((0, kept), (tips.CurrentIndex, tips.Progress));

            tips.IsPaused = false;
            await TestHost.Until(() => tips.CurrentIndex != 0);
            Assert.Equal(1, tips.CurrentIndex);
            Assert.True(tips.Progress < kept);
        }
        finally
        {
            timer.Tick -= onTick;
            timer.Interval = TimeSpan.FromMilliseconds(40);
            tips.IsPaused = false;
        }
    }

    [AvaloniaFact]
    public async Task News_LoadFromTheMirror_PageKeepingTheFirstVisibleItem_AndOpenOnlyWebLinks()
    {
        var news = (await TestHost.HomeAsync()).News;
        var (size, page) = (news.PageSize, news.PageIndex);
        try
        {
            news.UpdateLayout(3);
            Assert.Equal((2, 0), (news.Pages.Count, news.PageIndex));
            Assert.False(news.PreviousPageCommand.CanExecute(null));
            var titles = JsonDocument.Parse(File.ReadAllText(Path.Combine(TestHost.Mirror, "news/news.json"))).RootElement
                .EnumerateArray().Select(n => n.GetProperty("title").GetString()).ToList();
            Assert.Equal(titles[..3], news.PageItems.Select(n => n.Title));

            news.NextPageCommand.Execute(null);
            Assert.Equal(titles[3..], news.PageItems.Select(n => n.Title));
            Assert.False(news.NextPageCommand.CanExecute(null));
            Assert.True(news.PreviousPageCommand.CanExecute(null));

            // Item 4 was first on screen: at two per page it sits on page 2 (items 3 and 4).
            var first = news.PageItems[0];
            news.UpdateLayout(2);
            Assert.Equal((3, 1), (news.Pages.Count, news.PageIndex));
            Assert.Contains(first, news.PageItems);
            Assert.True(news.Pages[1].IsCurrent);

            Assert.NotNull(await first.Thumbnail);

            // Links that are not absolute http(s) never reach the shell (which would throw here).
            news.OpenNewsCommand.Execute(new NewsItemModel("x", "file:///nonexistent/news", "", true));
            news.OpenNewsCommand.Execute(new NewsItemModel("x", "news/1", "", true));
        }
        finally
        {
            news.UpdateLayout(size);
            while (news.PageIndex > page) news.PreviousPageCommand.Execute(null);
        }
    }

    [AvaloniaFact]
    public async Task Servers_ResolveThroughDoh_ShowTheirOnline_AndRememberTheSelection()
    {
        var servers = (await TestHost.HomeAsync()).Servers;
        var list = servers.ServerItemModels;
        Assert.Equal(["BLUE", "RED", "GREEN", "LIME", "CHOCOLATE", "LOCAL", "TEST"], list.Select(s => s.Name));
        await TestHost.Until(() => list.All(s => s.IsAvailable) && servers.TotalOnline == 6 * 12 + 3);
        Assert.All(list, s => Assert.Equal("127.0.0.1", s.IpAddress));
        Assert.All(list.Take(6), s => Assert.Equal((12, false), (s.PlayersCount, s.HasPassword)));
        Assert.Equal((3, true, TestHost.TestServerPort), (list[6].PlayersCount, list[6].HasPassword, list[6].Port));

        var settings = servers.UserSettings;
        var index = settings.SelectedServerIndex;
        Assert.Same(list[index], servers.SelectedServer);
        try
        {
            servers.SelectedServer = list[6];
            Assert.Equal(6, settings.SelectedServerIndex);
        }
        finally
        {
            servers.SelectedServer = list[index];
        }
    }

    [AvaloniaFact]
    public async Task Servers_WithoutSecretFile_KeepTestAsideUntilDeveloperModeIsOn()
    {
        // Saved index 5 lies outside the five public servers: the first is selected instead.
        var (servers, developer) = await FreshServersAsync(null, selectedIndex: 5);
        Assert.Equal(["BLUE", "RED", "GREEN", "LIME", "CHOCOLATE"], servers.ServerItemModels.Select(s => s.Name));
        Assert.Equal(("BLUE", 0, 5), (servers.SelectedServer?.Name, servers.UserSettings.SelectedServerIndex, servers.TotalOnline));

        developer.IsEnabled = true;
        await TestHost.Until(() => servers.TotalOnline == 6);
        var test = servers.ServerItemModels[5];
        Assert.Equal(("TEST", "203.0.113.10", 7777, null), (test.Name, test.IpAddress, test.Port, test.SavedPassword));
        servers.SelectedServer = test;

        developer.IsEnabled = false;
        await TestHost.Until(() => servers.ServerItemModels.Count == 5);
        Assert.Equal(("BLUE", 0), (servers.SelectedServer?.Name, servers.UserSettings.SelectedServerIndex));
    }

    [AvaloniaTheory]
    [InlineData("IP = 127.0.0.5\nTEST_PORT=7001\nTest_Password=pw", "127.0.0.5", 7001, "pw")]
    [InlineData("test_ip=127.0.0.5\nport=7001\npassword=pw", "127.0.0.5", 7001, "pw")]
    [InlineData("127.0.0.6:7002:pw", "127.0.0.6", 7002, "pw")]
    [InlineData("password=pw\n127.0.0.6:7002", "127.0.0.6", 7002, null)]
    [InlineData("#127.0.0.9:7009\n//127.0.0.9:7009\n;127.0.0.9:7009:pw", "203.0.113.10", 7777, null)]
    [InlineData("port=7003\nport=70000\nport=abc\n127.0.0.7:0", "203.0.113.10", 7003, null)]
    [InlineData("ip=127.0.0.8\npassword=pw\nip=\npassword= ", "127.0.0.8", 7777, "pw")]
    public async Task SecretFile_SetsTheDevelopersTestServer(string secret, string ip, int port, string? password)
    {
        // Saved index 6 is TEST, last after the five public servers and LOCAL.
        var (servers, _) = await FreshServersAsync(secret, selectedIndex: 6);
        var test = servers.SelectedServer!;
        Assert.Equal(("TEST", ip, port, password), (test.Name, test.IpAddress, test.Port, test.SavedPassword));
    }

    [Fact]
    public async Task Peeker_ReadsGameServers_AndAnswersNullForWhatItCannotAsk()
    {
        using var provider = TestHost.Container();
        var peeker = provider.GetRequiredService<IPeekerService>();
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        int closedPort;
        using (var socket = new UdpClient(0)) closedPort = ((System.Net.IPEndPoint)socket.Client.LocalEndPoint!).Port;

        Assert.Equal(new ServerInfo(3, true), await peeker.GetServerOnline("127.0.0.1", TestHost.TestServerPort, cts.Token));
        Assert.Equal(new ServerInfo(12, false), await peeker.GetServerOnline("127.0.0.1", TestHost.LocalServerPort, cts.Token));
        Assert.Null(await peeker.GetServerOnline("localhost", TestHost.LocalServerPort, cts.Token));
        Assert.Null(await peeker.GetServerOnline("127.0.0.1", closedPort, cts.Token));
        Assert.Null(await peeker.GetIpFromGoogleDns("unknown.invalid", cts.Token));
        Assert.False(cts.IsCancellationRequested);
    }

    /// <summary>
    /// A ServersViewModel of its own container, initialized with the given secret file (null: none);
    /// the run's secret file is restored afterwards.
    /// </summary>
    private static async Task<(ServersViewModel, DeveloperModeManager)> FreshServersAsync(string? secret, int selectedIndex)
    {
        var provider = TestHost.Container(s => s.AddSingleton<IPeekerService, NoNetworkPeeker>());
        var servers = provider.GetRequiredService<ServersViewModel>();
        servers.UserSettings.SelectedServerIndex = selectedIndex;

        var path = TestHost.Paths.GetSecretFilePath();
        var saved = File.ReadAllText(path);
        try
        {
            if (secret == null) File.Delete(path);
            else File.WriteAllText(path, secret);
            await provider.GetRequiredService<IInitializationService>().WaitForInitializationAsync();
        }
        finally
        {
            File.WriteAllText(path, saved);
        }

        return (servers, provider.GetRequiredService<DeveloperModeManager>());
    }

    private static string SourcePath(string path, [CallerFilePath] string self = "") =>
        Path.Combine(Path.GetDirectoryName(self)!, "..", "..", path);

    /// <summary>
    /// Resolves nothing and answers every server with one player, sending nothing: TEST's default
    /// address and the secret files' addresses must not be asked.
    /// </summary>
    private sealed class NoNetworkPeeker : IPeekerService
    {
        public Task<string?> GetIpFromGoogleDns(string host, CancellationToken cancellationToken) => Task.FromResult<string?>(null);

        public Task<ServerInfo?> GetServerOnline(string ip, int port, CancellationToken cancellationToken) =>
            Task.FromResult<ServerInfo?>(new ServerInfo(1, false));
    }
}
