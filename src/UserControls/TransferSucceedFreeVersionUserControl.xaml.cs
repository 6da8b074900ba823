/*
 * Message panel shown after a transfer in the free version. It reads the limits from the version
 * controller once, at construction. Its links open the target device in Explorer or open the
 * purchase page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for TransferSucceedFreeVersionUserControl.xaml
    /// </summary>
    public partial class TransferSucceedFreeVersionUserControl : UserControl
    {
        public TransferSucceedFreeVersionUserControl()
        {
            InitializeComponent();
            GetDisplayMessage();
        }

        private void GetDisplayMessage()
        {
            VersionFunctionController controller = VersionFunctionController.GetController();
            // A batch allowance of zero switches the text to the daily limit, formatted with the
            // per-transfer file count, the per-day maximum and today's remaining times. Otherwise
            // the text shows the batch limit and how many batch transfers remain.
            if (controller.AvailableMaxBatchTransferCount == 0)
            {
                LeftAvaibleHintTextBlock.Text = string.Format(App.GetResourceForKey("Transfer_Free_Time_Limitation"),
                    controller.MaxFileCountPerTime, controller.MaxTimePerDay);
                AvailableCountTextBlock.Text = string.Format("{0} times left", controller.TodayLeftTransferTime);
            }
            else
            {
                LeftAvaibleHintTextBlock.Text = string.Format(App.GetResourceForKey("Transfer_Free_Batch_Limitation"),
                    controller.MaxBatchTransferCount);
                AvailableCountTextBlock.Text = string.Format("({0} left)", controller.AvailableMaxBatchTransferCount);
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Relies on DataContext being a TransferDialogViewModel; the device name is quoted and
            // passed to Explorer as its argument.
            var viewModel = this.DataContext as TransferDialogViewModel;
            ProcessStartInfo startInfo = new ProcessStartInfo("explorer.exe", string.Format("\"{0}\"", viewModel.TargetDevice.Name));
            Process.Start(startInfo);
        }

        private void PurchaseHyperlink_Click(object sender, RoutedEventArgs e)
        {
            var controller = VersionFunctionController.GetController();
            controller.OpenPurchasePage();
        }
    }
}
