using System;
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for ProgressButtonUserControl.xaml
    /// </summary>
    public partial class ProgressButtonUserControl : UserControl
    {
        /// <summary>
        /// Raised on a click; the main window then shows the download management view.
        /// </summary>
        public event EventHandler OnOpeningDownloadManagementUI;

        /// <summary>
        /// Shows the download queue's summary: how many tasks have ended, of how many.
        /// </summary>
        public ProgressButtonUserControl()
        {
            InitializeComponent();
            DataContext = App.DownloadQueue.ManagementViewModel;
        }

        private void progressButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnOpeningDownloadManagementUI != null)
            {
                OnOpeningDownloadManagementUI(this, EventArgs.Empty);
            }
        }
    }
}
