/*
 * Backs the plugins settings page by exposing the user settings taken from the settings service
 * and offering a command that, once the user confirms, deletes the plugins folder's cef/cache
 * directory and reports the result in message dialogs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Models.Settings;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using EVLAREL.ZenneVel.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EVLAREL.ZenneVel.UI.Views.Settings.Partials.Plugins;

public partial class PluginsPageViewModel : ViewModelBase, ISettingsPage
{
    [ObservableProperty] public partial UserSettings UserSettings { get; private set; }
    private ApplicationPaths _appPaths;
    
    public PluginsPageViewModel(IUserSettingsService userSettingsService)
    {
        Title = "Плагины";
        UserSettings = userSettingsService.UserSettings;
        
        _appPaths = new ApplicationPaths();
    }

    public string Title { get; }

    public Task OnAttached()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The toolkit generates a ClearCefCacheCommand from this method for the view to bind.
    /// </summary>
    [RelayCommand]
    private async Task ClearCefCache()
    {
        var confirmed = await MessageDialogViewModel.ShowConfirmDelete("Вы уверены, что хотите очистить кэш Улучшенные интерфейсы(CEF)?");
        // If the user declines, nothing is deleted and no further dialog appears.
        if (!confirmed)
            return;
        
        var cacheDirectory = Path.Combine(_appPaths.GetPluginsFolderPath(), "cef", "cache");

        if (Directory.Exists(cacheDirectory))
        {
            // A recursive delete removes all contents, and any exception it throws skips the
            // success message.
            Directory.Delete(cacheDirectory, true);
        }
        else
        {
            // A missing folder is reported as an error, so success is shown only after a real
            // deletion.
            await MessageDialogViewModel.ShowError("Папка кэша Улучшенные интерфейсы(CEF) не существует.");
            return;
        }
        
        await MessageDialogViewModel.ShowSuccess("Кэш успешно очищен.");
    }
}
