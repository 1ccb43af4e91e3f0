/*
 * Turns a bound Color into a SolidColorBrush for XAML bindings, and converts in one direction
 * only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace FinanceHelper
{
    public class ColorToBrushConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            // A null value gives a null brush, and any other value must be a boxed Color or the
            // cast throws.
            if (value != null)
            {
                
                return new SolidColorBrush((Color)value);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
