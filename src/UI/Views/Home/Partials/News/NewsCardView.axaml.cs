/*
 * Keeps the cover's height proportional to the card's width, recomputing it each time the
 * control's width changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.News;

public partial class NewsCardView : UserControl
{
    private const double CoverAspectRatio = 0.48;

    public NewsCardView()
    {
        InitializeComponent();
        SizeChanged += OnSizeChanged;
    }

    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Height-only changes are ignored; for example, a width of 500 gives a cover height of
        // 240.
        if (e.WidthChanged)
            Cover.Height = Math.Round(e.NewSize.Width * CoverAspectRatio);
    }
}
