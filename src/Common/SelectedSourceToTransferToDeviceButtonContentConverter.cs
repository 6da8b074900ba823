/*
 * Chooses the label for the transfer-to-device button from the selected playlist source. An
 * ITunesLibraryDataModel source gets the iTunes-specific resource string; any other source, a
 * null, or a value of another type gets the generic one.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes.Common
{
    public class SelectedSourceToTransferToDeviceButtonContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            PlayListSourceDataModel sourceData = value as PlayListSourceDataModel;
            if (sourceData != null)
            {
                if (sourceData is ITunesLibraryDataModel)
                {
                    return App.GetResourceForKey("MainWindow_Transfer_Device_iTunes");
                }
            }

            return App.GetResourceForKey("MainWindow_Transfer_Device");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way, so converting back always throws.
            throw new NotSupportedException();
        }
    }
}
