/*
 * Avalonia user control whose constructor loads its XAML-defined content through
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace EVLAREL.ZenneVel.UI.Views.Shell.Partials.TitleBar;

public partial class TitleBarView : UserControl
{
    public TitleBarView()
    {
        InitializeComponent();
    }
}
