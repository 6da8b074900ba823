/*
 * Shows a localized message about the remaining transfers, using counts from the shared
 * VersionFunctionController. A purchase link opens the purchase page through the same controller.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// SingleSelectionPromptUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class SingleSelectionPromptUserControl : UserControl
    {
        public SingleSelectionPromptUserControl()
        {
            InitializeComponent();

            // Within this class the text is set only here, so it shows the counts as they were
            // when the control was created.
            GetMessage();
        }

        private void GetMessage()
        {
            string left = string.Empty;
            VersionFunctionController vfc = VersionFunctionController.GetController();
            // When no transfers remain today, only the daily maximum fills the message. Otherwise
            // the per-transfer file count fills {0} and the daily maximum fills {1}.
            if (vfc.TodayLeftTransferTime == 0)
            {
                left = string.Format(App.GetResourceForKey("Selection_Time_No_More"),
                    vfc.MaxTimePerDay);
            }
            else
            {
                left = string.Format(App.GetResourceForKey("Selection_Time_Available"),
                    vfc.MaxFileCountPerTime, vfc.MaxTimePerDay);
            }

            SingleLeftTextBlock.Text = left;
        }

        private void PurchaseHyperLink_Click(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.GetController().OpenPurchasePage();
        }
    }
}
