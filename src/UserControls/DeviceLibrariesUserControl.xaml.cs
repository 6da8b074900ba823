/*
 * Drives a tree of a device's music libraries and their playlists, keeping the DeviceViewModel's
 * SelectedLibrary and each library's SelectedPlaylist in step with what the user clicks, selects
 * or double-clicks. SetViewModel must be called before the handlers that read _viewModel run.
 * Navigation and transfer are not carried out here; they are raised as NavigatingToPlaylistView
 * and TransferMusicToDeviceRequested for the host. Create, rename, delete and duplicate checks
 * open modal windows owned by the application's main window, then refresh the selected library
 * once the dialog reports a change or, for deletion, once the user confirms. A row's DataContext
 * decides the selection: a library is selected directly, a playlist through the library whose
 * playlist collection contains it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.DataModel;
using System.Windows.Threading;
using System.Linq;
namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceLibrariesUserControl.xaml
    /// </summary>
    public partial class DeviceLibrariesUserControl : UserControl
    {
        /// <summary>
        /// Null until SetViewModel is called; holds the selection state that the tree actions
        /// update.
        /// </summary>
        private DeviceViewModel _viewModel = null;
        /// <summary>
        /// Owner for the dialogs opened here, taken from the application's main window rather than
        /// the window that holds this control.
        /// </summary>
        private Window _parentWindow;
        #region Event

        /// <summary>
        /// Raised after the selected library's default-view search has run, asking the host to
        /// switch to the playlist view.
        /// </summary>
        public event EventHandler NavigatingToPlaylistView;
        /// <summary>
        /// Carries no payload; what to transfer travels through SelectedLibrary and its
        /// SelectedPlaylist, which are set before the event is raised.
        /// </summary>
        public event EventHandler TransferMusicToDeviceRequested;

        #endregion


        public DeviceLibrariesUserControl()
        {
            InitializeComponent();
            _parentWindow = (App.Current as App).ApplicationMainWindow;
            // The tree is sized explicitly to the control's new size on each resize.
            SizeChanged += (s, e) =>
            {
                DeviceLibrariesTreeView.Width = e.NewSize.Width;
                DeviceLibrariesTreeView.Height = e.NewSize.Height;
            };
        }

        /// <summary>
        /// Binds the tree to the device and subscribes a new handler on every call, so calling it
        /// twice with the same view model runs the handler twice when the device reports it is
        /// prepared.
        /// </summary>
        public void SetViewModel(DeviceViewModel selectedDevice)
        {
            _viewModel = selectedDevice;
            DataContext = _viewModel;
            _viewModel.DeviceViewModelPrepared += (d, e) =>
                {
                    // Each time the device reports it is prepared, the first library becomes the
                    // selected one.
                    _viewModel.SelectedLibrary = _viewModel.LibrariesViewModel.First();
                    //To expand the device music library tree node,navigate to target device music library.
                    if (_viewModel.SelectedLibrary != null)
                    {
                        if (DeviceLibrariesTreeView.ItemContainerGenerator != null && DeviceLibrariesTreeView.Items != null)
                        {
                            // Only the row at index 0 is touched, which matches the first library
                            // chosen above; if that row's container has not been generated yet,
                            // the cast yields null and nothing is expanded.
                            TreeViewItem musicLibraryTreeItem = DeviceLibrariesTreeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                            if (musicLibraryTreeItem != null)
                            {
                                musicLibraryTreeItem.IsExpanded = true;
                                musicLibraryTreeItem.IsSelected = true;
                            }
                        }
                    }
                };
        }


        #region event handlers

        /// <summary>
        /// Opens the playlist view for the clicked playlist or library. A playlist click selects
        /// the library the playlist belongs to when the current one does not hold it.
        /// </summary>
        private void ViewDetailButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement).DataContext is PlayListDataModel)
            {
                PlayListDataModel selectedPlaylist = (sender as FrameworkElement).DataContext as PlayListDataModel;
                // A playlist row can belong to a library other than the selected one, so every
                // library is searched and the first library whose playlists contain it becomes
                // selected.
                if (_viewModel.SelectedLibrary == null || !_viewModel.SelectedLibrary.PlaylistsViewModel.Contains(selectedPlaylist))
                {
                    foreach (var library in _viewModel.LibrariesViewModel)
                    {
                        if (library.PlaylistsViewModel.Contains(selectedPlaylist))
                        {
                            _viewModel.SelectedLibrary = library;
                            break;
                        }
                    }
                }
               
                _viewModel.SelectedLibrary.SelectedPlaylist = selectedPlaylist;
            }
            else
            {
                var selectedLibrary = (sender as FrameworkElement).DataContext as PhonTunesLibraryViewModel;
                if (selectedLibrary != null)
                {
                    selectedLibrary.SelectedPlaylist = null;
                    // The playlist is cleared before the library becomes selected, so the library
                    // opens without a previously chosen playlist.
                    _viewModel.SelectedLibrary = selectedLibrary;
                }
            }

            // The search runs before the navigation event, so it has already run for the new
            // selection when the host switches views.
            if (_viewModel.SelectedLibrary != null)
            {
                _viewModel.SelectedLibrary.DoSearchInDefaultView();
            }

            if (NavigatingToPlaylistView != null)
            {
                NavigatingToPlaylistView(this, new EventArgs());
            }
        }

        /// <summary>
        /// Selection bubbles up from any tree row; e.OriginalSource is the row actually selected,
        /// so its DataContext decides between library and playlist.
        /// </summary>
        private void LibrariesTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            var selectedControl = e.OriginalSource as FrameworkElement;
            if (selectedControl.DataContext is PhonTunesLibraryViewModel)
            {
                var selectedLibrary = selectedControl.DataContext as PhonTunesLibraryViewModel;
                // The library's SelectedPlaylist is cleared before the membership check, so it is
                // cleared even when the library is not one of this device's libraries.
                selectedLibrary.SelectedPlaylist = null;
                if (_viewModel.LibrariesViewModel.Contains(selectedLibrary))
                {
                    _viewModel.SelectedLibrary = selectedLibrary;
                }
            }
            else
            {
                var selectedPlaylist = selectedControl.DataContext as PlayListDataModel;
                if (_viewModel.SelectedLibrary != null && _viewModel.SelectedLibrary.PlaylistsViewModel.Contains(selectedPlaylist))
                {
                    _viewModel.SelectedLibrary.SelectedPlaylist = selectedPlaylist;
                }
                else
                {
                    // When the playlist is found in another library, the playlist is set on that
                    // library before the library becomes selected.
                    foreach (var library in _viewModel.LibrariesViewModel)
                    {
                        if (library.PlaylistsViewModel.Contains(selectedPlaylist))
                        {
                            library.SelectedPlaylist = selectedPlaylist;
                            _viewModel.SelectedLibrary = library;
                            break;
                        }
                    }
                }
            }
        }

        private void TransferToDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a library row changes the selection; from any other row the current selection
            // is kept and the request is raised unchanged.
            if ((sender as FrameworkElement).DataContext is PhonTunesLibraryViewModel)
            {
                PhonTunesLibraryViewModel selectedLibrary = (sender as FrameworkElement).DataContext as PhonTunesLibraryViewModel;
                _viewModel.SelectedLibrary = selectedLibrary;
                selectedLibrary.SelectedPlaylist = null;
            }
            if (TransferMusicToDeviceRequested != null)
            {
                TransferMusicToDeviceRequested(this, new EventArgs());
            }
        }

        #region Playlist

        private void OnCreatingNewPlaylist(object sender, RoutedEventArgs e)
        {
            // The new playlist targets this device and the selected library's type, and the dialog
            // is prefilled with a default name from that library.
            AddPlaylistViewModel viewModel = new AddPlaylistViewModel(_viewModel.DeviceDataModel.DeviceId, _viewModel.SelectedLibrary.LibraryType);
            string uniqueDefaultPlaylistName = _viewModel.SelectedLibrary.GetUniqeDefaultPlaylistName();
            viewModel.PlaylistName = uniqueDefaultPlaylistName;
            MusicManagementPopupWindow popupWindow = new MusicManagementPopupWindow(viewModel);
            popupWindow.Owner = _parentWindow;
            popupWindow.ShowDialog();
            // ShowDialog blocks until the popup closes, so ExecuteResult is read only after the
            // dialog has finished, and the library is refreshed only when it is set.
            if (viewModel.ExecuteResult)
            {
                _viewModel.SelectedLibrary.RefreshLibrary();
            }
        }

        private void OnRefreshingLibrary(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedLibrary != null)
            {
                _viewModel.SelectedLibrary.RefreshLibrary();
            }
        }
        private void OnCheckingLibraryDuplicates(object sender, RoutedEventArgs e)
        {
            PhonTunesLibraryViewModel selectedLibrary = _viewModel.SelectedLibrary;
            if (selectedLibrary != null)
            {
                // The duplicate window works on its own view model built from the library's device
                // and type; the library is refreshed only when that view model counts at least one
                // deleted duplicate.
                DisplayDuplicatesViewModel viewModel = new DisplayDuplicatesViewModel(selectedLibrary.LibraryData.DeviceId, selectedLibrary.LibraryType);
                CheckDuplicatesWindow popupWindow = new CheckDuplicatesWindow(viewModel);
                popupWindow.Owner = _parentWindow;
                popupWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                popupWindow.ShowDialog();
                if (viewModel.DuplcateDeletedCount > 0)
                {
                    selectedLibrary.RefreshLibrary();
                }
            }
        }

        private void OnDeletingPlaylist(object sender, RoutedEventArgs e)
        {
            PhonTunesLibraryViewModel selectedLibrary = _viewModel.SelectedLibrary;
            // Needs a selected library that has a selected playlist, whose name fills the
            // confirmation message.
            string deletePlaylistMessage = string.Format(App.GetResourceForKey("Delete_Playlist"), selectedLibrary.SelectedPlaylist.PlayListName);
            string msgBoxOptionContent = App.GetResourceForKey("Delete_Playlist_File_Option");
            PhonTunesMessageDialogViewModel messageBoxViewModel = new PhonTunesMessageDialogViewModel(deletePlaylistMessage, MessageType.Warning, App.GetResourceForKey("Title_Delete_Playlist"), MessageDialogButtonType.YesNo, msgBoxOptionContent);
            QuestionForDeletionMusic(messageBoxViewModel);
            if (messageBoxViewModel.DialogResult == true)
            {
                // The confirmation dialog's option decides whether files are deleted as well, and
                // the whole playlist is passed for deletion.
                bool bDeleteFile = messageBoxViewModel.IsOptionChecked;
                this.ShowDeleteMusicWindow(true, bDeleteFile);
                // Once the user has confirmed, the refresh runs after the deletion window closes,
                // whatever ShowDeleteMusicWindow returns.
                selectedLibrary.RefreshLibrary();
            }
        }

        private void OnRenamingPlaylist(object sender, RoutedEventArgs e)
        {
            PhonTunesLibraryViewModel selectedLibrary = _viewModel.SelectedLibrary;
            // The rename targets the selected playlist by Id within the selected library's device
            // and type, and its current name prefills the dialog.
            RenamePlaylistViewModel playlistViewModel = new RenamePlaylistViewModel(
                selectedLibrary.LibraryData.DeviceId,
                selectedLibrary.LibraryType,
                selectedLibrary.SelectedPlaylist.Id,
                selectedLibrary.SelectedPlaylist.PlayListName);

            MusicManagementPopupWindow popupWindow = new MusicManagementPopupWindow(playlistViewModel);
            popupWindow.Owner = _parentWindow;
            popupWindow.ShowDialog();
            if (playlistViewModel.ExecuteResult)
            {
                selectedLibrary.RefreshLibrary();
            }
        }

        /// <summary>
        /// Deletes from the selected library and playlist through a modal window and returns the
        /// view model's HasMusicDeleted after the window closes.
        /// </summary>
        private bool ShowDeleteMusicWindow(bool isDeletingWholeList, bool bDeleteFile)
        {
            PhonTunesLibraryViewModel selectedLibrary = _viewModel.SelectedLibrary;
            DeleteMusicViewModel viewModel = new DeleteMusicViewModel(selectedLibrary.LibraryData, selectedLibrary.SelectedPlaylist, bDeleteFile, isDeletingWholeList);
            DeleteMusicWindow deleteMusicWindow = new DeleteMusicWindow(viewModel);
            deleteMusicWindow.Owner = _parentWindow;
            deleteMusicWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            deleteMusicWindow.ShowDialog();
            return viewModel.HasMusicDeleted;
        }

        /// <summary>
        /// Shows the confirmation modally; callers read DialogResult and IsOptionChecked back from
        /// the same view model after this returns.
        /// </summary>
        private void QuestionForDeletionMusic(PhonTunesMessageDialogViewModel viewModel)
        {
            MessageDialogWindow confirmationWindow = new MessageDialogWindow(viewModel);
            confirmationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            confirmationWindow.Owner = _parentWindow;
            confirmationWindow.ShowDialog();
        }

        private void SearchDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the search button for the search panel; searching with an empty keyword or
            // folding the panel swaps them back.
            SearchPanel.Visibility = Visibility.Visible;
            (sender as FrameworkElement).Visibility = Visibility.Collapsed;
        }

        private void OnDeviceSearching(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedLibrary != null)
            {
                // Even an empty keyword runs the search, which resets the view, and then folds the
                // panel; a non-empty keyword navigates to the playlist view instead.
                _viewModel.SelectedLibrary.SearchKeyword = SearchTextBox.Text;
                _viewModel.SelectedLibrary.DoSearchInDefaultView();
                if (!string.IsNullOrEmpty(_viewModel.SelectedLibrary.SearchKeyword))
                {
                    if (NavigatingToPlaylistView != null)
                    {
                        NavigatingToPlaylistView(this, new EventArgs());
                    }
                }
                else
                {
                    this.SearchPanel.Visibility = Visibility.Collapsed;
                    this.SearchDeviceButton.Visibility = Visibility.Visible;
                }
            }
        }

        private void FoldSearchPanelButton_Click(object sender, RoutedEventArgs e)
        {
            SearchPanel.Visibility = Visibility.Collapsed;
            SearchDeviceButton.Visibility = Visibility;
        }

        #endregion

        #endregion


        private void OnPlaylistItemDoubleClick(object sender, MouseEventArgs e)
        {
            // The library row around a playlist row gets the double-click too; only the row that
            // was double-clicked, and so selected, takes it.
            if (!(sender as TreeViewItem).IsSelected)
            {
                return;
            }
            // From here on the logic matches ViewDetailButton_Click: a playlist selects its owning
            // library, a library clears its playlist, and then the search runs and navigation is
            // raised.
            if ((sender as FrameworkElement).DataContext is PlayListDataModel)
            {
                PlayListDataModel selectedPlaylist = (sender as FrameworkElement).DataContext as PlayListDataModel;
                if (_viewModel.SelectedLibrary == null || !_viewModel.SelectedLibrary.PlaylistsViewModel.Contains(selectedPlaylist))
                {
                    foreach (var library in _viewModel.LibrariesViewModel)
                    {
                        if (library.PlaylistsViewModel.Contains(selectedPlaylist))
                        {
                            _viewModel.SelectedLibrary = library;
                            break;
                        }
                    }
                }

                _viewModel.SelectedLibrary.SelectedPlaylist = selectedPlaylist;
            }
            else
            {
                var selectedLibrary = (sender as FrameworkElement).DataContext as PhonTunesLibraryViewModel;
                if (selectedLibrary != null)
                {
                    selectedLibrary.SelectedPlaylist = null;
                    _viewModel.SelectedLibrary = selectedLibrary;
                }
            }

            if (_viewModel.SelectedLibrary != null)
            {
                _viewModel.SelectedLibrary.DoSearchInDefaultView();
            }

            if (NavigatingToPlaylistView != null)
            {
                NavigatingToPlaylistView(this, new EventArgs());
            }
        }

        /// <summary>
        /// Right-clicking a playlist row makes it the tree's selected item, so actions that follow
        /// apply to the row under the mouse.
        /// </summary>
        private void OnPlaylistMouseRightButtonUp(object sender, MouseEventArgs e)
        {
            (sender as TreeViewItem).IsSelected = true;
        }

        /// <summary>
        /// Right-clicking a library row makes it the tree's selected item in the same way.
        /// </summary>
        private void OnLibraryItemMouseRightButtonUp(object sender, MouseEventArgs e)
        {
            (sender as TreeViewItem).IsSelected = true;
        }

        private void OnLibraryTransferringToOtherDevice(object sender, RoutedEventArgs e)
        {
            // Same as TransferToDeviceButton_Click: only a library row changes the selection
            // before the request is raised.
            if ((sender as FrameworkElement).DataContext is PhonTunesLibraryViewModel)
            {
                PhonTunesLibraryViewModel selectedLibrary = (sender as FrameworkElement).DataContext as PhonTunesLibraryViewModel;
                _viewModel.SelectedLibrary = selectedLibrary;
                selectedLibrary.SelectedPlaylist = null;
            }
            if (TransferMusicToDeviceRequested != null)
            {
                TransferMusicToDeviceRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// Unlike the library variant, nothing is raised unless the row is a playlist. Its library
        /// is looked up only when the selected one does not hold it, and the selection stays
        /// unchanged if no library holds it. SelectedPlaylist is not written here.
        /// </summary>
        private void OnPlaylistTransferringToOtherDevice(object sender, RoutedEventArgs e)
        {
            PlayListDataModel selectedPlaylist=(sender as FrameworkElement).DataContext as PlayListDataModel;
            if (selectedPlaylist != null)
            {
                if (_viewModel.SelectedLibrary==null||!_viewModel.SelectedLibrary.PlaylistsViewModel.Contains(selectedPlaylist ))
                {
                  PhonTunesLibraryViewModel   selectedLibrary = _viewModel.LibrariesViewModel.FirstOrDefault(l => l.PlaylistsViewModel.Contains(selectedPlaylist));
                  if (selectedLibrary != null)
                  {
                      _viewModel.SelectedLibrary = selectedLibrary;
                  }
                }
                if (TransferMusicToDeviceRequested != null)
                {
                    TransferMusicToDeviceRequested(this, new EventArgs());
                }
            }
        }
    }
}
