/*
 * Turns a boolean export result into a WPF image for display: true loads the success icon and
 * false the failure icon, both from the application's pack resources.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace DrateVan.PhonTunes.Common
{
    public class ExportResultToIconImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage iconImage = new BitmapImage();
            Uri imageUri = null;
            // UriSource is set between BeginInit and EndInit so the bitmap is built once, from the
            // final URI.
            iconImage.BeginInit();
            // Unboxing throws if value is null or not a bool, for example before the binding
            // source has a value.
            if ((bool)value == true)
            {
                imageUri = new Uri("pack://application:,,,/Images/success_b.png");
            }
            else
            {
                imageUri = new Uri("pack://application:,,,/Images/failure_b.png");
            }
            iconImage.UriSource = imageUri;
            iconImage.EndInit();
            return iconImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works in one direction.
            throw new NotSupportedException();
        }

        #endregion
    }
}
