/*
 * Avalonia user control; the constructor only builds its markup-defined content.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UserControls;

public partial class TwitchLogo : UserControl
{
    public TwitchLogo()
    {
        InitializeComponent();
    }
}
