/*
 * Content host carrying a loading flag for its styles or template; the flag starts true, so
 * content counts as loading until it is cleared.
 */
using Avalonia;
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.Assets.Controls;

public class SkeletonWrapper: ContentControl
{
    public static readonly StyledProperty<bool> IsLoadingProperty =
        AvaloniaProperty.Register<SkeletonWrapper, bool>(nameof(IsLoading), true);

    public bool IsLoading
    {
        get => GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }
}
