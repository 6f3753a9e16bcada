/*
 * Code-behind for the mods view; its constructor only loads the markup.
 */
using Avalonia;
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Mods;

public partial class ModsView : UserControl
{
    public ModsView()
    {
        InitializeComponent();
    }
}
