/*
 * Inverts a nullable boolean in both binding directions, passing null through so an indeterminate
 * value stays indeterminate.
 */
using System;
using System.Windows.Data;

namespace sydeTro.RevitPlugin.MVVM.Converters
{
    [ValueConversion(typeof(bool?), typeof(bool?))]
    public class BoolNegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The `as` cast also turns any non-bool input into null, so a string bound here yields
            // null rather than an error.
            bool? val = value as bool?;
            if (!val.HasValue) return null;

            return !val.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;

            return !(bool)value;
        }
    }
}
