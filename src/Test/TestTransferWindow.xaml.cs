/*
 * Test window that copies the songs the user selected into a chosen target playlist, with a
 * TransferTestViewModel as its DataContext. When the target library differs from the source
 * device's selected library, a TransferDialogViewModel prepares the transfer and reports
 * statistics or a preparation error. If preparation succeeds, it starts the transfer and the
 * window stays disabled until TransferCompleted arrives. For the same library, the selected songs
 * are added to the playlist directly, in one synchronous call.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.Test
{
    public partial class TestTransferWindow : Window
    {
        private TransferTestViewModel _viewModel;

        public TestTransferWindow(TransferTestViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            DataContext = _viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //不同库转移
            if (!object.Equals(_viewModel.SourceDevice.SelectedLibrary, _viewModel.SelectedLibrary))
            {
                #region Transfer songs to another library, that's a heave one

                // The dialog takes the source library data, the destination playlist id and the
                // target library data before preparation begins.
                var dialog = new TransferDialogViewModel(_viewModel.SourceDevice.SelectedLibrary.LibraryData);
                dialog.DestinationPlaylistId = _viewModel.SelectedPlaylist.Id;
                dialog.TargetDevice = _viewModel.SelectedLibrary.LibraryData;

                // PrepareTransfer must run before Statistic and HasPreparationError are read,
                // since both describe the result of that preparation.
                dialog.PrepareTransfer();
                _viewModel.Statistic = dialog.Statistic;

                if (dialog.HasPreparationError)
                {
                    _viewModel.Statistic = dialog.PreparationErrorMessage;
                }
                else
                {
                    // The handler is attached before starting, so the completion cannot be raised
                    // before anyone listens.
                    dialog.TransferCompleted += new EventHandler<TransferCompletedEventArgs>(viewModel_TransferCompleted);

                    dialog.StartTransfering();
                    _viewModel.CanStart = false;
                    _viewModel.Statistic = "Transerring, please wait...";
                    // The window stays disabled until viewModel_TransferCompleted enables it
                    // again.
                    this.IsEnabled = false;
                }
                #endregion
            }
            else //同一个库转移
            {
                #region Transfer songs to another playlist, that's easy

                PlayListDataModel sourcePlaylist = _viewModel.SourceDevice.SelectedLibrary.SelectedPlaylist;
                IEnumerable<MusicDataModel> songs = null;
                // With a source playlist, its selected songs are used. Without one, the selected
                // songs of the library view come from SelectedLibrary, which in this branch equals
                // the source library.
                if (sourcePlaylist != null)
                    songs = from s in sourcePlaylist.Songs where s.IsSelected select s;
                else
                {
                    songs = from S in _viewModel.SelectedLibrary.SongsViewModel where S.IsSelected select S;
                }
                this.IsEnabled = false;
                _viewModel.SelectedLibrary.AddMusicToPlaylist(_viewModel.SelectedPlaylist.Id, songs);
                this.IsEnabled = true;
                #endregion
            }
        }

        void viewModel_TransferCompleted(object sender, TransferCompletedEventArgs e)
        {
            // The UI changes are posted through the window's Dispatcher so that they run on its
            // own thread.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                this.IsEnabled = true;
                MessageBox.Show(string.Format("Transfer finished. {0} files transferred", e.SucceededCount));
                _viewModel.CanStart = true;
                // The summary is read from the dialog that raised the event.
                _viewModel.Statistic = (sender as TransferDialogViewModel).TransferResultDescription;
            });
        }
    }
}
