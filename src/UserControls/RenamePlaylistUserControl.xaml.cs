/*
 * Lets the user rename a playlist. Text in the box is copied into the view model on every change,
 * and either the rename button or the Return key starts the view model's operation when the name
 * is not empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.Common;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for RenamePlaylistUserControl.xaml
    /// </summary>
    public partial class RenamePlaylistUserControl : UserControl
    {
        private RenamePlaylistViewModel _viewModel;

        public RenamePlaylistUserControl(RenamePlaylistViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
        }
        /// <summary>
        /// 重命名播放列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void renameButton_Click(object sender, RoutedEventArgs e)
        {
            // Both the button and the Return key refuse a null or empty name; a name made only of
            // spaces still passes.
            if (_viewModel.PlaylistName != null)
                if (!string.IsNullOrEmpty(_viewModel.PlaylistName))
                    _viewModel.StartExecuting();
        }

        //回车重命名
        private void nameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (_viewModel.PlaylistName != null)
            {
                if (e.Key == Key.Return)
                {
                    if (!string.IsNullOrEmpty(_viewModel.PlaylistName))
                        _viewModel.StartExecuting();
                }
            }
        }
        //文字改变
        private void nameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps PlaylistName in step with the box on every change, so both handlers above see
            // the current text.
            _viewModel.PlaylistName = nameTextBox.Text;
        }
    }
}
