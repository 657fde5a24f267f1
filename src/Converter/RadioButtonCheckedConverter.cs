/*
 * Binds a group of radio buttons to one shared value: a button shows checked when the value equals
 * its ConverterParameter, and checking it writes that parameter back.
 */
using System;
using System.Windows.Data;

namespace Quadato.Converter {
    public class RadioButtonCheckedConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value == null) return false;
            return value.Equals(parameter);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value == null) return Binding.DoNothing;
            // Unchecking gives Binding.DoNothing, so only the newly checked button updates the
            // source.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
