/*
 * Drives a paged news strip: the list of items is cut into pages of PageSize items, and PageItems
 * holds the slice for PageIndex. The constructor shows loading placeholders right away and
 * registers LoadNews as an init task. When LoadNews finishes, it replaces the placeholders on the
 * UI thread. ApplyNews, UpdateLayout and the page commands all go through RebuildPages and then
 * ShowPage, so Pages always matches the current item count and page size before a page is chosen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using EVLAREL.ZenneVel.Models;
using EVLAREL.ZenneVel.Services.Initializer.Interfaces;
using EVLAREL.ZenneVel.Services.News.Interfaces;
using EVLAREL.ZenneVel.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Avalonia.Threading;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.News;

public partial class NewsViewModel : ViewModelBase
{
    public const int DefaultPageSize = 3;

    public const int WidePageSize = 4;

    public const int NarrowPageSize = 2;

    /// <summary>
    /// Equal to DefaultPageSize, so the placeholders fill exactly one page.
    /// </summary>
    private const int PlaceholderCount = DefaultPageSize;

    private readonly INewsService _newsService;
    private readonly ILogger<NewsViewModel> _logger;
    private List<NewsItemModel> _news = new();

    [ObservableProperty]
    public partial IReadOnlyList<NewsItemModel> PageItems { get; private set; } = Array.Empty<NewsItemModel>();

    [ObservableProperty]
    public partial IReadOnlyList<NewsPageIndicator> Pages { get; private set; } = Array.Empty<NewsPageIndicator>();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(PreviousPageCommand), nameof(NextPageCommand))]
    public partial int PageIndex { get; private set; }

    /// <summary>
    /// Starts at PlaceholderCount (3) so the first RebuildPages in the constructor has a non-zero
    /// divisor.
    /// </summary>
    [ObservableProperty]
    public partial int PageSize { get; private set; } = PlaceholderCount;

    public bool HasSeveralPages => Pages.Count > 1;

    public NewsViewModel(
        IInitializationService initializationService,
        INewsService newsService,
        ILogger<NewsViewModel> logger)
    {
        _newsService = newsService;
        _logger = logger;
        ApplyNews(CreatePlaceholders());
        initializationService.AddInitTask(_ => LoadNews());
    }

    /// <summary>
    /// Keeps the first visible item on screen. For example, page 2 at size 3 starts at item 6;
    /// switching to size 4 gives 6 / 4 = page 1, which shows items 4 to 7. pageSize must be
    /// positive, because it is used as a divisor.
    /// </summary>
    public void UpdateLayout(int pageSize)
    {
        if (pageSize == PageSize) return;
        var firstItemIndex = PageIndex * PageSize;
        PageSize = pageSize;
        RebuildPages();
        ShowPage(firstItemIndex / PageSize);
    }

    [RelayCommand]
    private void OpenNews(NewsItemModel? news)
    {
        // The item's Slug is used as the link. Only absolute http or https URIs are passed to the
        // shell.
        var link = news?.Slug;
        if (string.IsNullOrEmpty(link)) return;
        if (!Uri.TryCreate(link, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            return;
        }
        Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
    }

    [RelayCommand(CanExecute = nameof(CanGoPrevious))]
    private void PreviousPage() => ShowPage(PageIndex - 1);

    [RelayCommand(CanExecute = nameof(CanGoNext))]
    private void NextPage() => ShowPage(PageIndex + 1);

    private bool CanGoPrevious() => PageIndex > 0;

    private bool CanGoNext() => PageIndex < Pages.Count - 1;

    private async Task LoadNews()
    {
        try
        {
            var items = (await _newsService.GetNewsItems()).ToList();
            // ApplyNews changes bound properties, so it runs on the UI thread. If loading fails,
            // the error is logged and the placeholders stay.
            await Dispatcher.UIThread.InvokeAsync(() => ApplyNews(items));
        }
        catch (Exception ex)
        {
            _logger.LogError("Не удалось загрузить новости: {Message}", ex.Message);
        }
    }

    private void ApplyNews(IReadOnlyList<NewsItemModel> items)
    {
        _news = items.ToList();
        RebuildPages();
        ShowPage(0);
    }

    private void RebuildPages()
    {
        // Rounds up so a partial last page counts: 7 items at size 3 give 3 pages.
        var pageCount = (int)Math.Ceiling((double)_news.Count / PageSize);
        Pages = Enumerable.Range(0, pageCount).Select(i => new NewsPageIndicator(i)).ToList();
        // HasSeveralPages is computed from Pages, so it needs its own change notification.
        OnPropertyChanged(nameof(HasSeveralPages));
    }

    private void ShowPage(int index)
    {
        // With no items there are no pages, and Math.Clamp would throw for a max of -1, so this
        // case is handled separately.
        if (Pages.Count == 0)
        {
            PageIndex = 0;
            PageItems = Array.Empty<NewsItemModel>();
            NextPageCommand.NotifyCanExecuteChanged();
            return;
        }
        PageIndex = Math.Clamp(index, 0, Pages.Count - 1);
        PageItems = _news.Skip(PageIndex * PageSize).Take(PageSize).ToList();
        // Marks exactly one indicator as current.
        foreach (var page in Pages) page.IsCurrent = page.Index == PageIndex;
        PreviousPageCommand.NotifyCanExecuteChanged();
        NextPageCommand.NotifyCanExecuteChanged();
    }

    private static List<NewsItemModel> CreatePlaceholders() =>
        Enumerable.Range(0, PlaceholderCount)
            .Select(_ => new NewsItemModel("Загружается...", string.Empty, string.Empty, false))
            .ToList();
}

public partial class NewsPageIndicator : ObservableObject
{
    public NewsPageIndicator(int index)
    {
        Index = index;
    }

    public int Index { get; }

    /// <summary>
    /// Set by ShowPage whenever the shown page changes.
    /// </summary>
    [ObservableProperty]
    public partial bool IsCurrent { get; set; }
}
