/*
 * Code-behind that only loads the plugins settings page's XAML layout when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace EVLAREL.ZenneVel.UI.Views.Settings.Partials.Plugins;

public partial class PluginsPageView : UserControl
{
    public PluginsPageView()
    {
        InitializeComponent();
    }
}
