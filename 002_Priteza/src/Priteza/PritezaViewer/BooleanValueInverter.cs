/*
 * Value converter that negates a boolean in both directions, so ConvertBack does the same as
 * Convert; the value must be a boxed bool or the unboxing cast throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Priteza.PritezaViewer
{
    public class BooleanValueInverter : IValueConverter
    {
        #region IValueConverter Members


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
        #endregion
    }
}
