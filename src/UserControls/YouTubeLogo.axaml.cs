using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UserControls;

public partial class YouTubeLogo : UserControl
{
    /// <summary>
    /// Placeholder badge drawn in a Viewbox, so it scales to whatever size the parent gives it.
    /// </summary>
    public YouTubeLogo()
    {
        InitializeComponent();
    }
}
