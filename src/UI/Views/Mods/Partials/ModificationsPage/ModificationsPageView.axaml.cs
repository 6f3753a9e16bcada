/*
 * Code-behind for an Avalonia user control whose content comes entirely from markup.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Mods.Partials.ModificationsPage;

public partial class ModificationsPageView : UserControl
{
    public ModificationsPageView()
    {
        // Loads the paired markup; without it the control shows nothing.
        InitializeComponent();
    }
}
