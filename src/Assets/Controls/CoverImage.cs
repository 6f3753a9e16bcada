/*
 * Draws a bitmap so that it fills the control's whole bounds without distortion, cropping the
 * excess evenly from opposite edges. A change of Source triggers a redraw, and drawing is clipped
 * to the bounds by default.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace EVLAREL.ZenneVel.Assets.Controls;

public class CoverImage : Control
{
    public static readonly StyledProperty<Bitmap?> SourceProperty = AvaloniaProperty.Register<CoverImage, Bitmap?>(nameof(Source));

    static CoverImage()
    {
        AffectsRender<CoverImage>(SourceProperty);
        ClipToBoundsProperty.OverrideDefaultValue<CoverImage>(true);
    }

    public Bitmap? Source
    {
        get => GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    /// <summary>
    /// Asks for zero size, so the parent's layout alone decides the control's size and the bitmap
    /// never drives layout.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        return default;
    }

    public override void Render(DrawingContext context)
    {
        var source = Source;
        var targetRect = new Rect(Bounds.Size);

        // A null source, empty bounds or a zero-size bitmap draws nothing.
        if (source is null || targetRect.Width <= 0 || targetRect.Height <= 0)
        {
            return;
        }

        var sourceSize = source.Size;
        if (sourceSize.Width <= 0 || sourceSize.Height <= 0)
        {
            return;
        }

        // The larger ratio makes the image cover both axes. Example: bounds 200x100 and a 400x400
        // bitmap give scale 0.5, a visible region of 400x200, and a source rect starting at (0,
        // 100).
        var scale = Math.Max(targetRect.Width / sourceSize.Width, targetRect.Height / sourceSize.Height);
        var visibleWidth = targetRect.Width / scale;
        var visibleHeight = targetRect.Height / scale;

        var sourceRect = new Rect(
            (sourceSize.Width - visibleWidth) / 2,
            (sourceSize.Height - visibleHeight) / 2,
            visibleWidth,
            visibleHeight);

        context.DrawImage(source, sourceRect, targetRect);
    }
}
