/*
 * Avalonia user control whose constructor builds its content from the paired markup.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UserControls;

public partial class RadioLogo : UserControl
{
    public RadioLogo()
    {
        InitializeComponent();
    }
}
