/*
 * Maps a DeviceModelType value to an icon for WPF binding. Convert picks one of four properties by
 * device type, and each property loads its own packed image from the application's Images folder
 * on first access and caches it in a matching field. Each converter instance therefore creates an
 * image at most once, and only for the device types it is actually asked about. Unmatched values
 * give null, and ConvertBack is not supported.
 */
namespace DrateVan.PhonTunes.Common
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    using DrateVan.PhonTunes.DataModel;

    public class DeviceTypeToIconImageConverter : IValueConverter
    {
        #region Fields

        /// <summary>
        /// Pack URI template; {0} is replaced with an image file name bundled in the application's
        /// Images folder.
        /// </summary>
        const string URIBASE = "pack://application:,,,/Images/{0}";

        /// <summary>
        /// Each field stays null until its property getter first runs, and then holds that image
        /// for the life of this converter instance.
        /// </summary>
        BitmapImage _iphoneIcon;
        BitmapImage _ipadIcon;
        BitmapImage _ipodIcon;
        BitmapImage _androidIcon;

        #endregion

        #region Public Properties

        public BitmapImage IconImageForiPhone
        {
            get
            {
                // Lazy creation: the image is loaded only when a bound device of this type is
                // first converted, and later calls return the same object.
                if (_iphoneIcon == null)
                {
                    _iphoneIcon = new BitmapImage();
                    // UriSource must be set between BeginInit and EndInit, because BitmapImage
                    // only reads its init properties when EndInit completes the load.
                    _iphoneIcon.BeginInit();
                    _iphoneIcon.UriSource = new Uri(String.Format(URIBASE, "iphone_b.png"));
                    _iphoneIcon.EndInit();
                }
                return _iphoneIcon;
            }
        }

        public BitmapImage IconImageForiPad
        {
            get
            {
                if (_ipadIcon == null)
                {
                    _ipadIcon = new BitmapImage();
                    _ipadIcon.BeginInit();
                    _ipadIcon.UriSource = new Uri(String.Format(URIBASE, "ipad_b.png"));
                    _ipadIcon.EndInit();
                }
                return _ipadIcon;
            }
        }

        public BitmapImage IconImageForiPod
        {
            get
            {
                if (_ipodIcon == null)
                {
                    _ipodIcon = new BitmapImage();
                    _ipodIcon.BeginInit();
                    _ipodIcon.UriSource = new Uri(String.Format(URIBASE, "ipod_b.png"));
                    _ipodIcon.EndInit();
                }
                return _ipodIcon;
            }
        }

        public BitmapImage IconImageForAndroid
        {
            get
            {
                if (_androidIcon == null)
                {
                    _androidIcon = new BitmapImage();
                    _androidIcon.BeginInit();
                    _androidIcon.UriSource = new Uri(String.Format(URIBASE, "android_b.png"));
                    _androidIcon.EndInit();
                }
                return _androidIcon;
            }
        }

        #endregion


        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing needs a boxed DeviceModelType or its underlying type; a null or otherwise
            // typed binding value throws here.
            DeviceModelType type = (DeviceModelType)value;
            switch (type)
            {
                case DeviceModelType.iPad:
                    return IconImageForiPad;
                case DeviceModelType.iPhone:
                    return IconImageForiPhone;
                case DeviceModelType.iPod:
                    return IconImageForiPod;
                case DeviceModelType.Android:
                    return IconImageForAndroid;
                // Any other enum value yields null, so the bound Image shows nothing.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way only, so a binding that writes back throws.
            throw new NotImplementedException();
        }

        #endregion
    }
}
