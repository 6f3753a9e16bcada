/*
 * Loads tips from a bundled JSON asset in random order and cycles through them on a 40 ms
 * dispatcher timer, exposing the current tip, counter and progress for binding. The constructor
 * loads the tips and shows the first one. Start begins rotation only when there are two or more
 * tips. Ticks add to the elapsed time unless paused. At ten seconds, or on manual navigation,
 * ShowTip resets progress and wraps the index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EVLAREL.ZenneVel.ViewModels;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.Tips;

public partial class TipsViewModel : ViewModelBase
{
    private const string DefaultIcon = "BulbIcon";

    private static readonly Uri TipsUri = new("avares://evlarel-launcher/Assets/Data/tips.json");
    private static readonly TimeSpan TipDuration = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan TickInterval = TimeSpan.FromMilliseconds(40);

    private readonly DispatcherTimer _timer;
    private TimeSpan _elapsed;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Counter))]
    public partial int CurrentIndex { get; private set; }

    [ObservableProperty]
    public partial double Progress { get; private set; }

    [ObservableProperty]
    private bool isPaused;

    [ObservableProperty]
    public partial TipItem CurrentTip { get; private set; }

    public TipsViewModel(ILogger<TipsViewModel> logger)
    {
        Tips = LoadTips(logger);
        _timer = new DispatcherTimer
        {
            Interval = TickInterval
        };
        _timer.Tick += OnTick;
        ShowTip(0);
    }

    public IReadOnlyList<TipItem> Tips { get; }

    public bool HasSeveralTips => Tips.Count > 1;

    /// <summary>
    /// One-based and zero-padded: index 2 of 5 gives "03 / 05".
    /// </summary>
    public string Counter => $"{CurrentIndex + 1:00} / {Tips.Count:00}";

    public void Start()
    {
        if (HasSeveralTips)
        {
            _timer.Start();
        }
    }

    public void Stop()
    {
        _timer.Stop();
    }

    [RelayCommand]
    private void PreviousTip()
    {
        ShowTip(CurrentIndex - 1);
    }

    [RelayCommand]
    private void NextTip()
    {
        ShowTip(CurrentIndex + 1);
    }

    [RelayCommand]
    private void OpenLink(TipItem tip)
    {
        if (string.IsNullOrEmpty(tip?.Link))
        {
            return;
        }

        // Shell execution opens the link with the system's default handler.
        Process.Start(new ProcessStartInfo(tip.Link) { UseShellExecute = true });
    }

    private void OnTick(object sender, EventArgs e)
    {
        if (IsPaused)
        {
            return;
        }

        _elapsed += TickInterval;
        if (_elapsed >= TipDuration)
        {
            ShowTip(CurrentIndex + 1);
            return;
        }

        // TimeSpan division gives a fraction: 4 s of 10 s sets Progress to 0.4.
        Progress = _elapsed / TipDuration;
    }

    private void ShowTip(int index)
    {
        _elapsed = TimeSpan.Zero;
        Progress = 0;
        // With no tips, CurrentTip keeps its previous value, which is null after a failed load.
        if (Tips.Count == 0)
        {
            return;
        }

        // Double modulo also wraps negatives: with 5 tips, index -1 gives ((-1 % 5) + 5) % 5 = 4,
        // and index 5 gives 0.
        CurrentIndex = ((index % Tips.Count) + Tips.Count) % Tips.Count;
        CurrentTip = Tips[CurrentIndex];
    }

    private static List<TipItem> LoadTips(ILogger logger)
    {
        try
        {
            using var stream = AssetLoader.Open(TipsUri);
            // A JSON null document deserializes to null, which is replaced here by an empty list.
            var entries = JsonSerializer.Deserialize<List<TipEntry>>(stream, JsonSerializerOptions.Web)
                          ?? new List<TipEntry>();
            // Untitled entries are dropped and missing fields get defaults. Unresolved icons fall
            // back to DefaultIcon, and random sort keys shuffle the list once per load.
            return entries
                .Where(entry => !string.IsNullOrWhiteSpace(entry.Title))
                .Select(entry => new TipItem(
                    entry.Category ?? string.Empty,
                    entry.Title,
                    entry.Text ?? string.Empty,
                    FindIcon(entry.Icon) ?? FindIcon(DefaultIcon),
                    entry.Link,
                    entry.LinkText ?? "Подробнее"))
                .OrderBy(_ => Random.Shared.Next())
                .ToList();
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing asset or malformed JSON, is logged and yields an
            // empty list.
            logger.LogError("Не удалось загрузить подсказки: {Message}", ex.Message);
            return new List<TipItem>();
        }
    }

    private static Geometry? FindIcon(string key)
    {
        if (string.IsNullOrEmpty(key) || Application.Current is null)
        {
            return null;
        }

        // Null when the resource is absent or is not a Geometry.
        return Application.Current.TryGetResource(key, out var resource) ? resource as Geometry : null;
    }
    
    private sealed record TipEntry(string Category, string Icon, string Title, string Text, string Link, string LinkText);
}
