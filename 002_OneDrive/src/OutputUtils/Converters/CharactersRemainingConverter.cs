/*
 * Turns bound text into how many characters remain under a limit passed as the converter
 * parameter, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace OutputUtils.Converters
{
    class CharactersRemainingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value.ToString();
            // The parameter must be a boxed int; with 100 and "hello" this gives 95, and it goes
            // negative once the text is longer than the limit.
            return (int)parameter - str.Length;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
