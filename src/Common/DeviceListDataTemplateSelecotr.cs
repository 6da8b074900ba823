/*
 * Picks the icon template for one device list item. An item that is a DeviceViewModel gets the
 * template assigned for its DeviceModelType. Any other item, or a type with no matching case,
 * falls through to the base selector.
 */
using System.Windows.Controls;
using System.Windows;
using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes.Common
{
    public class DeviceListDataTemplateSelecotr:DataTemplateSelector
    {
        public DataTemplate IconDataTemplateForiPhone { get; set; }
        public DataTemplate IconDataTemplateForiPod { get; set; }
        public DataTemplate IconDataTemplateForiPad { get; set; }
        public DataTemplate IconDataTemplateForAndroid { get; set; }

        /// <summary>
        /// A matching case returns its property as it stands, so it gives null if that template was
        /// never assigned; the four properties are plain auto-properties with no default value.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DeviceViewModel deviceModel = item as DeviceViewModel;
            if (deviceModel != null)
            {
                switch (deviceModel.DeviceModelType)
                {
                    case DeviceModelType.iPad:
                        return IconDataTemplateForiPad;
                    case DeviceModelType.iPhone:
                        return IconDataTemplateForiPhone;
                    case DeviceModelType.iPod:
                        return IconDataTemplateForiPod;
                    case DeviceModelType.Android:
                        return IconDataTemplateForAndroid;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
