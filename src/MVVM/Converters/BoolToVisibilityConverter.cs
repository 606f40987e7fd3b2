/*
 * Maps a nullable boolean onto one of three Visibility values set per converter instance, for
 * one-way bindings only, since converting back is refused.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace sydeTro.RevitPlugin.MVVM.Converters
{
    [ValueConversion(typeof(bool?), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Each of the three results stays at Visibility.Visible, the enum's zero value, until it
        /// is assigned.
        /// </summary>
        public Visibility TrueResult { get; set; }
        public Visibility FalseResult { get; set; }
        public Visibility NullResult { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? val = value as bool?;
            // Null and any non-bool input both select NullResult.
            if (!val.HasValue)
                return NullResult;
            if (!val.Value)
                return FalseResult;
            return TrueResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
