/*
 * Turns text into a nullable Int32 and back, treating null or empty text as no value in both
 * directions.
 */
using System;
using System.Windows.Data;

namespace sydeTro.RevitPlugin.MVVM.Converters
{
    [ValueConversion(typeof(string), typeof(Int32?))]
    public class StringToNullableIntConverter : IValueConverter
    {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null) return null;
        string str = value.ToString();
        if (string.IsNullOrEmpty(str)) return null;

        // TryParse ignores the culture argument and uses default integer rules, so " 12 " parses
        // to 12 while "12a" fails and throws.
        if (Int32.TryParse(str, out int result)) return result;
        else throw new Exception("Invalid format");

    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // A null number shows as an empty string, which Convert maps back to null.
        if(value == null) return string.Empty;

        return value.ToString();
    }
}
}
