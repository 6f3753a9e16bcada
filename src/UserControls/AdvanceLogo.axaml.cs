/*
 * Code-behind for a logo user control that only loads its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace EVLAREL.ZenneVel.UserControls;

public partial class AdvanceLogo : UserControl
{
    public AdvanceLogo()
    {
        InitializeComponent();
    }
}
