/*
 * Turns a ListView's selection into a three-state checkbox value. It returns true when every item
 * is selected, null (the indeterminate state) when only some are, and false when none are, when
 * the list is empty or when the value is not a ListView.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.Common
{
    public class GridViewSelectionToCheckBoxStatusConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListView view = value as ListView;
            if (view != null)
            {
                if (view.HasItems)
                {
                    // With 5 items and 5 selected this returns true; with 5 items and 2 selected
                    // it falls through to null.
                    if (view.Items.Count == view.SelectedItems.Count)
                    {
                        return true;
                    }
                    else if (view.SelectedItems.Count > 0)
                    {
                        return null;
                    }
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
