/*
 * Shows a draggable dialog that deletes songs through its view model: the progress control shows
 * at first, the run starts once the window is loaded, and the result control replaces it when the
 * view model reports the end.
 */
using System.Windows;
using System.Windows.Input;
using DrateVan.PhonTunes.UserControls;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for DeleteMusicWindow.xaml
    /// </summary>
    public partial class DeleteMusicWindow : Window
    {
        private DeleteMusicViewModel _viewModel;

        /// <summary>
        /// Deletes as soon as it is shown: the progress with Cancel while the songs go, then the
        /// result with OK.
        /// </summary>
        public DeleteMusicWindow(DeleteMusicViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;
            DisplayContent.Content = new DeleteMusicFileProgressUserControl { DataContext = viewModel };

            // This is attached in the constructor, before Loaded can call StartExecuting, so the
            // end of the run is never missed.
            viewModel.CommandExecutingFinished += (s, e) => DisplayContent.Content = new DeleteMusicFileResultUserControl { DataContext = viewModel };
            Loaded += (s, e) => viewModel.StartExecuting();
            MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        }

        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            // One button serves both stages: while the current action is Cancel it stops the
            // deletion, and otherwise it closes the window.
            if (_viewModel.CurrentAction.ActionType == ActionType.Cancel)
            {
                _viewModel.CancelDeleting();
            }
            else
            {
                Close();
            }
        }
    }
}
