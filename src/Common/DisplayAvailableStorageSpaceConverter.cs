/*
 * Formats a byte count as a localized "available storage" string for binding, in gigabytes unless
 * the parameter asks for "MB". The unit text comes from App resource strings, and the number is
 * shown with two decimals.
 */
namespace DrateVan.PhonTunes.Common
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class DisplayAvailableStorageSpaceConverter : IValueConverter
    {
        /// <summary>
        /// 1048576 is 1024 × 1024 and 1073741824 is 1024 × 1024 × 1024, so the units are binary MB
        /// and GB.
        /// </summary>
        private const double bytesPerMB = 1048576;
        private const double bytesPerGB = 1073741824;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String p = null;

            // The bound value must be a boxed ulong; any other type throws on unboxing.
            ulong bytes = (ulong)value;

            if (parameter != null)
            {
                p = parameter as string;
            }

            if (!String.IsNullOrEmpty(p))
            {
                switch (p.ToUpper())
                { 
                    // "GB" breaks out of the switch, as do unrecognised units, and all of them
                    // reach the GB format below; for example, 3221225472 bytes / bytesPerGB gives
                    // "3.00".
                    case "GB":
                        break;
                    case "MB":
                        return String.Format(App.GetResourceForKey("Import_Prompt_AvaibleStorage_MB"),(bytes / bytesPerMB).ToString("N2"));
                }
            }

            // Default display GB
            return String.Format(App.GetResourceForKey("Import_Prompt_AvaibleStorage_GB"),(bytes / bytesPerGB).ToString("N2"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
