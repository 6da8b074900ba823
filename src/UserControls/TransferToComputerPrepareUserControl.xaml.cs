/*
 * Backs the step where the user picks a folder for a transfer to the computer. The constructor
 * stores the shared transfer view model and binds the control to it. The folder button passes the
 * chosen path to PrepareTransferToComputer, then either shows an error or asks the view model to
 * validate the request.
 */
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for TransferToComputerPrepareUserControl.xaml
    /// </summary>
    public partial class TransferToComputerPrepareUserControl : UserControl
    {
        TransferDialogViewModel _viewModel;
        public TransferToComputerPrepareUserControl(TransferDialogViewModel viewModel)
        {
            _viewModel = viewModel;            
            InitializeComponent();
            DataContext = _viewModel;
        }

        private void chooseFolderButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog result is not checked; an empty SelectedPath, as after cancelling, is
            // what stops the transfer setup.
            dialog.ShowDialog();
            string selectPath = dialog.SelectedPath;
            if (!string.IsNullOrEmpty(selectPath))
            {
                if (!_viewModel.PrepareTransferToComputer(selectPath))
                {
                    System.Diagnostics.Debug.WriteLine("Debug message - Error: can not simulate folder as a Device");
                    (Application.Current as App).NotifyUserWithErrorMessage("Failed to load selected folder, please check if you have access to it.");
                }
                else
                {
                    _viewModel.ValidateTransferRequest();
                }
            }
        }

    }
}
