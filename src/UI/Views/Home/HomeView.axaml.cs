/*
 * Code-behind for the home screen control, which only loads its markup when constructed.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Home {
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            this.InitializeComponent();
        }
    }
}
