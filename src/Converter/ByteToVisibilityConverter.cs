/*
 * Maps a bound byte to a Visibility: hidden for 0x00 and 0xFF, visible for any other value;
 * converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace FS20MST2.Converter
{
    public class ByteToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws InvalidCastException unless value is a boxed byte.
            byte byteValue = (byte)value;
            if (byteValue == 0xFF || byteValue == 0x00)
                return Visibility.Hidden;

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { 
            throw new NotSupportedException();
        }
    }
}
