using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for BrowseTextBoxUserControl.xaml
    /// </summary>
    public partial class BrowseTextBoxUserControl : UserControl
    {
        /// <summary>
        /// Shows the download folder, and lets the user choose another one; the choice is kept in
        /// the download history file.
        /// </summary>
        public BrowseTextBoxUserControl()
        {
            InitializeComponent();
            PathTextBox.Text = App.DownloadFilePath;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.SelectedPath = PathTextBox.Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DownloadInfoCache cache = DownloadInfoCache.GetCache();
                cache.DownloadFilePath = dialog.SelectedPath;
                cache.Save();
                PathTextBox.Text = App.DownloadFilePath;
            }
        }
    }
}
