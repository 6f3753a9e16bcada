/*
 * Avalonia user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Shell.Partials.Rail;

public partial class RailView : UserControl
{
    public RailView()
    {
        // Without this call, the control shows none of its XAML layout.
        InitializeComponent();
    }
}
