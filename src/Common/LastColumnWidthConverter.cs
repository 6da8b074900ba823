/*
 * Gives the width left for a GridView's last column, so that column fills whatever the other
 * columns leave of the ListView. It only reads widths and never changes the columns.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace DrateVan.PhonTunes.Common
{
	public class LastColumnWidthConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The bound value is expected to be a ListView whose View is a GridView.
			ListView listView = value as ListView;
			GridView gv = listView.View as GridView;

			double restListViewWidth = 0;
			// Sums every column but the last; for example, a 500-wide list with columns of 100,
			// 150 and any last column yields 250.
			for (int i = 0; i < gv.Columns.Count - 1; i++)
			{
				restListViewWidth += gv.Columns[i].ActualWidth;
			}

			double lastColumnWidth = listView.ActualWidth - restListViewWidth;
			return lastColumnWidth;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
