/*
 * Maps a MessageType value to one of the icon images held by the running App instance, for one-way
 * WPF bindings. OK, Failure and Warning each get their own image. Any other value falls back to
 * the OK icon, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using DrateVan.PhonTunes.ViewModel;
using System.Globalization;

namespace DrateVan.PhonTunes.Common
{
    public class MessageTypeToIconImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws when the bound value is null or not a MessageType, so the binding
            // must supply this exact enum type.
            MessageType type = (MessageType)value;
            switch (type)
            {
                case MessageType.OK:
                    return (System.Windows.Application.Current as App).OkIconImage;
                case MessageType.Failure:
                    return (System.Windows.Application.Current as App).FailureIconImage;
                case MessageType.Warning:
                    return (System.Windows.Application.Current as App).WarningIconImage;
                // Any enum value other than the three handled ones is shown with the OK icon.
                default:
                    return (System.Windows.Application.Current as App).OkIconImage;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
