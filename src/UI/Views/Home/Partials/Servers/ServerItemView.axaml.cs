using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.Servers;

public partial class ServerItemView : UserControl
{
    /// <summary>
    /// Row visuals for offline state come from the Grid.unavailable class bound to !IsAvailable.
    /// </summary>
    public ServerItemView()
    {
        InitializeComponent();
    }
}
