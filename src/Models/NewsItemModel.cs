using Avalonia.Media.Imaging;

namespace EVLAREL.ZenneVel.Models;

/// <summary>
/// A news card: its title, the link it opens and its picture.
/// </summary>
public class NewsItemModel(string title, string slug, string thumbnailUrl, bool isLoaded)
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    private Task<Bitmap?>? _thumbnail;

    public string Title { get; } = title;

    /// <summary>The absolute link opened when the card is clicked.</summary>
    public string Slug { get; } = slug;

    /// <summary>False for the placeholders shown while the news load.</summary>
    public bool IsLoaded { get; } = isLoaded;

    /// <summary>The picture, downloaded on first use; null for no URL or a failed download.</summary>
    public Task<Bitmap?> Thumbnail => _thumbnail ??= LoadThumbnail();

    private async Task<Bitmap?> LoadThumbnail()
    {
        if (string.IsNullOrEmpty(thumbnailUrl))
            return null;
        try
        {
            var bytes = await Http.GetByteArrayAsync(thumbnailUrl).ConfigureAwait(false);
            return new Bitmap(new MemoryStream(bytes));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
