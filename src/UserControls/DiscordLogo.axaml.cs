/*
 * Code-behind for an Avalonia user control; the constructor only loads its markup.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UserControls;

public partial class DiscordLogo : UserControl
{
    public DiscordLogo()
    {
        InitializeComponent();
    }
}
