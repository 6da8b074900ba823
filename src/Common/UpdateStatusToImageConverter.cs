/*
 * Turns an UpdateStatus value into a BitmapImage for WPF data binding, loading an image packed
 * into the application. LatestVersion and UpdateAvailable share one image and CheckingFailed gets
 * another. Any other status returns a BitmapImage with no source. Conversion works in one
 * direction only.
 */
using System;
using System.Windows.Data;
using DrateVan.PhonTunes.ViewModel;
using System.Windows.Media.Imaging;

namespace DrateVan.PhonTunes.Common
{
    class UpdateStatusToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // This unboxing cast throws if the bound value is null or is not an UpdateStatus.
            UpdateStatus status = (UpdateStatus)value;

            // The image is created before the switch, so the default branch returns an empty image
            // instead of null.
            BitmapImage image = new BitmapImage();
            switch (status)
            {
                case UpdateStatus.LatestVersion:
                case UpdateStatus.UpdateAvailable:
                    {
                        // UriSource is set between BeginInit and EndInit, and the image is
                        // initialized from it when EndInit runs.
                        image.BeginInit();
                        image.UriSource = new Uri("pack://application:,,,/Images/success_b.png");  
                        image.EndInit();
                    }
                    break;

                case UpdateStatus.CheckingFailed:
                    {
                        image.BeginInit();
                        image.UriSource = new Uri("pack://application:,,,/Images/warning_b.png");  
                        image.EndInit();
                    }
                    break;

                default:
                    break;
            }
            return image;
        }

        public object ConvertBack(object value, Type targetType, 
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
