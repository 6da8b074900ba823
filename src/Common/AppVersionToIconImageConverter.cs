/*
 * Turns a boxed bool into a WPF BitmapImage loaded from an application pack resource under Images,
 * for use in one-way bindings. The value must be a bool or the cast throws. ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace DrateVan.PhonTunes.Common
{
	class AppVersionToIconImageConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool isProVersion = (bool)value;
			System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
			// UriSource has to be set between BeginInit and EndInit so that the image loads from
			// that source when EndInit runs.
			bitmapImage.BeginInit();
			if (isProVersion)
			{
				bitmapImage.UriSource = new Uri("pack://application:,,,/Images/logo_index.png");
			}
			else
			{
				bitmapImage.UriSource = new Uri("pack://application:,,,/Images/logo_index.png");
			}
			bitmapImage.EndInit();
			return bitmapImage;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
