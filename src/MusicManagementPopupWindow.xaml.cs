using System.Windows;
using System.Windows.Input;
using DrateVan.PhonTunes.UserControls;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for MusicManagementPopupWindow.xaml
    /// </summary>
    public partial class MusicManagementPopupWindow : Window
    {
        /// <summary>
        /// Runs one playlist command: its input page when it has one (a new or renamed playlist's
        /// name), then its progress while it runs, then its result. A command with no input starts
        /// as soon as the window is shown.
        /// </summary>
        public MusicManagementPopupWindow(MusicManagementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            viewModel.CommandExecutingStarted += (s, e) => DisplayContent.Content = new MusicManagementProgressUserControl(viewModel);
            viewModel.CommandExecutingFinished += (s, e) =>
            {
                DisplayContent.Content = new MusicManagementResultUserControl(viewModel);
                okButton.Visibility = Visibility.Visible;
            };

            if (viewModel is AddPlaylistViewModel)
            {
                DisplayContent.Content = new AddPlayListUserControl((AddPlaylistViewModel)viewModel);
            }
            else if (viewModel is RenamePlaylistViewModel)
            {
                DisplayContent.Content = new RenamePlaylistUserControl((RenamePlaylistViewModel)viewModel);
            }
            else
            {
                Loaded += (s, e) => viewModel.StartExecuting();
            }

            MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
