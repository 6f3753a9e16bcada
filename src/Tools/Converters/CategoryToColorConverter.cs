/*
 * Two binding converters: one picks a theme brush by whether the bound value's text matches the
 * converter parameter, the other tests whether the bound value's runtime type is exactly a given
 * Type.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace EVLAREL.ZenneVel.Tools.Converters
{
    public class CategoryToColorConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var app = Application.Current;

            if (value != null)
            {
                // The match compares ToString output, so an enum value matches a parameter string
                // holding the same name; a null value never matches and gets the fallback brush.
                if (value.ToString() == parameter?.ToString())
                {
                    // Resources are looked up on each call against the current theme variant, so a
                    // theme switch shows on the next conversion; the resource value is turned into
                    // text and parsed back into a Color.
                    app!.TryGetResource("DefaultAccent", app.ActualThemeVariant, out var accent);
                    return new SolidColorBrush(Color.Parse(accent!.ToString()!));
                }
            }
            app!.TryGetResource("MediumLowColor", app.ActualThemeVariant, out var mediumLow);
            return new SolidColorBrush(Color.Parse(mediumLow!.ToString()!));
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class EqualsTypeConverter : IValueConverter
    {
        /// <summary>
        /// Shared instances for use from XAML; the two differ only in Not, which inverts the
        /// result.
        /// </summary>
        public static IValueConverter Equal { get; } = new EqualsTypeConverter { Not = false };
        public static IValueConverter NotEqual { get; } = new EqualsTypeConverter { Not = true };

        private bool Not { get; set; }

        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A null value or a parameter that is not a Type yields false from both instances,
            // NotEqual included.
            if (value is null || parameter is not Type type)
                return false;

            // Exact type equality: a value whose type derives from the parameter type gives false
            // for Equal and true for NotEqual.
            var equals = value.GetType() == type;
            return Not ? !equals : equals;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return AvaloniaProperty.UnsetValue;
        }
    }
}
