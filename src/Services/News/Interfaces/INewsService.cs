using EVLAREL.ZenneVel.Models;

namespace EVLAREL.ZenneVel.Services.News.Interfaces;

public interface INewsService
{
    /// <summary>The news from the mirror's news/news.json; throws when they cannot be loaded.</summary>
    Task<IEnumerable<NewsItemModel>> GetNewsItems();
}
