/*
 * A Button that adds an Icon control as an Avalonia styled property, so styles and bindings can
 * set it.
 */
using Avalonia;
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.Assets.Controls;

public class IconButton : Button
{
    /// <summary>
    /// Registered with no default, so Icon is null until set.
    /// </summary>
    public static readonly StyledProperty<Control> IconProperty =
        AvaloniaProperty.Register<IconButton, Control>(nameof(Icon));

    public Control Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
