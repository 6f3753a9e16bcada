/*
 * Holds the settings screen's state. It resolves the general and plugins page view models and the
 * developer-mode manager from the service provider, then starts on the general page. It switches
 * pages through a generated command that awaits the new page's OnAttached, and it forwards unlock
 * clicks to the manager.
 */
using System;
using System.Threading.Tasks;
using EVLAREL.ZenneVel.Tools.Managers;
using EVLAREL.ZenneVel.ViewModels;
using EVLAREL.ZenneVel.UI.Views.Settings.Partials;
using EVLAREL.ZenneVel.UI.Views.Settings.Partials.General;
using EVLAREL.ZenneVel.UI.Views.Settings.Partials.Plugins;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace EVLAREL.ZenneVel.UI.Views.Settings
{
    public partial class SettingsViewModel : ViewModelBase
    {
        private readonly DeveloperModeManager _developerMode;

        public SettingsViewModel(IServiceProvider services)
        {
            GeneralPageViewModel = services.GetRequiredService<GeneralPageViewModel>();
            PluginsPageViewModel = services.GetRequiredService<PluginsPageViewModel>();
            _developerMode = services.GetRequiredService<DeveloperModeManager>();

            // The first page is set here without calling OnAttached, unlike pages chosen through
            // SwitchPage.
            SelectedPage = GeneralPageViewModel;
        }

        [ObservableProperty] public required partial ISettingsPage SelectedPage { get; set; }

        public GeneralPageViewModel GeneralPageViewModel { get; }

        public PluginsPageViewModel PluginsPageViewModel { get; }
        
        [RelayCommand]
        private async Task SwitchPage(ISettingsPage page)
        {
            // SelectedPage changes before OnAttached is awaited, so the new page is shown while
            // attaching runs and stays selected even if attaching throws.
            SelectedPage = page;
            await page.OnAttached();
        }
        
        public Task RegisterDeveloperModeClick()
        {
            // Returns the manager's task so that callers can await the handling of the unlock
            // click.
            return _developerMode.RegisterUnlockClick();
        }
    }
}
