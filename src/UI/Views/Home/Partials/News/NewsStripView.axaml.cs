/*
 * Picks how many news cards each carousel page holds from the control's new width on every resize,
 * passing the choice to the view model.
 */
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.News;

public partial class NewsStripView : UserControl
{
    // Breakpoints (in stage px) at which the carousel shows more cards per page.
    private const double NarrowWidth = 560;
    private const double WideWidth = 1000;

    public NewsStripView()
    {
        InitializeComponent();
    }

    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Resizes that arrive before a NewsViewModel is the DataContext are ignored.
        if (DataContext is not NewsViewModel vm) return;
        double w = e.NewSize.Width;
        // For example, a width of 700 lies between 560 and 1000, so DefaultPageSize applies;
        // exactly 560 also gets DefaultPageSize, and 1000 or more gets WidePageSize.
        vm.UpdateLayout(w < NarrowWidth
            ? NewsViewModel.NarrowPageSize
            : (w < WideWidth ? NewsViewModel.DefaultPageSize : NewsViewModel.WidePageSize));
    }
}
