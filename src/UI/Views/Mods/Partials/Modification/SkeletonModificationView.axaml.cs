/*
 * A user control whose only code loads its XAML layout when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace EVLAREL.ZenneVel.UI.Views.Mods.Partials.Modification;

public partial class SkeletonModificationView : UserControl
{
    public SkeletonModificationView()
    {
        InitializeComponent();
    }
}
