/*
 * Code-behind for a WPF user control that lists a device library's music, or one playlist's music,
 * in a grid. It offers a search panel, a select-all check box and a right-click menu to export,
 * edit, delete or add songs to a playlist. SetControlDataContext must run first, because most
 * handlers use the view model it stores. Grid selection changes are pushed into each
 * MusicDataModel, and the export and delete actions later read those selections back from the view
 * model. After a successful edit, delete or add, the library is refreshed and NavigatingBack is
 * raised for the hosting code to handle.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for DevicePlaylistUserControl.xaml
    /// </summary>
    public partial class DevicePlaylistUserControl : UserControl
    {
        /// <summary>
        /// Set only by SetControlDataContext; several handlers use it without a null check, so that
        /// call has to come before any user interaction.
        /// </summary>
        private PhonTunesLibraryViewModel _viewModel;
        /// <summary>
        /// Playlist shown when the data context was set, kept so the same playlist can be found
        /// again by Id after the view model reloads its playlists.
        /// </summary>
        private PlayListDataModel _selectedPlaylist;
        /// <summary>
        /// Overwritten on each right-button press over a row; null when that row's DataContext is
        /// not a MusicDataModel.
        /// </summary>
        private MusicDataModel _rightClickedMusic;
        /// <summary>
        /// Raised through NavigateBack by the back button and after a successful edit, delete or
        /// add-to-playlist.
        /// </summary>
        public event EventHandler NavigatingBack;
        /// <summary>
        /// Raised with empty EventArgs by OnUserTransferMusicToDevice; the control performs no
        /// transfer itself.
        /// </summary>
        public event EventHandler TransferMusicToDeviceRequested;

        public DevicePlaylistUserControl()
        {
            InitializeComponent();

            // Recomputes the grid's last column width on every resize of the control.
            this.SizeChanged += (d, e) => { UtilityHelper.ExtendGridViewLastColumn(this.MusicGridView); };
        }

        /// <summary>
        /// Header shows the selected playlist's name, or the view model's Name when no playlist is
        /// selected; setting DataContext lets the XAML bindings resolve against the same view
        /// model.
        /// </summary>
        public void SetControlDataContext(PhonTunesLibraryViewModel viewModel)
        {
            _viewModel = viewModel;
            if (_viewModel.SelectedPlaylist != null)
            {
                _selectedPlaylist = _viewModel.SelectedPlaylist;
                // Subscribed only when a playlist was selected; once that playlist is gone the
                // handler does nothing. Each call adds another subscription and none is removed.
                _viewModel.LibraryPlaylistsLoaded += _viewModel_LibraryPlaylistsLoaded;
            }
            this.DataContext = viewModel;
            if (viewModel.SelectedPlaylist == null)
            {
                this.HeaderTextBlock.Text = viewModel.Name;
            }
            else
            {
                this.HeaderTextBlock.Text = viewModel.SelectedPlaylist.PlayListName;
            }
        }

        private void _viewModel_LibraryPlaylistsLoaded(object sender, EventArgs e)
        {
            // After a reload the playlist objects are new instances, so the selection is found
            // again by Id; if the playlist no longer exists SelectedPlaylist becomes null, and
            // later reloads leave the selection alone.
            if (_selectedPlaylist == null)
                return;
            _viewModel.SelectedPlaylist = _viewModel.PlaylistsViewModel.FirstOrDefault(p => p.Id == _selectedPlaylist.Id);
            _selectedPlaylist = _viewModel.SelectedPlaylist;
        }


        private void ColumnHeaderCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded because the binding source is _viewModel, which must already have
            // been set by SetControlDataContext.
            SetSelectCheckBoxStatusBinding();
        }

        private void ColumnHeaderCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // SelectAll raises SelectionChanged, and MusicGridView_SelectionChanged then marks
            // every newly added row as selected in the current playlist.
            this.MusicGridView.SelectAll();
        }

        private void ColumnHeaderCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // UnselectAll likewise reaches the models through the RemovedItems branch of
            // MusicGridView_SelectionChanged.
            this.MusicGridView.UnselectAll();
        }

        private void NavigatinBackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigateBack();
        }

        private void MusicItem_Selected(object sender, RoutedEventArgs e)
        {
        }

        private void MusicItem_Unselected(object sender, RoutedEventArgs e)
        {
        }

        #region  right click menu event handler
        private void OnExportingMusicToFolder(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                // Library-level selection and per-playlist selections are checked separately;
                // export proceeds if either one is non-empty, and the warning shows only when both
                // are empty.
                bool hasSelection = _viewModel.LibraryData.SelectedMusicId.Count != 0;
                bool hasExportableSelection = _viewModel.PlaylistsViewModel.Any(p => p.SelectedMusicIdList.Count != 0);

                if (!hasSelection && !hasExportableSelection)
                {
                    ((App)Application.Current).NotifyUserWithErrorMessage(App.GetResourceForKey("Error_No_Music_Select"), MessageType.Warning, App.AppName, MessageDialogButtonType.OK);


                }
                else
                {
                    // The dialog is built from the whole LibraryData rather than the grid, so what
                    // is exported depends on the selections stored there.
                    TransferDialogViewModel transferViewModel = new TransferDialogViewModel(_viewModel.LibraryData);
                    transferViewModel.WindowTitle = App.GetResourceForKey("Title_Export_Music");
                    transferViewModel.Orientation = TransferOrientation.ToComputer;
                    transferViewModel.PrepareTransfer();
                    transferViewModel.CanChooseTarget = false;
                    transferViewModel.IsTransferBetweenMobileDevices = false;
                    transferViewModel.CanChoosePlaylist = false;
                    ShowTransferPopupWindow(transferViewModel);
                }
            }
        }
        private void OnEditingMusicProperties(object sender, RoutedEventArgs e)
        {
            // The menu's DataContext is the MusicDataModel assigned in
            // OnMusicItemPreviewMouseRightButtonDown; the cast gives null for any other object,
            // and then nothing happens.
            MusicDataModel music = (sender as MenuItem).DataContext as MusicDataModel;
            PhonTunesLibraryViewModel phonTunesViewModel = _viewModel;
            if (music != null)
            {

                // Only songs contained in SongsViewModel can be edited; other right-clicked items
                // are silently ignored.
                if (phonTunesViewModel.SongsViewModel.Contains(music))
                {
                    MusicInfoViewModel musicInfoViewModel = new MusicInfoViewModel(phonTunesViewModel.LibraryData.DeviceId, phonTunesViewModel.LibraryType, 0, music, true);
                    EditMusicInfoWindow musicInfoWindow = new EditMusicInfoWindow(musicInfoViewModel);
                    musicInfoWindow.Owner = UtilityHelper.FindParentWindow(this);
                    musicInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    musicInfoWindow.ShowDialog();
                    // Refresh and navigation happen only when the dialog reports a save;
                    // cancelling leaves the view unchanged.
                    if (musicInfoViewModel.IsPropertiesSaved)
                    {
                        _viewModel.RefreshLibrary();
                        this.NavigateBack();
                    }
                }
            }
        }
        private void OnDeletingMusic(object sender, RoutedEventArgs e)
        {
            PhonTunesMessageDialogViewModel questionForDeletionViewModel = null;
            PhonTunesLibraryViewModel phoneTunesViewModel = _viewModel;
            int deleteCount = 0;

            if (phoneTunesViewModel != null)
            {
                // The count comes from the playlist's selection when a playlist is open, and
                // otherwise from the library's selection. For example, three rows selected in an
                // open playlist give deleteCount 3.
                if (phoneTunesViewModel.SelectedPlaylist != null)
                {
                    deleteCount = phoneTunesViewModel.SelectedPlaylist.SelectedMusicIdList.Count;
                }
                else
                {
                    deleteCount = phoneTunesViewModel.LibraryData.SelectedMusicId.Count;
                }

                // A library view or an Android library type gets the delete-from-device question.
                // Only an open playlist on any other library type gets the delete-from-playlist
                // question with the extra file option.
                if (phoneTunesViewModel.SelectedPlaylist == null || phoneTunesViewModel.LibraryType == LibraryType.AndroidMTP || phoneTunesViewModel.LibraryType == LibraryType.AndroidStorage)
                {
                    string questionMsgForDeleteMusic = string.Format(App.GetResourceForKey("Delete_From_Device"), deleteCount);
                    questionForDeletionViewModel = new PhonTunesMessageDialogViewModel(questionMsgForDeleteMusic, MessageType.Warning, App.GetResourceForKey("Title_Delete_Music"), MessageDialogButtonType.YesNo);
                    // Pre-checking the option means the device-delete path passes bDeleteFile true
                    // to ShowDeleteMusicWindow.
                    questionForDeletionViewModel.IsOptionChecked = true;
                }
                else
                {
                    string questionMsgForDeleteMusic = string.Format(App.GetResourceForKey("Delete_From_Playlist"), deleteCount);
                    string deletePlaylistFileOptionDescription = App.GetResourceForKey("Delete_Playlist_File_Option");
                    questionForDeletionViewModel = new PhonTunesMessageDialogViewModel(questionMsgForDeleteMusic, MessageType.Warning, App.GetResourceForKey("Title_Delete_Music"), MessageDialogButtonType.YesNo, deletePlaylistFileOptionDescription);
                }

                // The dialog is modal, so DialogResult and IsOptionChecked are read only after the
                // user closes it; a null or false result skips deletion.
                QuestionForDeletionMusic(questionForDeletionViewModel);

                if (questionForDeletionViewModel.DialogResult == true)
                {
                    bool bDeleteFileChecked = questionForDeletionViewModel.IsOptionChecked;
                    // false requests deletion of the selected songs rather than of the whole list.
                    bool bDeletingMusic = this.ShowDeleteMusicWindow(false, bDeleteFileChecked);

                    if (bDeletingMusic)
                    {
                        phoneTunesViewModel.RefreshLibrary();
                        this.NavigateBack();
                    }
                }
            }
        }
        private void OnAddingMusicToPlayList(object sender, RoutedEventArgs e)
        {
            // Tag holds the chosen playlist's Id through the menu item style's binding; the cast
            // throws if Tag is not a boxed ulong.
            ulong playlistId = (ulong)(sender as MenuItem).Tag;
            PhonTunesLibraryViewModel phonTunesViewModel = _viewModel;
            if (phonTunesViewModel != null)
            {
                // The view model receives the whole library view model plus the target Id; success
                // is reported through ExecuteResult once the modal window closes.
                AddMusicToPlayListViewModel addMusicToPlayListViewModel = new AddMusicToPlayListViewModel(phonTunesViewModel, playlistId);
                MusicManagementPopupWindow musicManagementWindow = new MusicManagementPopupWindow(addMusicToPlayListViewModel);
                musicManagementWindow.Owner = ((App)Application.Current).ApplicationMainWindow;
                musicManagementWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                musicManagementWindow.ShowDialog();
                if (addMusicToPlayListViewModel.ExecuteResult)
                {
                    phonTunesViewModel.RefreshLibrary();
                    this.NavigateBack();
                }
            }
        }
        #endregion;


        /// <summary>
        /// Shows the transfer dialog modally. If at least one song was transferred, it then clears
        /// the selection both in the grid and in the view model.
        /// </summary>
        private void ShowTransferPopupWindow(TransferDialogViewModel transferViewModel)
        {

            TransferDialogWindow transferWindow = new TransferDialogWindow(transferViewModel);
            transferWindow.Owner = UtilityHelper.FindParentWindow(this);
            transferWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            transferWindow.ShowDialog();

            if (transferViewModel.TransferredMusicCount != 0)
            {
                foreach (object musicObject in this.MusicGridView.Items)
                {
                    if ((musicObject as MusicDataModel).IsSelectedByCurrentPlaylist)
                    {
                        // ContainerFromItem returns null for rows whose container has not been
                        // generated, such as rows virtualized off screen, so those are skipped
                        // here and only reset through ClearMusicSelection.
                        ListViewItem item = this.MusicGridView.ItemContainerGenerator.ContainerFromItem(musicObject) as ListViewItem;
                        if (item != null)
                            item.IsSelected = false;
                    }
                }

                this._viewModel.ClearMusicSelection();
            }
        }
        /// <summary>
        /// Blocks until the dialog closes; the caller reads DialogResult and IsOptionChecked from
        /// the same view model afterwards.
        /// </summary>
        private void QuestionForDeletionMusic(PhonTunesMessageDialogViewModel viewModel)
        {
            MessageDialogWindow window = new MessageDialogWindow(viewModel);
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = ((App)Application.Current).ApplicationMainWindow;
            window.ShowDialog();
        }

        private bool ShowDeleteMusicWindow(bool isDeletingWholeList, bool bDeleteFile)
        {
            PhonTunesLibraryViewModel phoneTunesViewModel = _viewModel;

            // Uses the view model's current SelectedPlaylist, which is null in the library view.
            DeleteMusicViewModel deleteMusicViewModel = new DeleteMusicViewModel(phoneTunesViewModel.LibraryData, phoneTunesViewModel.SelectedPlaylist, bDeleteFile, isDeletingWholeList);
            DeleteMusicWindow deleteMusicWindow = new DeleteMusicWindow(deleteMusicViewModel);
            deleteMusicWindow.Owner = ((App)Application.Current).ApplicationMainWindow;
            deleteMusicWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            deleteMusicWindow.ShowDialog();

            // The caller refreshes and navigates back only when this reports that something was
            // deleted.
            return deleteMusicViewModel.HasMusicDeleted;
        }

        internal void NavigateBack()
        {
            if (NavigatingBack != null)
            {
                NavigatingBack(this, new EventArgs());
            }
        }

        private void OnDeviceSearching(object sender, RoutedEventArgs e)
        {
            // The search also runs when the keyword is empty; in that case the panel then folds
            // away and the search and back buttons return.
            _viewModel.SearchKeyword = this.SearchTextBox.Text;
            _viewModel.DoSearchInDefaultView();
            if (String.IsNullOrEmpty(_viewModel.SearchKeyword))
            {
                this.SearchPanel.Visibility = Visibility.Collapsed;
                this.SearchDeviceButton.Visibility = Visibility.Visible;
                this.NavigatinBackButton.Visibility = Visibility.Visible;
            }
        }

        private void SearchImageButtonClicked(object sender, RoutedEventArgs e)
        {
            // The search panel and the search and back buttons are shown alternately;
            // FoldSearchPanelButton_Click and an empty search restore the other state.
            this.SearchPanel.Visibility = Visibility.Visible;
            this.SearchDeviceButton.Visibility = Visibility.Collapsed;
            this.NavigatinBackButton.Visibility = Visibility.Collapsed;
        }

        private void FoldSearchPanelButton_Click(object sender, RoutedEventArgs e)
        {
            this.SearchPanel.Visibility = Visibility.Collapsed;
            this.SearchDeviceButton.Visibility = Visibility.Visible;
            this.NavigatinBackButton.Visibility = Visibility.Visible;
        }

        private void OnUserTransferMusicToDevice(object sender, RoutedEventArgs e)
        {
            if (TransferMusicToDeviceRequested != null)
            {
                TransferMusicToDeviceRequested(this, new EventArgs());
            }
        }

        private void OnMusicItemPreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MusicDataModel data = (sender as ListViewItem).DataContext as MusicDataModel;
            _rightClickedMusic = data;
            if (data != null)
            {
                // The menu opens only for rows already selected in the current playlist.
                // Unselected rows fall through to the default right-click behaviour, and no menu
                // is opened here.
                if (_rightClickedMusic.IsSelectedByCurrentPlaylist)
                {
                    (sender as ListViewItem).ContextMenu.IsOpen = true;
                    (sender as ListViewItem).ContextMenu.DataContext = data;
                    // Marking the preview event handled also marks the paired bubbling event, so
                    // this right-click does not change the grid selection.
                    e.Handled = true;
                }
            }
        }

        private void MusicGridView_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {

        }

        private void SetSelectCheckBoxStatusBinding()
        {
            // Both bindings take _viewModel as their explicit Source instead of the DataContext.
            // CheckBox.IsChecked binds two-way by default, so user clicks also write
            // IsAllSongSelected.
            Binding selectAllBinding = new Binding("IsAllSongSelected");
            Binding partiallySelectedBinding = new Binding("IsPartiallySelected");
            selectAllBinding.Source = _viewModel;
            partiallySelectedBinding.Source = _viewModel;
            this.SelectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, selectAllBinding);
            this.SelectAllCheckBox.SetBinding(CheckBox.IsThreeStateProperty, partiallySelectedBinding);
        }

        private void MusicGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems and RemovedItems hold only rows whose state changed. For example, Select
            // All over five rows with two already selected adds three. Items that are not
            // MusicDataModel are skipped.
            if (e.AddedItems.Count > 0)
            {
                for (int i = 0; i < e.AddedItems.Count; i++)
                {
                    MusicDataModel music = e.AddedItems[i] as MusicDataModel;
                    if (music != null)
                    {
                        music.SelectMusicInCurrentPlaylist();
                    }
                }

            }
            if (e.RemovedItems.Count > 0)
            {
                for (int i = 0; i < e.RemovedItems.Count; i++)
                {
                    MusicDataModel music = e.RemovedItems[i] as MusicDataModel;
                    if (music != null)
                    {
                        music.UnselectMusicInCurrentPlaylist();
                    }
                }

            }
        }

    }
}
