/*
 * Templated icon exposing a geometry and a stroke width that defaults to 2. It draws nothing
 * itself, so its look comes entirely from the control template that binds these properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace EVLAREL.ZenneVel.Assets.Controls;

public class StrokeIcon : TemplatedControl
{
    public static readonly StyledProperty<Geometry?> DataProperty = AvaloniaProperty.Register<StrokeIcon, Geometry?>(nameof(Data));
    public static readonly StyledProperty<double> StrokeThicknessProperty = AvaloniaProperty.Register<StrokeIcon, double>(nameof(StrokeThickness), 2);

    public Geometry? Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public double StrokeThickness
    {
        get => GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }
}
