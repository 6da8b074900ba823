/*
 * Combines the values of a multi-binding into a logical AND, returning true only when every value
 * is the boolean true. An empty array yields true. Any value that is not a bool yields false
 * instead of an error. Converting back is not supported.
 */
using System;

using System.Windows.Data;
using System.Globalization;

namespace DrateVan.PhonTunes.Common
{
    public class MultiBooleanValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values,
                             Type targetType,
                             object parameter,
                             CultureInfo culture)
        {
            // A value that is not a bool makes the cast throw, and the catch below turns that into
            // false. This covers a null value, or an unset value before a binding source is ready.
            try
            {
                foreach (object param in values)
                {
                    // Stops at the first false. For example, values true, false, true return false
                    // after checking two items.
                    if ((bool)param == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public object[] ConvertBack(object value,
                                    Type[] targetTypes,
                                    object parameter,
                                    CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
