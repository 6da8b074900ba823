/*
 * Handles an add click by passing the current NameTextBox text to the assigned library view
 * model's AddPlaylist method.
 */
using DrateVan.PhonTunes.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.Test
{
    /// <summary>
    /// Interaction logic for TestAddNewPlaylistWindow.xaml
    /// </summary>
    public partial class TestAddNewPlaylistWindow : Window
    {
        /// <summary>
        /// Assigned from outside after construction; the window never sets it itself.
        /// </summary>
        public PhonTunesLibraryViewModel LibraryViewModel { get; set; }

        public TestAddNewPlaylistWindow()
        {
            InitializeComponent();
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Until LibraryViewModel is set, clicks are ignored instead of throwing.
            if (LibraryViewModel == null)
                return;
            LibraryViewModel.AddPlaylist(NameTextBox.Text);
        }
    }
}
