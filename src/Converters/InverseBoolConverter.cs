/*
 * Negates a bound boolean for one-way bindings; null yields false, and converting back throws
 * NotSupportedException.
 */
using System.Globalization;

namespace AgenciaVirtualApp.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;

            // Any non-null value that is not a bool throws InvalidCastException.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
