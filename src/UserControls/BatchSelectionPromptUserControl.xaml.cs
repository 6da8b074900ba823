/*
 * Shows how many batch transfers remain by filling a localized template with counts from the
 * version controller, and opens the purchase page when its hyperlink is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for BatchSelectionPromptUserControl.xaml
    /// </summary>
    public partial class BatchSelectionPromptUserControl : UserControl
    {
        public BatchSelectionPromptUserControl()
        {
            InitializeComponent();
            GetBatchAvailableCount();
        }

        private void GetBatchAvailableCount()
        {
           // In the resource template, {0} receives the maximum batch count and {1} the count
           // still available.
           string batchLeftCount= string.Format(App.GetResourceForKey("Selection_Batch_Available"), VersionFunctionController.GetController().MaxBatchTransferCount, VersionFunctionController.GetController().AvailableMaxBatchTransferCount);
           this.BatchLeftTextBlock.Text = batchLeftCount;
        }
       private void PurchaseHyperLink_Click(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.GetController().OpenPurchasePage();
        }
    }
}
