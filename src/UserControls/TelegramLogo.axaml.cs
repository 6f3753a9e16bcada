/*
 * Code-behind that only loads this Avalonia user control's markup at construction.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UserControls;

public partial class TelegramLogo : UserControl
{
    public TelegramLogo()
    {
        InitializeComponent();
    }
}
