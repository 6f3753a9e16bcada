/*
 * Settings control code-behind that passes each tap on its title to the bound view model's
 * RegisterDeveloperModeClick and awaits it.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;

namespace EVLAREL.ZenneVel.UI.Views.Settings;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }

    private async void OnTitleTapped(object? sender, TappedEventArgs e)
    {
        // Taps do nothing while DataContext is null or is not a SettingsViewModel.
        if (DataContext is SettingsViewModel vm)
        {
            await vm.RegisterDeveloperModeClick();
        }
    }
}
