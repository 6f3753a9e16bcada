/*
 * Text block that limits its line count to both MaxFitLines and the number of whole lines that fit
 * in the available height. Whenever that limit or the width cuts the text off, it shows the full
 * text in a tooltip. Each measure pass recomputes the limit and lays the text out through the base
 * class. It then lays the text out again with no line limit to test for trimming.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

namespace EVLAREL.ZenneVel.Assets.Controls;

public class FittingTextBlock : TextBlock
{
    public static readonly StyledProperty<int> MaxFitLinesProperty = AvaloniaProperty.Register<FittingTextBlock, int>(nameof(MaxFitLines), int.MaxValue);
    
    static FittingTextBlock()
    {
        AffectsMeasure<FittingTextBlock>(MaxFitLinesProperty);
    }
    
    public int MaxFitLines
    {
        get => GetValue(MaxFitLinesProperty);
        set => SetValue(MaxFitLinesProperty, value);
    }

    /// <summary>
    /// Picks up the styles that target TextBlock rather than this subclass.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(TextBlock);

    /// <summary>
    /// One tooltip body reused on every pass, with its own fixed font size and unlimited wrapping
    /// that ignore this block's font settings.
    /// </summary>
    private readonly TextBlock _toolTipText = new()
    {
        FontSize = 13,
        FontWeight = FontWeight.Normal,
        LineHeight = double.NaN,
        MaxLines = 0,
        TextWrapping = TextWrapping.Wrap,
        TextTrimming = TextTrimming.None
    };
    
    protected override Size MeasureOverride(Size availableSize)
    {
        var effectiveMaxLines = MaxFitLines;

        // LineHeight is NaN unless set, which fails the > 0 test, so then only MaxFitLines
        // applies. Example: height 50 and LineHeight 20 give 2 lines, and height 10 still gives 1.
        if (!double.IsInfinity(availableSize.Height) && LineHeight > 0)
        {
            effectiveMaxLines = Math.Min(
                effectiveMaxLines,
                Math.Max(1, (int)(availableSize.Height / LineHeight)));
        }

        // MaxLines is set before base.MeasureOverride so the base layout applies the limit just
        // computed.
        SetCurrentValue(MaxLinesProperty, effectiveMaxLines);

        var desired = base.MeasureOverride(availableSize);
        
        if (IsTrimmed(availableSize.Width, effectiveMaxLines))
        {
            _toolTipText.Text = Text;
            SetCurrentValue(ToolTip.TipProperty, _toolTipText);
        }
        else
        {
            SetCurrentValue(ToolTip.TipProperty, null);
        }

        return desired;
    }

    private bool IsTrimmed(double width, int lines)
    {
        if (string.IsNullOrEmpty(Text))
        {
            return false;
        }

        var layout = new TextLayout(
            Text,
            new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
            FontSize,
            null,
            textAlignment: TextAlignment,
            textWrapping: TextWrapping,
            maxWidth: Math.Max(0, width - Padding.Left - Padding.Right),
            maxHeight: double.PositiveInfinity,
            lineHeight: LineHeight,
            letterSpacing: LetterSpacing);

        try
        {
            // The width test catches text that runs past the box when it is not wrapped.
            return layout.TextLines.Count > lines || layout.Width > width;
        }
        finally
        {
            layout.Dispose();
        }
    }
}
