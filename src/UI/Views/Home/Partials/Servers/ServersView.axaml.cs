using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;

public partial class ServersView : UserControl
{
    /// <summary>
    /// Layout and bindings come from the XAML; data context must be a ServersViewModel.
    /// </summary>
    public ServersView()
    {
        // Must run first so named parts exist before anything touches them.
        InitializeComponent();
    }
}
