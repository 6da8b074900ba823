/*
 * Shows a no-device tip made of two localized resource lines and opens the support page through
 * the version controller when its hyperlink is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for NoDeviceCoverUserControl.xaml
    /// </summary>
    public partial class NoDeviceCoverUserControl : UserControl
    {
        public NoDeviceCoverUserControl()
        {
            InitializeComponent();
            string firstLine = App.GetResourceForKey("No_Device_Support_Device_line1");
            string secondLine = App.GetResourceForKey("No_Device_Support_Device");

            // The Windows line break puts the second resource line under the first.
            this.textNoDeviceTip.Text = firstLine + "\r\n" + secondLine;
        }

        void SupportHyperlink_Click(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.GetController().OpenSupportPage();
        }
    }
}
