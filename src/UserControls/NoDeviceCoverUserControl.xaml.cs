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
            string str1 = App.GetResourceForKey("No_Device_Support_Device_line1");
            string str2 = App.GetResourceForKey("No_Device_Support_Device");

            // The two resource lines are joined with a line break into one wrapped tip.
            this.textNoDeviceTip.Text = str1 + "\r\n" + str2;
        }

        void SupportHyperlink_Click(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.GetController().OpenSupportPage();
        }
    }
}
