/*
 * Holds the four home screen section view models passed to the constructor and exposes them
 * read-only for binding. The RelayCommand attribute generates an asynchronous ViewLoadedCommand
 * from ViewLoaded; that command starts server monitoring, then awaits the launch bar's start.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EVLAREL.ZenneVel.ViewModels;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.News;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;
using EVLAREL.ZenneVel.UI.Views.Home.Partials.Tips;

namespace EVLAREL.ZenneVel.UI.Views.Home
{
    public partial class HomeViewModel : ViewModelBase
    {
        public HomeViewModel(TipsViewModel tips, NewsViewModel news, ServersViewModel servers, LaunchBarViewModel launchBar)
        {
            this.Tips = tips;
            this.News = news;
            this.Servers = servers;
            this.LaunchBar = launchBar;
        }

        public TipsViewModel Tips { get; }
        
        public NewsViewModel News { get; }
        
        public ServersViewModel Servers { get; }
        
        public LaunchBarViewModel LaunchBar { get; }

        [RelayCommand]
        private async Task ViewLoaded()
        {
            // This call is not awaited, so it is made before the launch bar's start is awaited.
            this.Servers.StartMonitoring();
            await this.LaunchBar.StartAsync();
        }
    }
}
