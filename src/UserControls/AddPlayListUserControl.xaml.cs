/*
 * Hosts the playlist-name editor for an AddPlaylistViewModel. Each text change is copied into the
 * view model, and either Enter or the add button starts the view model's execution once a name is
 * present. After loading, the text box takes focus with its text selected, so a prefilled name can
 * be typed over at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrateVan.PhonTunes.ViewModel;
namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for AddPlayListUserControl.xaml
    /// </summary>
    public partial class AddPlayListUserControl : UserControl
    {
        private AddPlaylistViewModel _viewModel;
        public AddPlayListUserControl(AddPlaylistViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            // Focus and selection wait for Loaded, when the text box is displayed.
            Loaded += (d, e) =>
            {
                playlistNameTextBox.Focus();
                playlistNameTextBox.SelectAll();
            };
        }

        private void playlistNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter&&!string.IsNullOrEmpty(_viewModel.PlaylistName.Trim()))
            {
                _viewModel.StartExecuting();
            }
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_viewModel.PlaylistName))
            {
                _viewModel.StartExecuting();
            }
        }

        private void playlistNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps PlaylistName in step with the text, since both submit paths read PlaylistName
            // rather than the text box.
            _viewModel.PlaylistName = playlistNameTextBox.Text;
        }
    }
}
