/*
 * Chooses a foreground brush from a bool: a dark brush when a download is available and a light
 * grey brush otherwise. Both brushes are created on first use and kept in static fields, so every
 * instance of the converter shares them.
 */
namespace DrateVan.PhonTunes.Common
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    public class HasAvailableDownloadToForegroundConverter : IValueConverter
    {
        /// <summary>
        /// Static fields shared by all instances; they are null until the first conversion needs
        /// them.
        /// </summary>
        private static SolidColorBrush normalBrush;
        private static SolidColorBrush disableBrush;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed bool; null or another type throws.
            bool isDonwloadable = (bool)value;
            if (isDonwloadable /*has left items*/)
            {
                if (normalBrush == null)
                {
                    normalBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F));
                }
                return normalBrush;
            }
            else
            {
                if (disableBrush == null)
                {
                    // Opaque, lighter grey than normalBrush, giving the disabled look.
                    disableBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0xBB, 0xBB, 0xBB));
                }
                return disableBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
