using System.Windows;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for TransferResultWindow.xaml
    /// </summary>
    public partial class TransferResultWindow : Window
    {
        /// <summary>
        /// Set when the window was left through Retry: the songs still checked are transferred
        /// again.
        /// </summary>
        public bool _bRetry;

        /// <summary>
        /// Lists every song of the run with its result; the failed ones start checked.
        /// </summary>
        public TransferResultWindow(TransferResultSongs songs)
        {
            InitializeComponent();
            DataContext = songs;
        }

        private void retryButton_Click(object sender, RoutedEventArgs e)
        {
            _bRetry = true;
            Close();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
