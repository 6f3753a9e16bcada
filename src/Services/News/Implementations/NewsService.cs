using System.Net.Http.Json;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Models;
using EVLAREL.ZenneVel.Services.News.Interfaces;

namespace EVLAREL.ZenneVel.Services.News.Implementations;

public class NewsService(IHttpClientFactory httpClientFactory) : INewsService
{
    public async Task<IEnumerable<NewsItemModel>> GetNewsItems()
    {
        using var client = httpClientFactory.CreateClient();
        client.Timeout = TimeSpan.FromSeconds(30);
        var entries = await client.GetFromJsonAsync<List<NewsEntry>>(ResourceMirrorUrls.Combine("news/news.json")) ?? [];
        // A thumbnail is a path on the mirror unless it is an absolute URL.
        return entries.Select(e => new NewsItemModel(
            e.Title ?? string.Empty,
            e.Slug ?? string.Empty,
            string.IsNullOrEmpty(e.Thumbnail) || e.Thumbnail.Contains("://") ? e.Thumbnail ?? string.Empty : ResourceMirrorUrls.Combine(e.Thumbnail),
            true)).ToList();
    }

    private sealed record NewsEntry(string? Title, string? Slug, string? Thumbnail);
}
