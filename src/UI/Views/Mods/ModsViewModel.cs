/*
 * Exposes a modifications page view model to the mods view and starts that page's loading when the
 * view attaches.
 */
using EVLAREL.ZenneVel.UI.Views.Mods.Partials.ModificationsPage;
using EVLAREL.ZenneVel.ViewModels;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.UI.Views.Mods;

public class ModsViewModel : ViewModelBase
{
    private readonly ILogger<ModsViewModel> _logger;

    public ModsViewModel(ModificationsPageViewModel page, ILogger<ModsViewModel> logger)
    {
        _logger = logger;
        Page = page;
    }

    public ModificationsPageViewModel Page { get; }

    public void OnAttached()
    {
        // The task is discarded, so the caller is not blocked, and a failure shows up only through
        // LoadAsync's catch and log.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            await Page.OnAttached();
        }
        catch (Exception exception)
        {
            _logger.LogError("Не удалось загрузить список модификаций: {Message}", exception.Message);
        }
    }
}
