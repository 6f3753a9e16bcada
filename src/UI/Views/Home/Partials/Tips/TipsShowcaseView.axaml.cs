using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.Tips;

/// <summary>
/// «Шоурум» гейм-тизера: рубрика/счётчик с шибером, крупный заголовок, лид, «Читать дальше»,
/// пагинатор. Стрелки-кнопка «Назад/Вперёд» (командуют ViewModel) и пауза на наведении (IsPaused).
/// Адаптация под размер: узкая колонна (MaxWidth) + этапы свёрнутости (узко → сужается шибер
/// и прячутся рубрика, счётчик и медальон; низко → заголовок/лид и отступы компактнее).
/// </summary>
public partial class TipsShowcaseView : UserControl
{
    /// <summary>
    /// Below this width the "narrow" class hides the category, counter and medallion and shrinks
    /// the progress track to 64. This equals the Body grid's MaxWidth of 620, so decoration goes
    /// once the text column can no longer reach full width.
    /// </summary>
    private const double NarrowWidth = 620;
    private const double CompactHeight = 300;

    public TipsShowcaseView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Rotation starts only while the view is in the visual tree; Stop on unload keeps an offscreen
    /// card from advancing.
    /// </summary>
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        (DataContext as TipsViewModel)?.Start();
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        (DataContext as TipsViewModel)?.Stop();
    }

    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Set adds or removes the class on every resize, so growing back past either threshold
        // restores the full layout.
        Classes.Set("narrow", e.NewSize.Width < NarrowWidth);
        Classes.Set("compact", e.NewSize.Height < CompactHeight);
    }

    private void OnPointerEntered(object? sender, PointerEventArgs e)
    {
        if (DataContext is TipsViewModel vm)
            vm.IsPaused = true;
    }

    private void OnPointerExited(object? sender, PointerEventArgs e)
    {
        if (DataContext is TipsViewModel vm)
            vm.IsPaused = false;
    }
}
