/*
 * Code-behind for the borderless main window of a music manager. On first activation it binds the
 * window to the application's shared MainViewModel. After that it routes tree, grid, button and
 * context-menu events into that view model, its DeviceViewModel (the computer libraries) and
 * CurrentSelectedMobileDevice (the chosen phone). Most actions follow one pattern: build a dialog
 * view model from the current selection, show a modal window, then call RefreshLibrary on the
 * affected library when the dialog reports a change. ShowDeviceUI, ShowOnlineResourceUI and
 * ShowDownloadingUI swap between three content areas (music content, online browser and download
 * tasks), each collapsing the other two. Lazily created controls are kept in fields and reused,
 * and the process exits when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.UIControls;
using DrateVan.PhonTunes.UserControls;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.Common;
using System.Threading;
using DrateVan.PhonTunes.player;
using DrateVan.PhonTunes.LocalLibMgr;
using System.Web;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace DrateVan.PhonTunes
{
    public partial class MainViewWindow : Window
    {
        #region Member variables
        /// <summary>
        /// Application-wide view model taken from App in the constructor. It becomes the
        /// DataContext on the first activation, and every handler reads the current library,
        /// playlist and phone selection from it.
        /// </summary>
        private MainViewModel _viewModel = null;
        /// <summary>
        /// Raised once, about one second after construction, from a DispatcherTimer tick. The
        /// handler list is read at tick time, so handlers added after the constructor returns still
        /// receive it.
        /// </summary>
        public event EventHandler ReadyToShow;
        /// <summary>
        /// Created on the first phone selection and reused after that. DeviceContent switches
        /// between this control and a DevicePlaylistUserControl when moving into and back out of a
        /// library's playlists.
        /// </summary>
        private DeviceLibrariesUserControl _librariesUserControl = null;
        /// <summary>
        /// The header whose template currently shows the sort arrow. Clicking it again flips the
        /// direction; clicking another header resets this one to the normal template and takes its
        /// place.
        /// </summary>
        private GridViewColumnHeader _currentSorterColumnHeader = null;
        /// <summary>
        /// File names from the last confirmed open-file dialog, filled in dialog_FileOk.
        /// </summary>
        private List<string> _userSelectedFiles = null;
        /// <summary>
        /// Built in dialog_FileOk while the file dialog is still open, then shown by
        /// OnAddMusicToLibrary once the dialog returns. It stays null until a file dialog has been
        /// confirmed at least once.
        /// </summary>
        private TransferDialogViewModel _transferFromLocalViewModel = null;
        /// <summary>
        /// The music item under the last right-click in the grid. OnEditingMusicProperties and
        /// OnOpenFileLocation act on this item rather than on the grid selection.
        /// </summary>
        private MusicDataModel _rightClickedMusic = null;      
        /// <summary>
        /// Created lazily by ShowDownloadingUI and kept as the content of
        /// DownloadingTasksContentControl.
        /// </summary>
        private DownloadTasksManagementUserControl _downloadTasksUserControl = null;
        /// <summary>
        /// Created together with _browserOverlay by LoadBrowserOverlay. ShowOnlineResourceUI takes
        /// a null value here to mean the browser has not been loaded yet.
        /// </summary>
        private WebBrowserMonitor _monitor = null;
        /// <summary>
        /// Hosts the web browser inside WebBrowserHolder. It is hidden when switching to the device
        /// or download views and shown again with the online view.
        /// </summary>
        private WebBrowserOverlayWF _browserOverlay;
        /// <summary>
        /// Group-type popup, created on the first click of the view filter button and reused on
        /// later clicks.
        /// </summary>
        private SelectSonglistGroupTypeWindow _groupTypeWindow = null;
        #endregion Member variables

        #region Data Binding

        #endregion Data Binding

        #region Constructor

        /// <summary>
        /// Wires the view model and control events and starts the ReadyToShow timer. DataContext is
        /// not set here; OnActivated sets it.
        /// </summary>
        public MainViewWindow()
        {
            // Must run first so that named elements such as DeviceContentExpandButton,
            // NoMusicUserControl and musicGridView exist before the handlers below are attached to
            // them.
            InitializeComponent();

            // Main View Model Initializetion.
            _viewModel = (System.Windows.Application.Current as App).MainViewModel;

            // When the first phone appears, the device pane is expanded only while the music
            // content view is showing. The online and download views set IsShowingMusicContent to
            // false.
            _viewModel.FirstMobileDeviceLoaded += (d,e) =>
            {
                if (_viewModel.IsShowingMusicContent)
                {
                    DeviceContentExpandButton.IsChecked = true;
                }
            };

            // The select-all checkbox binds to the library object itself as its Source, so its
            // bindings have to be rebuilt each time SelectedLibrary is replaced.
            _viewModel.DeviceViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "SelectedLibrary")
                {
                    SetSelectCheckBoxStatusBinding();
                }
            };

            // Caps the window at the desktop work area, which is the screen minus the taskbars, so
            // the borderless window cannot be sized past it.
            this.MaxWidth = SystemParameters.WorkArea.Width;
            this.MaxHeight = SystemParameters.WorkArea.Height;    
            // Dragging is done by the window itself because it has no border. MaximizeWindow
            // removes this handler and RestoreWindow adds it back.
            this.MouseLeftButtonDown +=new MouseButtonEventHandler(MainViewWindow_MouseLeftButtonDown);
            this.StateChanged += new EventHandler(MainViewWindow_StateChanged);

            // The empty-library placeholder offers two actions: adding files through the open-file
            // flow, and editing the synced folders, after which the local folder library is
            // reloaded.
            NoMusicUserControl.AddingMusic += new EventHandler(OnAddingMusicToLocalFolderLibrary);
            NoMusicUserControl.SyncingLocalFolders += new EventHandler((d, e) =>
            {
                // Shown modally without an Owner, unlike OnSettingSyncingDirectories, which sets
                // this window as Owner.
                LocalLibPathMgrWnd wnd = new LocalLibPathMgrWnd();
                wnd.ShowDialog();
                RefreshLocalFolderLibrary();
            });

            // Stretches the last grid column to fill the remaining width each time the grid
            // changes size.
            musicGridView.SizeChanged += (s, e) =>
                {
                    UtilityHelper.ExtendGridViewLastColumn(musicGridView);
                };

            // The download progress button opens the download tasks view in place of the current
            // content.
            DownloadProgressButtonControl.OnOpeningDownloadManagementUI += (d, e) =>
            {
                ShowDownloadingUI();
            };

            // Use a timer to delay raising ReadyToShow.
            var delayLoadingTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            // The timer stops itself on its first tick, so ReadyToShow is raised only once.
            delayLoadingTimer.Tick += (d,e) =>
            {
                delayLoadingTimer.Stop();
                // Raised only if someone subscribed; with no subscribers the tick just stops the
                // timer.
                if (ReadyToShow != null)
                {
                    ReadyToShow(this, new EventArgs());
                }
            };
            delayLoadingTimer.Start();
        }
        #endregion Constructor


        #region Events
        // Event on Link PlaylistUserControl to Window DataContext.
        protected override void OnActivated(EventArgs e)
        {
            // Activated fires each time the window regains focus. The null DataContext check
            // limits the binding and the default selection to the first activation.
            if (this.DataContext == null)
            {
                this.DataContext = _viewModel;

                // Form initialization - Default to select first library after form is loaded.
                if (ComputerLibrariesTreeView != null && ComputerLibrariesTreeView.ItemContainerGenerator != null)
                {
                    // ContainerFromIndex returns null when the tree has not generated its item
                    // containers yet; in that case no library is selected by default.
                    TreeViewItem tvItem = ComputerLibrariesTreeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                    if (tvItem != null)
                    {
                        // Selecting and expanding the first top-level node gives the same
                        // selection state as a user click on the first library.
                        tvItem.IsSelected = true;
                        tvItem.IsExpanded = true;
                    }
                }
            }
            // The base call runs on every activation, including the first.
            base.OnActivated(e);
        }

        // This is for main window dragging, since it has no border.
        private void MainViewWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, so it is called only for the
            // Pressed state.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }


        /// <summary>
        /// Only the Maximized and Normal states are handled; minimizing changes nothing here.
        /// </summary>
        private void MainViewWindow_StateChanged(object sender, EventArgs e)
        {
            // Covers maximizing through the system (for example a double-click or a keyboard
            // shortcut) as well as through the custom buttons.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                maxButton.Visibility = Visibility.Collapsed;
                restoreButton.Visibility = Visibility.Visible;
            }
            else if (this.WindowState == System.Windows.WindowState.Normal)
            {
                // Returning to Normal resets the device pane to its default width of 280 pixels,
                // the same value RestoreWindow sets.
                DeviceZoneLayoutRoot.Width = 280;
            }
        }

        /// <summary>
        /// Saves the download cache first so download information is written before shutdown. It
        /// then logs and ends the whole process with exit code 0 after the base handler has run.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            DownloadInfoCache.GetCache().Save();
            base.OnClosing(e);

            PInvoke.UILogicFunctionsMapping.LogError("Closing....");
            Environment.Exit(0);
        }
        #endregion Events

        #region private methods

        /// <summary>
        /// One handler serves all the custom title-bar buttons and dispatches on the sender's
        /// element Name; a name not listed does nothing.
        /// </summary>
        private void BorderImageButton_Click(object sender, RoutedEventArgs e)
        {
            string name = (sender as FrameworkElement).Name;

            ContextMenu menu = null;
            switch (name)
            {
                // Closing stops the player and hides the window at once. It then unloads the
                // transfer context on a worker thread while a 5000 ms timer acts as a deadline.
                // The timer tick closes the window whether or not unloading has finished.
                case "closeButton":

                    this.player.Uninit();

                    Hide();

                    // Declared before both lambdas so the timer tick can reach the worker thread
                    // that it may have to abort.
                    Thread cleanupThread = null;
                    var cleanupTimer = new DispatcherTimer();
                    cleanupTimer.Interval = TimeSpan.FromMilliseconds(5000);

                    // Used to handle closing.
                    bool isUnloaded = false;

                    // If the worker has not set isUnloaded within 5 seconds, its thread is aborted
                    // before Close runs.
                    cleanupTimer.Tick += (d, e1) =>
                        {
                            cleanupTimer.Stop();

                            if (!isUnloaded)
                            {
                                if (cleanupThread != null)
                                {
                                    cleanupThread.Abort();
                                }
                            }

                            // Close leads into OnClosing, which saves the download cache and exits
                            // the process.
                            this.Close();
                        };

                    // The worker starts the timer just before unloading, so the 5 second deadline
                    // counts from the start of the unload.
                    cleanupThread = new Thread(delegate()
                    {
                        cleanupTimer.Start();

                        PhonTunesMusicTransferController.GetController().UnloadTransferContext();
                        isUnloaded = true;
                    });

                    cleanupThread.Start();

                    break;

                case "moreButton":
                    // Opens the MoreContextMenu resource directly below the clicked button.
                    menu = this.FindResource("MoreContextMenu") as ContextMenu;
                        menu.Placement = PlacementMode.Bottom;
                        menu.PlacementTarget = (sender as FrameworkElement);
                        menu.IsOpen = true;
                    break;

                case "restoreButton":
                    RestoreWindow();
                    break;

                case "minButton":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;

                case "maxButton":
                    MaximizeWindow();
                    break;
            }
        }

        /// <summary>
        /// Fills the work area by setting size and position directly, not WindowState, so the state
        /// stays Normal. Dragging is turned off while the window is in this filled state.
        /// </summary>
        private void MaximizeWindow()
        {
            this.Height = SystemParameters.WorkArea.Height;
            this.Width = SystemParameters.WorkArea.Width;
            this.Left = SystemParameters.WorkArea.Left;
            this.Top = SystemParameters.WorkArea.Top;
            // Removing with a new delegate instance works because delegates compare equal when
            // they have the same target and method.
            this.MouseLeftButtonDown -= new MouseButtonEventHandler(MainViewWindow_MouseLeftButtonDown);
            restoreButton.Visibility = Visibility.Visible;
            maxButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Restores a fixed 1000 by 660 size centred in the work area. For example, a 1920 by 1040
        /// work area gives Left (1920 - 1000) / 2 = 460 and Top (1040 - 660) / 2 = 190.
        /// </summary>
        private void RestoreWindow()
        {
            this.Height = 660;
            this.Width = 1000;
            this.Top = (SystemParameters.WorkArea.Height - this.Height) / 2;
            this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
            // Adds back the drag handler that MaximizeWindow removed.
            this.MouseLeftButtonDown += new MouseButtonEventHandler(this.MainViewWindow_MouseLeftButtonDown);
            // If the window was Maximized, setting Normal raises StateChanged, which also applies
            // the 280 pixel device pane width.
            this.WindowState = System.Windows.WindowState.Normal;
            restoreButton.Visibility = Visibility.Collapsed;
            maxButton.Visibility = Visibility.Visible;
            this.Margin = new Thickness(0);
            DeviceZoneLayoutRoot.Width = 280;
        }

        /// <summary>
        /// Handles selection of either a library node or a playlist node in the computer tree; the
        /// selected element's DataContext tells them apart. It makes the matching library
        /// DeviceViewModel.SelectedLibrary, moves the LibraryPlaylistsLoaded subscription to that
        /// library, sets or clears its selected playlist and refreshes the filter.
        /// </summary>
        private void ComputerLibrariesTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // Any tree selection leaves the online or download view and returns to the music
            // content view.
            ShowDeviceUI();
            ShowOnlineResourceToggleButton.IsChecked = false;

            // OriginalSource is the element that was actually selected. It can be a nested
            // playlist item rather than the sender, because Selected bubbles up the tree.
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            // Set when SelectedLibrary is replaced. At the end, the window's current sort type and
            // direction are then copied into the newly selected library.
            bool bStatusDirty = false;
            
            // Unsubscribe event while updating the selection.
            musicGridView.SelectionChanged -= new SelectionChangedEventHandler(musicGridView_SelectionChanged);

            if (element.DataContext is PhonTunesLibraryViewModel)
            {
                var viewModel = element.DataContext as PhonTunesLibraryViewModel;

                // A library node that is not in LibrariesViewModel is ignored, which leaves the
                // selection and filter unchanged.
                if (_viewModel.DeviceViewModel.LibrariesViewModel.Contains(viewModel))
                {
                    // Unsubscribe library events of last selected.
                    if (_viewModel.DeviceViewModel.SelectedLibrary != null)
                    {
                        // The old library stops refreshing the filter when its playlists load.
                        _viewModel.DeviceViewModel.SelectedLibrary.LibraryPlaylistsLoaded -= SelectedLibrary_LibraryPlaylistsLoaded;
                    }


                    if (!object.Equals(_viewModel.DeviceViewModel.SelectedLibrary, viewModel))
                    {
                        _viewModel.DeviceViewModel.SelectedLibrary = viewModel;
                        bStatusDirty = true;
                    }

                    // Subscribe library events of current selected.
                    _viewModel.DeviceViewModel.SelectedLibrary.LibraryPlaylistsLoaded -= SelectedLibrary_LibraryPlaylistsLoaded;
                    _viewModel.DeviceViewModel.SelectedLibrary.LibraryPlaylistsLoaded += SelectedLibrary_LibraryPlaylistsLoaded;

                    _viewModel.SetActionButtonsState();

                    // Selecting a library node clears any playlist that was selected inside it.
                    _viewModel.DeviceViewModel.SelectedLibrary.SelectedPlaylist = null;

                    // While playlists are still loading, the refresh is left to
                    // SelectedLibrary_LibraryPlaylistsLoaded, which the subscription above will
                    // call once loading ends.
                    if (!_viewModel.DeviceViewModel.SelectedLibrary.LoadingPlaylists)
                    {
                        _viewModel.RefreshFilter();
                    }
                }
            }
            else
            {
                // Any node that is not a library is treated as a playlist and cast to
                // PlayListDataModel.
                var selectedPlaylist = element.DataContext as PlayListDataModel;

                // When continue listening or lately played, the SelectedLibrary will be null.
                // Set library to the one holding the selected playlist to avoid some unexpected problem.
                if (_viewModel.DeviceViewModel.SelectedLibrary == null)
                {
                    // Only reached when no library is selected. The owning library is found by
                    // searching each library's PlaylistsViewModel for the playlist.
                    var currentLibView = _viewModel.DeviceViewModel.LibrariesViewModel.FirstOrDefault(l => l.PlaylistsViewModel.Contains(selectedPlaylist));

                    _viewModel.DeviceViewModel.SelectedLibrary = currentLibView;
                    _viewModel.DeviceViewModel.SelectedLibrary.LibraryPlaylistsLoaded -= SelectedLibrary_LibraryPlaylistsLoaded;
                    _viewModel.DeviceViewModel.SelectedLibrary.LibraryPlaylistsLoaded += SelectedLibrary_LibraryPlaylistsLoaded;
                }


                // If the current library owns the playlist, only the playlist selection changes.
                // Otherwise the owning library is looked up, given the playlist, and made
                // SelectedLibrary.
                if (_viewModel.DeviceViewModel.SelectedLibrary.PlaylistsViewModel.Contains(selectedPlaylist))
                {
                    _viewModel.DeviceViewModel.SelectedLibrary.SelectedPlaylist = selectedPlaylist;
                }
                else
                {
                    // Find corresponding library and playlist
                    foreach (var library in _viewModel.DeviceViewModel.LibrariesViewModel)
                    {
                        if (library.PlaylistsViewModel.Contains(selectedPlaylist))
                        {
                            library.SelectedPlaylist = selectedPlaylist;

                            // Unsubscribe library events of last selected.
                            if (_viewModel.DeviceViewModel.SelectedLibrary != null)
                            {
                                _viewModel.DeviceViewModel.SelectedLibrary.LibraryPlaylistsLoaded -= SelectedLibrary_LibraryPlaylistsLoaded;
                            }

                            if (!object.Equals(_viewModel.DeviceViewModel.SelectedLibrary, library))
                            {
                                _viewModel.DeviceViewModel.SelectedLibrary = library;
                                bStatusDirty = true;
                            }

                            // Subscribe library events of current selected.
                            _viewModel.DeviceViewModel.SelectedLibrary.LibraryPlaylistsLoaded -= SelectedLibrary_LibraryPlaylistsLoaded;
                            _viewModel.DeviceViewModel.SelectedLibrary.LibraryPlaylistsLoaded += SelectedLibrary_LibraryPlaylistsLoaded;

                            _viewModel.SetActionButtonsState();

                            // Stops at the first library that holds the playlist.
                            break;
                        }
                    }

                }

                // Unlike the library branch, this refresh does not check LoadingPlaylists.
                _viewModel.RefreshFilter();
            }

            // Clears the grid selection while the SelectionChanged handler is detached, so no
            // items are unmarked in the model.
            musicGridView.SelectedIndex = -1;

            // Re-subscribe event.
            musicGridView.SelectionChanged += new SelectionChangedEventHandler(musicGridView_SelectionChanged);


            // Scroll to first item of filter view.
            if (_viewModel.ShowViewFilter)
            {
                // ScrollIntoView needs an item, so an empty filter list is skipped.
                if (FilterListBox.HasItems)
                {
                    FilterListBox.ScrollIntoView(FilterListBox.Items[0]);
                }
            }

            // Reset Current Library Sorter Status.
            if (bStatusDirty)
            {
                // A library newly made current takes over the sort column and direction last
                // chosen in the grid headers.
                var library = _viewModel.DeviceViewModel.SelectedLibrary;
                library.SortColumnType = _viewModel.SortType;
                library.SortDirection = _viewModel.SortDirection;
            }
        }

        /// <summary>
        /// Collapses every top-level library node except the selected one. A library whose
        /// container has not been generated yet gets null from ContainerFromItem and is skipped.
        /// </summary>
        private void CollapseNonSelectedLibrary()
        {
            if (ComputerLibrariesTreeView != null && ComputerLibrariesTreeView.ItemContainerGenerator != null)
            {
                foreach (var item in _viewModel.DeviceViewModel.LibrariesViewModel)
                {
                    if (!item.Equals(_viewModel.DeviceViewModel.SelectedLibrary))
                    {
                        var  treeviewItem = ComputerLibrariesTreeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                        if (treeviewItem != null && treeviewItem.IsExpanded)
                        {
                            treeviewItem.IsExpanded = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attached only to the selected library. It refreshes the filter once that library's
        /// playlists have finished loading.
        /// </summary>
        void SelectedLibrary_LibraryPlaylistsLoaded(object sender, EventArgs e)
        {
            _viewModel.RefreshFilter();
        }

        private void DeviceContentExpandButton_Checked(object sender, RoutedEventArgs e)
        {
            // The toggle button drives the device pane: checked expands it and unchecked collapses
            // it.
            ExpandDeviceLayout();
        }

        private void DeviceContentExpandButton_Unchecked(object sender, RoutedEventArgs e)
        {
            CollapseDeviceLayout();
        }


        // expand the mobile device in local library.
        private void ExpandDeviceLayout()
        {
            // Shows the device pane and its toggle area and narrows MainActionPanel to one grid
            // column.
            DeviceToggleButtonLayout.Visibility = Visibility.Visible;
            // Checking the button here raises DeviceContentExpandButton_Checked, which calls this
            // method again. The second run finds IsChecked already true, so the nesting stops
            // after one level.
            if (DeviceContentExpandButton.IsChecked != true)
            {
                DeviceContentExpandButton.IsChecked = true;
            }

            DeviceZoneLayoutRoot.Visibility = System.Windows.Visibility.Visible;

            // The placeholder column is kept 20 pixels wider than the device pane; a 280 pixel
            // pane gives 300, the same fixed width used when the pane is collapsed.
            PlaceHolderColumn.Width = new GridLength(DeviceZoneLayoutRoot.Width + 20, GridUnitType.Pixel);

            // Layout Main ActionPanel in one column in grid.
            Grid.SetColumnSpan(MainActionPanel, 1);
        }

        // collapse device action panel.
        private void CollapseDeviceLayout()
        {
            // Hides the device pane, clears the phone selection and lets MainActionPanel span two
            // grid columns.
            DeviceZoneLayoutRoot.Visibility = Visibility.Collapsed;
            // Same guard as in ExpandDeviceLayout. Unchecking raises
            // DeviceContentExpandButton_Unchecked, which re-enters this method once and then finds
            // IsChecked already false.
            if (DeviceContentExpandButton.IsChecked != false)
            {
                this.DeviceContentExpandButton.IsChecked = false;
            }
            MobileDeviceListBox.SelectedItem = null;
            DeviceToggleButtonLayout.Visibility = Visibility.Collapsed;

            // The fixed 300 matches a 280 pixel pane plus the 20 pixel gap.
            PlaceHolderColumn.Width = new GridLength(300, GridUnitType.Pixel);

            // Layout Main ActionPanel cross two columns in grid.
            Grid.SetColumnSpan(MainActionPanel, 2);
        }

        // refresh library left column width when device layout resize
        private void DeviceZone_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the 20 pixel gap while the pane is resized, for example a new width of 350
            // gives a 370 pixel column.
            PlaceHolderColumn.Width = new GridLength(e.NewSize.Width + 20, GridUnitType.Pixel);
        }

        /// <summary>
        /// The change is subtracted from the width, so dragging left (a negative change) widens the
        /// pane. A step is refused if the new width would be at or below MinWidth, or would leave
        /// 400 pixels or less for the rest of the window; with a window 1000 wide the pane stays
        /// below 600.
        /// </summary>
        private void DeviceResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double horizontalChange = e.HorizontalChange;
            if ((this.DeviceZoneLayoutRoot.ActualWidth - horizontalChange) <= this.DeviceZoneLayoutRoot.MinWidth)
            {
                e.Handled = true;
            }
            else if ((DeviceZoneLayoutRoot.ActualWidth - horizontalChange) >= this.ActualWidth - 400 )
            {
                e.Handled = true;
            }
            else DeviceZoneLayoutRoot.Width = DeviceZoneLayoutRoot.Width - horizontalChange;
        }

        /// <summary>
        /// On the first selection the libraries control is created and placed in DeviceContent.
        /// Later, a selected phone reloads that control and sends an open playlist control back. A
        /// cleared selection empties DeviceContent only when the phone it showed is no longer in
        /// MobileDevices.
        /// </summary>
        private void MobileDeviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DeviceContent.Content == null)
            {
                // The control may already exist while DeviceContent is empty, after a removed
                // phone cleared it. It is then reused rather than recreated, so its handlers are
                // attached only once.
                if (_librariesUserControl == null)
                {
                    _librariesUserControl = new DeviceLibrariesUserControl();
                    _librariesUserControl.NavigatingToPlaylistView += new EventHandler(librariesUserControl_NavigatingToPlaylistView);
                    _librariesUserControl.TransferMusicToDeviceRequested += new EventHandler(_librariesUserControl_TransferMusicToDeviceRequested);
                }

                _librariesUserControl.SetViewModel(_viewModel.CurrentSelectedMobileDevice);
                DeviceContent.Content = _librariesUserControl;
            }
            else
            {
                if (_viewModel.CurrentSelectedMobileDevice != null)
                {

                    // As in the FirstMobileDeviceLoaded handler, the pane expands only while the
                    // music content view is showing.
                    if (_viewModel.IsShowingMusicContent)
                    {
                        DeviceContentExpandButton.IsChecked = true;
                    }

                    _librariesUserControl.SetViewModel(_viewModel.CurrentSelectedMobileDevice);

                    // Check if current playlist user control navigates back.
                    UserControl control = DeviceContent.Content as UserControl;
                    // A playlist control that is showing is sent back, so a playlist of the
                    // previous phone does not stay on screen.
                    if (control is DevicePlaylistUserControl)
                    {
                        (control as DevicePlaylistUserControl).NavigateBack();
                    }
                }
                else if (!_viewModel.MobileDevices.Contains(_librariesUserControl.DataContext as DeviceViewModel))
                {
                    // The phone shown has gone: its libraries and playlist go with it.
                    DeviceContent.Content = null;
                }
            }
        }

        /// <summary>
        /// Phone-to-phone transfer from the current phone's selected library. The targets are all
        /// other phones that report IsDevicePrepared, and the first of them and its first library
        /// are preselected.
        /// </summary>
        void _librariesUserControl_TransferMusicToDeviceRequested(object sender, EventArgs e)
        {
            // The validator decides whether the request may go ahead at all; if it refuses,
            // nothing is shown.
            if (!Validator.ValidateTransferBetweenDeviceRequest(_viewModel)) return;

            var transferViewModel = new TransferDialogViewModel(_viewModel.CurrentSelectedMobileDevice.SelectedLibrary.LibraryData);
            transferViewModel.WindowTitle = App.GetResourceForKey("Title_To_Other_Device");
            transferViewModel.IsTransferBetweenMobileDevices = true;

            // Except removes the current phone and every unprepared phone. For example, with
            // phones A (current), B (not prepared) and C, only C remains as a target.
            var otherMobileDevices = _viewModel.MobileDevices.Except(_viewModel.MobileDevices.Where((d) => d.Equals(_viewModel.CurrentSelectedMobileDevice) || !d.IsDevicePrepared));
            // With no other prepared phone, no dialog is shown.
            if (otherMobileDevices != null && otherMobileDevices.Count() > 0)
                {
                    transferViewModel.TargetMobileDevices = otherMobileDevices.ToList();
                    transferViewModel.TargetMobileDevice = otherMobileDevices.First();
                    // First requires the target phone to have at least one library.
                    transferViewModel.TargetDevice = transferViewModel.TargetMobileDevice.LibrariesViewModel.First().LibraryData;

                    transferViewModel.PrepareTransfer();

                    TransferDialogWindow transferDialog = new TransferDialogWindow(transferViewModel);
                    transferDialog.ShowDialog();

                    // After at least one song was transferred, the library on the target phone
                    // whose data equals TargetLibrary is refreshed, and the source selection is
                    // cleared.
                    if (transferViewModel.TransferredMusicCount != 0)
                    {
                        var selectedLibrary = transferViewModel.TargetMobileDevice.LibrariesViewModel.FirstOrDefault(f => object.Equals(f.LibraryData, transferViewModel.TargetLibrary));
                        selectedLibrary.RefreshLibrary();

                        transferViewModel.SourceLibrary.UnselectAllMusic();

                        // An open playlist control's grid selection is cleared too, so it matches
                        // the cleared source selection.
                        if (DeviceContent.Content is DevicePlaylistUserControl)
                        {
                            (DeviceContent.Content as DevicePlaylistUserControl).MusicGridView.UnselectAll();
                        }
                    }
                }
        }

        /// <summary>
        /// Puts a new playlist control for the current phone's selected library into DeviceContent.
        /// A fresh control is made on each navigation and replaced when navigating back.
        /// </summary>
        private void librariesUserControl_NavigatingToPlaylistView(object sender, EventArgs e)
        {
            DevicePlaylistUserControl playlistUserControl = new DevicePlaylistUserControl();
            if (_viewModel.CurrentSelectedMobileDevice != null)
            {
                playlistUserControl.NavigatingBack += new EventHandler(playlistUserControl_NavigatingBack);
                playlistUserControl.SetControlDataContext(_viewModel.CurrentSelectedMobileDevice.SelectedLibrary);
                // Transfers started from the playlist view use the same phone-to-phone handler as
                // the libraries view.
                playlistUserControl.TransferMusicToDeviceRequested += new EventHandler(_librariesUserControl_TransferMusicToDeviceRequested);

                DeviceContent.Content = playlistUserControl;
            }
        }

        void playlistUserControl_NavigatingBack(object sender, EventArgs e)
        {
            // Going back shows the reused libraries control again.
            DeviceContent.Content = _librariesUserControl;
        }

        // This method used to implement linkage music list with current SelectedPlaylist.
        private void musicGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Added items are marked as selected in the current playlist, and removed items are
            // unmarked. Entries that are not MusicDataModel are skipped.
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

        // Function while user click gridview columns, to sort list.
        private void SortMusicGridViewByColumn(object sender, RoutedEventArgs e)
        {
            // A newly clicked header switches the sort column and keeps the current direction. The
            // same header clicked again flips between Ascending and Descending. The arrow template
            // then follows the resulting direction.
            PhonTunesLibraryViewModel library = _viewModel.DeviceViewModel.SelectedLibrary;

            GridViewColumnHeader headerClicked = sender as GridViewColumnHeader;
            if (library != null && headerClicked != null)
            {
                // The first header click after startup also lands in this branch, because
                // _currentSorterColumnHeader starts out null.
                if (!object.Equals(_currentSorterColumnHeader, headerClicked))
                {
                    // The header Tag holds the column's SortColumnType value as a string. It is
                    // cast straight to SortColumnType, so the Tag values must match that enum's
                    // values.
                    SortColumnType columnType = (SortColumnType)Convert.ToInt32((sender as FrameworkElement).Tag);

                    // Only the view model's sort settings change here; the library gets them when
                    // it is next selected (see the end of ComputerLibrariesTreeViewItem_Selected).
                    _viewModel.SortType = columnType;

                    if (_currentSorterColumnHeader != null)
                    {
                        // The previously sorted header loses its arrow.
                        _currentSorterColumnHeader.ContentTemplate = musicGridView.FindResource("HeaderTextNormal") as DataTemplate;
                    }

                    _currentSorterColumnHeader = headerClicked;
                }
                else
                {
                    if (_viewModel.SortDirection == ListSortDirection.Ascending)
                    {
                        _viewModel.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        _viewModel.SortDirection = ListSortDirection.Ascending;
                    }

                    _currentSorterColumnHeader = headerClicked;
                }

                // Refresh the header button template.
                string templateResource = _viewModel.SortDirection == ListSortDirection.Ascending ? "HeaderTemplateArrowUp" : "HeaderTemplateArrowDown";
                // For example, clicking Title twice leaves Title with HeaderTemplateArrowDown if
                // the first click kept Ascending.
                _currentSorterColumnHeader.ContentTemplate = musicGridView.FindResource(templateResource) as DataTemplate;
            }
        }

        private void SelectCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            // With no selected library only the checkbox bindings are rebuilt. Each SongsView
            // entry is cast without a null check, so every entry must be a MusicDataModel.
            if (_viewModel.DeviceViewModel.SelectedLibrary != null)
            {
                foreach (var obj in _viewModel.DeviceViewModel.SelectedLibrary.SongsView)
            {
                MusicDataModel data = obj as MusicDataModel;

                if (data.IsSelectedByCurrentPlaylist)
                {
                    data.UnselectMusicInCurrentPlaylist();
                }
            }

                // Unselect all music items in current list.
                musicGridView.UnselectAll();
            }

            // Rebinds so that the checked and three-state values are read from the library's
            // IsAllSongSelected and IsPartiallySelected again.
            SetSelectCheckBoxStatusBinding();
        }

        private void SelectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Marks every unmarked entry of SongsView in the current playlist and selects all grid
            // rows; with no selected library it only rebinds.
            if (_viewModel.DeviceViewModel.SelectedLibrary != null)
            {
            foreach (var obj in _viewModel.DeviceViewModel.SelectedLibrary.SongsView)
            {
                MusicDataModel data = obj as MusicDataModel;

                if (!data.IsSelectedByCurrentPlaylist)
                {
                    data.SelectMusicInCurrentPlaylist();
                }
            }

                // Select all music items in current list.
                musicGridView.SelectAll();
            }

            SetSelectCheckBoxStatusBinding();
        }

        #region TransferClickEvents

        private void MusicCheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void MusicCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void TransferToPCButton_Click(object sender, RoutedEventArgs e)
        {
            // The validator decides whether a phone-to-computer transfer may go ahead at all.
            if (!Validator.ValidateTransferToPCRequest(_viewModel)) return;

            // Needs a selected phone and a selected computer library that is not the LocalFavorite
            // library. The destination playlist is the selected computer playlist only when it is
            // a User playlist; otherwise 0 is passed, which means no playlist.
            if (_viewModel.CurrentSelectedMobileDevice != null && _viewModel.DeviceViewModel.SelectedLibrary != null && _viewModel.DeviceViewModel.SelectedLibrary.LibraryType != PInvoke.LibraryType.LocalFavorite)
            {
                if (_viewModel.CurrentSelectedMobileDevice.SelectedLibrary != null)
                {
                    TransferDialogViewModel transferViewModel = new TransferDialogViewModel(_viewModel.CurrentSelectedMobileDevice.SelectedLibrary.LibraryData);
                    transferViewModel.WindowTitle = App.GetResourceForKey("Title_To_PC");

                    if (_viewModel.DeviceViewModel.SelectedLibrary == null)
                    {
                        transferViewModel.TargetDevice = _viewModel.DeviceViewModel.LibrariesViewModel.First().LibraryData;
                        transferViewModel.DestinationPlaylistId = 0;
                    }
                    else
                    {
                        transferViewModel.TargetDevice = _viewModel.DeviceViewModel.SelectedLibrary.LibraryData;

                        if (_viewModel.DeviceViewModel.SelectedLibrary.SelectedPlaylist != null &&
                            _viewModel.DeviceViewModel.SelectedLibrary.SelectedPlaylist.ListType == PlayListType.User)
                        {
                            transferViewModel.DestinationPlaylistId = _viewModel.DeviceViewModel.SelectedLibrary.SelectedPlaylist.Id;
                        }
                        else
                        {
                            transferViewModel.DestinationPlaylistId = 0;
                        }
                    }

                    // The target is fixed to the selected computer library; the dialog is not
                    // allowed to change it.
                    transferViewModel.CanChooseTarget = false;
                    transferViewModel.IsTransferBetweenMobileDevices = false;

                    transferViewModel.PrepareTransfer();

                    TransferDialogWindow transferPCDialog = new TransferDialogWindow(transferViewModel);
                    transferPCDialog.ShowDialog();

                    // Refreshing and clearing happen only after a transfer that moved at least one
                    // song.
                    if (transferViewModel.TransferredMusicCount != 0)
                    {
                        _viewModel.DeviceViewModel.SelectedLibrary.RefreshLibrary();

                        transferViewModel.SourceLibrary.UnselectAllMusic();

                        if (DeviceContent.Content is DevicePlaylistUserControl)
                        {
                            (DeviceContent.Content as DevicePlaylistUserControl).MusicGridView.UnselectAll();
                        }

                        // Refresh the cover visibility.
                        if (LocalMusicNoMusicCover.Visibility == System.Windows.Visibility.Visible && transferViewModel.TargetLibrary.LibraryType == PInvoke.LibraryType.LocalFolder)
                        {
                            // Re-reads the cover's Visibility binding so the empty-library cover
                            // reflects songs newly copied into the local folder library.
                            LocalMusicNoMusicCover.GetBindingExpression(Border.VisibilityProperty).UpdateTarget();
                        }
                    }
                }
            }
        }

        private void TransferToDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            // The validator decides whether a computer-to-phone transfer may go ahead.
            if (!Validator.ValidateTransferToDeviceRequest(_viewModel)) return;

            // Copies from the selected computer library to the current phone. If the phone has no
            // selected library, its first library is selected and the songs go to no playlist (id
            // 0); otherwise a selected User playlist becomes the destination.
            if (_viewModel.CurrentSelectedMobileDevice != null && _viewModel.DeviceViewModel.SelectedLibrary != null)
            {
                // new feature transfer music to playlist
                ulong playListId = 0;
                if (_viewModel.CurrentSelectedMobileDevice.SelectedLibrary == null)
                {
                    // First requires the phone to have at least one library. The chosen library
                    // then supplies TargetDevice below.
                    _viewModel.CurrentSelectedMobileDevice.SelectedLibrary = _viewModel.CurrentSelectedMobileDevice.LibrariesViewModel.First(); ;
                }
                else
                {
                    if (_viewModel.CurrentSelectedMobileDevice.SelectedLibrary.SelectedPlaylist != null &&
                    _viewModel.CurrentSelectedMobileDevice.SelectedLibrary.SelectedPlaylist.ListType == PlayListType.User)
                    {
                        playListId = _viewModel.CurrentSelectedMobileDevice.SelectedLibrary.SelectedPlaylist.Id;
                    }
                }

                TransferDialogViewModel transferViewModel = new TransferDialogViewModel(_viewModel.DeviceViewModel.SelectedLibrary.LibraryData);
                transferViewModel.WindowTitle = App.GetResourceForKey("Title_To_Device");
                transferViewModel.TargetDevice = _viewModel.CurrentSelectedMobileDevice.SelectedLibrary.LibraryData;
                transferViewModel.DestinationPlaylistId = playListId;

                // The dialog may not change the target phone library.
                transferViewModel.CanChooseTarget = false;

                transferViewModel.PrepareTransfer();

                TransferDialogWindow transferDialog = new TransferDialogWindow(transferViewModel);
                transferDialog.ShowDialog();

                // After a transfer, the phone library is refreshed, an open playlist control is
                // sent back to the library list, and both the source selection and the grid
                // selection are cleared.
                if (transferViewModel.TransferredMusicCount != 0)
                {
                    _viewModel.CurrentSelectedMobileDevice.SelectedLibrary.RefreshLibrary();

                    if (DeviceContent.Content is DevicePlaylistUserControl)
                    {
                        (DeviceContent.Content as DevicePlaylistUserControl).NavigateBack();
                    }

                    transferViewModel.SourceLibrary.UnselectAllMusic();
                    musicGridView.UnselectAll();
                }
            }
        }

        

        #endregion MainActionButton Events

        #region Add music to library
        private void AddMusicToLibraryButton_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar button, the tree context menu and the empty-library control all start
            // this same add-files flow.
            OnAddMusicToLibrary();
        }

        private void OnAddMusicToLibrary()
        {
            // dialog_FileOk builds _transferFromLocalViewModel while the file dialog is still
            // open. Once the dialog closes with files, that view model drives a
            // TransferDialogWindow, and the library it targeted is refreshed.
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Title = App.GetResourceForKey("Title_Add_Music");
            openFileDialog.SupportMultiDottedExtensions = true;
            openFileDialog.DefaultExt = ".mp3";
            openFileDialog.Multiselect = true;
            string defaultMyMusicFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            openFileDialog.InitialDirectory = defaultMyMusicFolder;
            openFileDialog.FileOk += dialog_FileOk;
            // Only mp3, m4a and wav files are offered; multiple selection is allowed.
            openFileDialog.Filter = "Music Files(*.mp3;*.m4a;*.wav)|*.mp3;*.m4a;*.wav";

            openFileDialog.ShowDialog();

            // A new dialog is made on each call, so FileNames is empty after Cancel. The transfer
            // therefore runs only after a confirmed choice, which also means dialog_FileOk has
            // just rebuilt _transferFromLocalViewModel.
            if (openFileDialog.FileNames != null && openFileDialog.FileNames.Count() > 0)
            {
                TransferDialogWindow transferDialog = new TransferDialogWindow(_transferFromLocalViewModel);
                transferDialog.ShowDialog();

                if (_transferFromLocalViewModel.TransferredMusicCount != 0)
                {
                    // The library is matched by comparing its LibraryData with TargetLibrary; if
                    // none matches, nothing is refreshed.
                    var selectedLibrary = _viewModel.DeviceViewModel.LibrariesViewModel.FirstOrDefault(l => l.LibraryData.Equals(_transferFromLocalViewModel.TargetLibrary));

                    if (selectedLibrary != null)
                    {
                        selectedLibrary.RefreshLibrary();
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the user confirms and before the dialog closes. It records the files, uses
        /// the first file's folder as the source path, and targets the selected computer library
        /// with its selected playlist of any type, or the first library with no playlist when none
        /// is selected.
        /// </summary>
        private void dialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var dialog = sender as OpenFileDialog;
            if (dialog != null)
            {
                if (dialog.FileNames != null && dialog.FileNames.Count() > 0)
                {
                    _userSelectedFiles = new List<string>(dialog.FileNames);

                    // FileName is the first selected file. For example, picking a.mp3 and b.mp3
                    // from one music folder gives that folder as LocalFolderSourcePath.
                    FileInfo firstFile = new FileInfo(dialog.FileName);

                    // No source library is passed, because the source is the list of chosen files.
                    _transferFromLocalViewModel = new TransferDialogViewModel(null);
                    _transferFromLocalViewModel.WindowTitle = App.GetResourceForKey("Title_Add_Music");
                    _transferFromLocalViewModel.LocalFolderSourcePath = firstFile.DirectoryName;

                    if (_viewModel.DeviceViewModel.SelectedLibrary != null)
                    {
                        _transferFromLocalViewModel.TargetDevice = _viewModel.DeviceViewModel.SelectedLibrary.LibraryData;

                        // 0 means no playlist.
                        _transferFromLocalViewModel.DestinationPlaylistId = _viewModel.DeviceViewModel.SelectedLibrary.SelectedPlaylist != null ? _viewModel.DeviceViewModel.SelectedLibrary.SelectedPlaylist.Id : 0;
                    }
                    else
                    {
                        _transferFromLocalViewModel.TargetDevice = _viewModel.DeviceViewModel.LibrariesViewModel.First().LibraryData;
                        _transferFromLocalViewModel.DestinationPlaylistId = 0;
                    }

                    // Prepares the transfer from the recorded file list. The dialog itself is
                    // shown later by OnAddMusicToLibrary.
                    _transferFromLocalViewModel.PrepareLocalFolderSourceTransfer(_userSelectedFiles);
                }
            }
        }
        #endregion Add music to library

        private void AddToLocalButton_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons share one routine and differ only in the target library type.
            TransferBetweenLocalLibraries(PInvoke.LibraryType.LocalFolder);
        }

        private void AddToiTunesButton_Click(object sender, RoutedEventArgs e)
        {
            TransferBetweenLocalLibraries(PInvoke.LibraryType.LocaliTunes);
        }

        private void TransferBetweenLocalLibraries(PInvoke.LibraryType targetLibType)
        {
            // Copies the selection from the current computer library, which must be set, to the
            // first library of the given type. A missing iTunes library shows a warning, while a
            // missing local folder library does nothing.
            var transferViewModel = new TransferDialogViewModel(_viewModel.DeviceViewModel.SelectedLibrary.LibraryData);
            transferViewModel.WindowTitle = targetLibType == PInvoke.LibraryType.LocalFolder ?
                App.GetResourceForKey("Title_To_Local") : App.GetResourceForKey("Title_To_iTunes");

            var library = _viewModel.DeviceViewModel.LibrariesViewModel.FirstOrDefault(l => l.LibraryType == targetLibType);
            if (library != null)
            {
                transferViewModel.TargetDevice = library.LibraryData;

                transferViewModel.CanChooseTarget = false;
                // Playlist choice is offered only when the target library lists at least one valid
                // transfer playlist.
                transferViewModel.CanChoosePlaylist = library.LibraryData.ValidTransferPlaylists != null && library.LibraryData.ValidTransferPlaylists.Count > 0;

                transferViewModel.PrepareTransfer();

                TransferDialogWindow transferDialog = new TransferDialogWindow(transferViewModel);
                transferDialog.ShowDialog();

                if (transferViewModel.TransferredMusicCount != 0)
                {
                    library.RefreshLibrary();
                    transferViewModel.SourceLibrary.UnselectAllMusic();
                    // The grid rows are deselected directly, after the source library's own
                    // selection has been cleared.
                    musicGridView.SelectedItems.Clear();

                    if (targetLibType == PInvoke.LibraryType.LocalFolder && LocalMusicNoMusicCover.Visibility == System.Windows.Visibility.Visible)
                    {
                        // Same cover refresh as after a phone-to-computer transfer, limited to the
                        // local folder target.
                        LocalMusicNoMusicCover.GetBindingExpression(Border.VisibilityProperty).UpdateTarget();
                    }
                }
            }
            else
            {
                if (targetLibType == PInvoke.LibraryType.LocaliTunes)
                {
                    (System.Windows.Application.Current as App).NotifyUserWithErrorMessage(App.GetResourceForKey("Error_iTunes_Not_Found"), MessageType.Warning, App.GetResourceForKey("Title_To_iTunes"), MessageDialogButtonType.OK);
                }
            }
        }

        

        #region TreeView Context menu actions

        private void OnCreatingNewPlaylist(object sender, RoutedEventArgs e)
        {
            AddPlaylistViewModel addPLmodel = null;
            try
            {
                // Creates a playlist in the selected computer library, prefilled with a unique
                // default name. Any exception, including the one thrown when no library is
                // selected, ends in a message box.
                addPLmodel = new AddPlaylistViewModel(_viewModel.DeviceViewModel.DeviceDataModel.DeviceId, _viewModel.DeviceViewModel.SelectedLibrary.LibraryType);

                string defaultName = _viewModel.DeviceViewModel.SelectedLibrary.GetUniqeDefaultPlaylistName();
                addPLmodel.PlaylistName = defaultName;

                MusicManagementPopupWindow popupWindow = new MusicManagementPopupWindow(addPLmodel);
                popupWindow.Owner = this;
                popupWindow.ShowDialog();

                // The library is refreshed only if the popup reports that the playlist was
                // created.
                if (addPLmodel.ExecuteResult)
                {
                    _viewModel.DeviceViewModel.SelectedLibrary.RefreshLibrary();
                }
            }
            catch (System.Exception ex)
            {
                // With no selected library a fixed text is shown; otherwise the exception's own
                // message is shown.
                MessageBox.Show(_viewModel.DeviceViewModel.SelectedLibrary == null ? "No select library." : ex.Message);

            }
        }

        private void OnRenamingPlaylist(object sender, RoutedEventArgs e)
        {
            PhonTunesLibraryViewModel library = _viewModel.DeviceViewModel.SelectedLibrary;

            // Returns silently unless there is a selected library with data and a selected
            // playlist.
            if (library == null || library.LibraryData == null || library.SelectedPlaylist == null) return;

            RenamePlaylistViewModel viewModel = new RenamePlaylistViewModel(library.LibraryData.DeviceId, library.LibraryType, library.SelectedPlaylist.Id, library.SelectedPlaylist.PlayListName);
            MusicManagementPopupWindow popupWindow = new MusicManagementPopupWindow(viewModel);
            popupWindow.Owner = this;
            popupWindow.ShowDialog();

            // The library is refreshed only if the rename succeeded.
            if (viewModel.ExecuteResult)
            {
                library.RefreshLibrary();
            }
        }

        private void OnDeletingPlaylist(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation with an extra option to delete the files as well. On Yes, the
            // deletion window runs for the whole selected playlist with that option, and the
            // library is then refreshed whether or not anything was deleted.
            if (_viewModel.DeviceViewModel == null || _viewModel.DeviceViewModel.SelectedLibrary == null) return;

            var viewModel = _viewModel.DeviceViewModel.SelectedLibrary;

            if (viewModel.SelectedPlaylist == null) return;

            string questionMsg = string.Format(App.GetResourceForKey("Delete_Playlist"), viewModel.SelectedPlaylist.PlayListName);
            string option = App.GetResourceForKey("Delete_Playlist_File_Option");

            PhonTunesMessageDialogViewModel messageViewModel =
                new PhonTunesMessageDialogViewModel(questionMsg, MessageType.Warning,
                    App.GetResourceForKey("Title_Delete_Playlist"),
                    MessageDialogButtonType.YesNo,
                    option);

            QuestionForDeletionMusic(messageViewModel);

            // DialogResult is a nullable bool, so a closed dialog with no answer counts as No.
            if (messageViewModel.DialogResult == true)
            {
                bool bDeleteFile = messageViewModel.IsOptionChecked;

                ShowDeleteMusicWindow(true, bDeleteFile);
                viewModel.RefreshLibrary();
            }
        }

        private void OnRefreshingLibrary(object sender, RoutedEventArgs e)
        {
            if (_viewModel.DeviceViewModel.SelectedLibrary != null)
            {
                _viewModel.DeviceViewModel.SelectedLibrary.RefreshLibrary();
            }
        }

        private void OnCheckingLibraryDuplicates(object sender, RoutedEventArgs e)
        {
            PhonTunesLibraryViewModel library = _viewModel.DeviceViewModel.SelectedLibrary;

            if (library != null)
            {
                // The duplicates window works on the selected library's device id and type.
                DisplayDuplicatesViewModel checkDuplicatesViewModel = new DisplayDuplicatesViewModel(library.LibraryData.DeviceId, library.LibraryType);

                CheckDuplicatesWindow checkDuplicatesWindow = new CheckDuplicatesWindow(checkDuplicatesViewModel);

                checkDuplicatesWindow.ShowDialog();

                // The library is refreshed only when at least one duplicate was deleted.
                if (checkDuplicatesViewModel.DuplcateDeletedCount > 0)
                {
                    library.RefreshLibrary();
                }
            }
        }
        #endregion TreeView Context menu actions

        #region MusicGridViewContextMenu Events
        private void OnAddingMusicToPlayList(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag must hold the target playlist id as a boxed ulong. Unboxing
            // needs exactly that type, so an int or string Tag would throw InvalidCastException.
            ulong playlistId = (ulong)(sender as FrameworkElement).Tag;

            PhonTunesLibraryViewModel library = _viewModel.DeviceViewModel.SelectedLibrary;

            if (library != null)
            {
                AddMusicToPlayListViewModel viewModel = new AddMusicToPlayListViewModel(library, playlistId);

                MusicManagementPopupWindow popupWindow = new MusicManagementPopupWindow(viewModel);
                popupWindow.Owner = this;
                popupWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                popupWindow.ShowDialog();

                // The library is refreshed only if the songs were added.
                if (viewModel.ExecuteResult)
                {
                    library.RefreshLibrary();
                }
            }
        }

        private void QuestionForDeletionMusic(PhonTunesMessageDialogViewModel viewModel)
        {
            // Shows the dialog modally and centred. The caller reads the answer back from the view
            // model's DialogResult and IsOptionChecked.
            MessageDialogWindow messageDialog = new MessageDialogWindow(viewModel);
            messageDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageDialog.Owner = this;
            messageDialog.ShowDialog();
        }

        private bool ShowDeleteMusicWindow(bool isDeletingWholeList, bool bDeleteFile)
        {
            // Deletes from the selected library and its selected playlist, which may be null.
            // isDeletingWholeList selects the whole playlist instead of the current selection, and
            // bDeleteFile also removes the files. The return value says whether anything was
            // deleted, and callers use it to decide on a refresh.
            PhonTunesLibraryViewModel library = _viewModel.DeviceViewModel.SelectedLibrary;

            DeleteMusicViewModel viewModel = new DeleteMusicViewModel(library.LibraryData, library.SelectedPlaylist, bDeleteFile, isDeletingWholeList);
            DeleteMusicWindow deleteMusicWindow = new DeleteMusicWindow(viewModel);
            deleteMusicWindow.Owner = this;
            deleteMusicWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            deleteMusicWindow.ShowDialog();

            return viewModel.HasMusicDeleted;
        }

        private void ShowTransferPopupWindow(TransferDialogViewModel transferViewModel)
        {
            // A modal transfer dialog owned by this window. A transfer of at least one song clears
            // both the grid selection and the library's music selection.
            TransferDialogWindow transferWindow = new TransferDialogWindow(transferViewModel);
            transferWindow.Owner = this;
            transferWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            transferWindow.ShowDialog();

            if (transferViewModel.TransferredMusicCount != 0)
            {
                musicGridView.UnselectAll();
                _viewModel.DeviceViewModel.SelectedLibrary.ClearMusicSelection();
            }
        }

        void OnExportingMusicToFolder(object sender, RoutedEventArgs e)
        {
            PhonTunesLibraryViewModel viewModel = _viewModel.DeviceViewModel.SelectedLibrary;

            if (viewModel != null)
            {
                // Validate if there is any music selected....
                bool hasMusicSelected = !(viewModel.LibraryData.SelectedMusicId.Count == 0 && viewModel.PlaylistsViewModel.All(p => p.SelectedMusicIdList.Count == 0));
                if (!hasMusicSelected)
                {
                    (System.Windows.Application.Current as App).NotifyUserWithErrorMessage(
                        App.GetResourceForKey("Error_No_Music_Select"),
                        MessageType.Warning,
                        App.AppName, MessageDialogButtonType.OK);
                }
                else
                {
                    TransferDialogViewModel transferViewModel = new TransferDialogViewModel(viewModel.LibraryData);
                    transferViewModel.WindowTitle = App.GetResourceForKey("Title_Export_Music");
                    // Orientation is set before PrepareTransfer runs; the flags that lock the
                    // target and the playlist choice are set afterwards.
                    transferViewModel.Orientation = TransferOrientation.ToComputer;

                    transferViewModel.PrepareTransfer();
                    transferViewModel.CanChooseTarget = false;
                    transferViewModel.IsTransferBetweenMobileDevices = false;
                    transferViewModel.CanChoosePlaylist = false;

                    ShowTransferPopupWindow(transferViewModel);
                }
            }

        }

        void OnEditingMusicProperties(object sender, RoutedEventArgs e)
        {
            PhonTunesLibraryViewModel library = _viewModel.DeviceViewModel.SelectedLibrary;

            // Edits the item last right-clicked, not the grid selection. The library is refreshed
            // only if the properties were saved.
            if (_rightClickedMusic != null && library != null)
            {
                MusicInfoViewModel viewModel = new MusicInfoViewModel(library.LibraryData.DeviceId, library.LibraryType, 0, _rightClickedMusic, true);

                EditMusicInfoWindow editWindow = new EditMusicInfoWindow(viewModel);
                editWindow.Owner = this;
                editWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                editWindow.ShowDialog();

                if (viewModel.IsPropertiesSaved)
                {
                    library.RefreshLibrary();
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Music DataModel of ContextMenuItem is missing!!!This is the problem..");
            }
        }

        void OnDeletingMusic(object sender, RoutedEventArgs e)
        {
            PhonTunesMessageDialogViewModel viewModel = null;

            PhonTunesLibraryViewModel library = _viewModel.DeviceViewModel.SelectedLibrary;
            int musicCount = 0;

            // The count shown in the question comes from the selected playlist's selection when a
            // playlist is selected, otherwise from the library's selection.
            if (library != null)
            {
                if (library.SelectedPlaylist != null)
                {
                    musicCount = library.SelectedPlaylist.SelectedMusicIdList.Count;
                }
                else
                {
                    musicCount = library.LibraryData.SelectedMusicId.Count;
                }

                // Deleting outside a playlist, from the Unclassfied playlist, or on an AndroidMTP
                // or AndroidStorage library asks a plain Yes/No question and sets file deletion
                // on. Deleting from any other playlist offers the file option as a checkbox
                // instead.
                if (library.SelectedPlaylist == null || library.SelectedPlaylist.ListType == PlayListType.Unclassfied ||
                    library.LibraryType == PInvoke.LibraryType.AndroidMTP ||
                    library.LibraryType == PInvoke.LibraryType.AndroidStorage)
                {
                    string questionMsg = string.Format(App.GetResourceForKey("Delete_From_Device"), musicCount);

                    viewModel = new PhonTunesMessageDialogViewModel(questionMsg, MessageType.Warning,
                        App.GetResourceForKey("Title_Delete_Music"),
                        MessageDialogButtonType.YesNo);
                    viewModel.IsOptionChecked = true;
                }
                else
                {
                    string questionMsg = string.Format(App.GetResourceForKey("Delete_From_Playlist"), musicCount);
                    string option = App.GetResourceForKey("Delete_Playlist_File_Option");

                    viewModel = new PhonTunesMessageDialogViewModel(questionMsg, MessageType.Warning,
                        App.GetResourceForKey("Title_Delete_Music"),
                        MessageDialogButtonType.YesNo, option);
                }

                QuestionForDeletionMusic(viewModel);

                if (viewModel.DialogResult == true)
                {
                    bool bDeleteFile = viewModel.IsOptionChecked;

                    // Returns HasMusicDeleted from the deletion view model; with nothing deleted,
                    // no refresh happens.
                    bool bNeedRefresh = ShowDeleteMusicWindow(false, bDeleteFile);

                    if (bNeedRefresh)
                    {
                        library.RefreshLibrary();

                        // Refresh the cover visibility.
                        if (library.LibraryType == PInvoke.LibraryType.LocalFolder)
                        {
                            // Re-reads the empty-library cover binding after songs are removed
                            // from the local folder library.
                            LocalMusicNoMusicCover.GetBindingExpression(Border.VisibilityProperty).UpdateTarget();
                        }
                    }
                }
            }
        }

        private void OnAddingMusicToPlayerPlaylist(object sender, RoutedEventArgs e)
        {
            // Queues the song from the menu item's DataContext and starts playing it. Both player
            // calls are keyed by the owner library's type cast to uint plus, for playing, the song
            // id.
            MusicDataModel item = ((sender as FrameworkElement).DataContext as MusicDataModel);
            PInvoke.MEDIASONG song = item.GetMediaSongFromDataModel();

            // Nothing is queued or played when no MEDIASONG could be built from the item.
            if (song != null)
            {
                player.AddSong((uint)item.Owner.LibraryType, song);
                player.PlaySong((uint)item.Owner.LibraryType, item.Id);
            }
        }
        #endregion MusicGridViewContextMenu Events

        private void FavoriteToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox state maps straight onto the item's favorite state; a missing
            // MusicDataModel does nothing.
            MusicDataModel item = (sender as FrameworkElement).DataContext as MusicDataModel;
            if (item != null)
            {
                item.AddToFavorite();
            }
        }
        private void FavoriteToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            MusicDataModel item = (sender as FrameworkElement).DataContext as MusicDataModel;
            if (item != null)
            {
                item.RemoveFromFavorite();
            }
        }

        #region PlaylistActionButtons Events
        private void OnPlayingSelectedPlaylist(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).IsEnabled = false;
            
            // Queues every song of the playlist bound to the sender, then plays the first one. The
            // sender is disabled while this runs and enabled again afterwards.
            PlayListDataModel item = (sender as FrameworkElement).DataContext as PlayListDataModel;
            if (item != null)
            {
                AddPlaylistToPlayer(item);
            }

            // The first song is played only after the whole playlist has been queued.
            MusicDataModel song = item.Songs.FirstOrDefault();
            if (song != null)
            {
                player.PlaySong((uint)song.Owner.LibraryType, song.Id);
            }

            (sender as FrameworkElement).IsEnabled = true;
        }

        private void OnAddingSelectedPlaylist(object sender, RoutedEventArgs e)
        {
            // Queues the playlist's songs without starting playback.
            PlayListDataModel item = (sender as FrameworkElement).DataContext as PlayListDataModel;
            if (item != null)
            {
                AddPlaylistToPlayer(item);
            }
        }
        #endregion PlaylistActionButtons Events

        private void AddPlaylistToPlayer(PlayListDataModel playlistDataModel)
        {
            // A null playlist or null Songs adds nothing. Songs whose MEDIASONG cannot be built
            // are skipped.
            if (playlistDataModel != null)
            {
                if (playlistDataModel.Songs != null)
                {
                    foreach (var item in playlistDataModel.Songs)
                    {
                        PInvoke.MEDIASONG song = item.GetMediaSongFromDataModel();;
                        if (song != null)
                        {
                            player.AddSong((uint)item.Owner.LibraryType, song);
                        }
                    }
                }
            }
        }

        #region ItemContainerStyle Events
        private void FavoriteToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void OnMusicFavoriteStateChanging(object sender, MouseButtonEventArgs e)
        {
            // Toggles the favorite state of the row's item and marks the event handled, so later
            // handlers of this mouse event skip it.
            MusicDataModel item = (sender as FrameworkElement).DataContext as MusicDataModel;

            if (item.IsFavorited)
            {
                item.RemoveFromFavorite();
            }
            else
            {
                item.AddToFavorite();
            }

            e.Handled = true;
        }

        private void OnMusicItemPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Records the item for the context menu actions and selects its row, so menu commands
            // that act on the selection include it.
            MusicDataModel item = (sender as FrameworkElement).DataContext as MusicDataModel;
            _rightClickedMusic = item;

            if (item != null)
            {
                (sender as ListViewItem).IsSelected = true;
            }
        }

        private void OnPlaylistItemPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Makes the right-clicked tree node the selection that the playlist context menu
            // commands then read.
            var item = sender as TreeViewItem;
            if (!item.IsSelected)
            {
                item.IsSelected = true;
            }
        }

        private void OnMusicItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Queues the item and plays it by id. PlaySong is called even when no MEDIASONG could
            // be built, unlike OnAddingMusicToPlayerPlaylist.
            MusicDataModel item = (sender as FrameworkElement).DataContext as MusicDataModel;
            if (item != null)
            {
                PInvoke.MEDIASONG song = item.GetMediaSongFromDataModel();
                if (song != null)
                {
                    player.AddSong((uint)item.Owner.LibraryType, song);
                }
                player.PlaySong((uint)item.Owner.LibraryType, item.Id);
            }
        }
        #endregion ItemContainerStyle Events

        private void OnSearchingInComputerDeviceCurrentView(object sender, RoutedEventArgs e)
        {
            // The keyword is handed to the selected library, which filters its own view; with no
            // selected library the text is ignored.
            string keyword = SearchTextBox.Text;

            var library = _viewModel.DeviceViewModel.SelectedLibrary;
            if (library != null)
            {
                library.SearchKeyword = keyword;
            }
        }

        private void ResizeWindowThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Each axis changes on its own, and only while the result stays between the minimum
            // size and the work area. For example, width 1000 with a change of +50 and a 1920 work
            // area becomes 1050, while a step below MinWidth is dropped.
            if (this.Width + e.HorizontalChange <= SystemParameters.WorkArea.Width && this.Width + e.HorizontalChange >= this.MinWidth)
            {
                this.Width += e.HorizontalChange;
            }

            if (this.Height + e.VerticalChange <= SystemParameters.WorkArea.Height && this.Height + e.VerticalChange >= this.MinHeight)
            {
                this.Height += e.VerticalChange;
            }

        }

        private void ResizeWindowThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {

        }

        private void FilterViewCheckBox_Check(object sender, RoutedEventArgs e)
        {
            // Marks every music entry of SongsView in the current playlist, skipping other
            // entries, and leaves the grid selection alone.
            var library = _viewModel.DeviceViewModel.SelectedLibrary;
            if (library != null)
            {
                foreach (var obj in library.SongsView)
                {
                    MusicDataModel data = obj as MusicDataModel;

                    if (data != null)
                    {
                        if (!data.IsSelectedByCurrentPlaylist)
                        {
                            data.SelectMusicInCurrentPlaylist();
                        }
                    }
                }
            }
        }

        private void FilterViewCheckBox_Uncheck(object sender, RoutedEventArgs e)
        {
            // Unmarks every music entry of SongsView that is marked, skipping other entries and
            // leaving the grid selection unchanged.
            var library = _viewModel.DeviceViewModel.SelectedLibrary;
            if (library != null)
            {
                foreach (var obj in library.SongsView)
                {
                    MusicDataModel data = obj as MusicDataModel;

                    if (data != null)
                    {
                        if (data.IsSelectedByCurrentPlaylist)
                        {
                            data.UnselectMusicInCurrentPlaylist();
                        }
                    }
                }
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the group-type popup under the button, showing the current grouping.
        /// </summary>
        private void ViewFilterToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (_groupTypeWindow == null)
            {
                _groupTypeWindow = new SelectSonglistGroupTypeWindow(_viewModel);
            }
            FrameworkElement button = sender as FrameworkElement;
            // The popup opens at the button's bottom-left corner: the point (0, ActualHeight)
            // converted to screen coordinates. It shows the grouping that matches the current view
            // type.
            _groupTypeWindow.ShowType(button.PointToScreen(new Point(0, button.ActualHeight)), GetSongListGroupType());
        }

        private void FilterListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Applies the chosen album or artist filter to the selected library; other items or no
            // library do nothing.
            if (FilterListBox.SelectedItem != null)
            {
                LibraryMusicViewFilter filter = FilterListBox.SelectedItem as LibraryMusicViewFilter;
                if (filter != null)
                {
                    if (_viewModel.DeviceViewModel.SelectedLibrary != null)
                    {
                        _viewModel.DeviceViewModel.SelectedLibrary.DoFilterInFilterView(filter);
                    }
                }
            }
        }

        /// <summary>
        /// Generate Current View Type.
        /// </summary>
        private SonglistGroupType GetSongListGroupType()
        {
            // ByAlbums maps to Album and ByArtists to Artist; None and any other value map to
            // Song.
            switch (_viewModel.ViewType)
            {
                case FilterViewType.ByAlbums:
                    return SonglistGroupType.Album;
                case FilterViewType.ByArtists:
                    return SonglistGroupType.Artist;
                case FilterViewType.None:
                default:
                    return SonglistGroupType.Song;
            }
        }

        private void NoDeviceImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Expands the device pane only if it is not already visible.
            if (DeviceZoneLayoutRoot.Visibility != Visibility.Visible)
            ExpandDeviceLayout();
        }

        // Open File Location.
        private void OnOpenFileLocation(object sender, RoutedEventArgs e)
        {
            // Uses the right-clicked item. Explorer's /select switch opens the folder with the
            // file highlighted, and the quotes keep paths with spaces together. If the file no
            // longer exists, nothing happens.
            MusicDataModel data = _rightClickedMusic;
            if(System.IO.File.Exists(data.File))
            {
                string arguments = string.Format("/select, \"{0}\"", data.File);
                Process.Start("explorer.exe", arguments);
            }
        }

        // Add Music To Library - this is kind of context menu on Treeviewitem.
        private void OnAddingMusicToLibrary(object sender, RoutedEventArgs e)
        {
            OnAddMusicToLibrary();
        }

        private void ComputerLibrariesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A tree selection change clears both the search box and the library's keyword, so a
            // search does not carry over.
            SearchTextBox.Text = string.Empty;
            if (_viewModel.DeviceViewModel.SelectedLibrary != null)
            {
                _viewModel.DeviceViewModel.SelectedLibrary.SearchKeyword = string.Empty;
            }
        }

        private void OnAddingMusicToLocalFolderLibrary(object sender, EventArgs e)
        {
            OnAddMusicToLibrary();
        }

        private void OnSettingSyncingDirectories(object sender, RoutedEventArgs e)
        {
            // Owned modal window. The local folder library is read again afterwards because it is
            // built from these folders.
            LocalLibPathMgrWnd wnd = new LocalLibPathMgrWnd();
            wnd.Owner = this;
            wnd.ShowDialog();
            RefreshLocalFolderLibrary();
        }

        /// <summary>
        /// The local folder library is made of the synced folders, so it is read again after
        /// they change.
        /// </summary>
        private void RefreshLocalFolderLibrary()
        {
            // Only the first LocalFolder library is refreshed; if there is none, nothing happens.
            var library = _viewModel.DeviceViewModel.LibrariesViewModel.FirstOrDefault(l => l.LibraryType == PInvoke.LibraryType.LocalFolder);
            if (library != null)
            {
                library.RefreshLibrary();
            }
        }

        private void OnWritingReview(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.GetController().OpenWriteReview();
        }

        private void OnOpeningOnlineHelp(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.GetController().OpenHelpPage();
        }

        private void OnOpeningAboutWindow(object sender, RoutedEventArgs e)
        {
            // Modal about window owned by this window.
            AboutWindow wnd = new AboutWindow();
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        private void OnOpeningWebSite(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.GetController().OpenUrl("home");
        }

        private void ResizeWindowThumb_DragCompleted_1(object sender, DragCompletedEventArgs e)
        {

        }

        private void selectAllCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The bindings are set when the checkbox loads and again whenever SelectedLibrary
            // changes.
            SetSelectCheckBoxStatusBinding();
        }

        private void SetSelectCheckBoxStatusBinding()
        {
            // Binds IsChecked to IsAllSongSelected and IsThreeState to IsPartiallySelected, both
            // read from the current library object as the binding source.
            Binding binding = new Binding("IsAllSongSelected");
            Binding thressStatebinding = new Binding("IsPartiallySelected");

            binding.Source = _viewModel.DeviceViewModel.SelectedLibrary;
            thressStatebinding.Source = _viewModel.DeviceViewModel.SelectedLibrary;

            selectAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, binding);
            selectAllCheckBox.SetBinding(CheckBox.IsThreeStateProperty, thressStatebinding);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void OnOpenLatestVersionPage(object sender, RoutedEventArgs e)
        {
            // Asks the version controller to open its upgrade page.
            VersionFunctionController.sOpenUrl("upgrade");
        }

        private void musicGridView_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        private void ComputerLibrariesTreeView_Expanded(object sender, RoutedEventArgs e)
        {
            (e.OriginalSource as TreeViewItem).IsSelected = true;
            // Expanding a node also selects it and folds the other libraries, so only one library
            // stays open.
            CollapseNonSelectedLibrary();
        }

        private void GridViewColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        private void ShowResourceUI(object sender, RoutedEventArgs e)
        {
            // The resource toggle button switches to the online view.
            ShowOnlineResourceUI();
        }

        private void ShowDeviceUI()
        {
            // Enable device expanded.
            DeviceContentExpandButton.IsChecked = true;
            // Switches to the music content view and selects the first phone if one is connected.
            // HasNoMobileDeviceConnected is recomputed from MobileDevices.
            _viewModel.IsShowingMusicContent = true;

            MusicContentGrid.Visibility = Visibility.Visible;
            _viewModel.HasNoMobileDeviceConnected = _viewModel.MobileDevices.Count == 0;
            if (!_viewModel.HasNoMobileDeviceConnected)
            {
                _viewModel.CurrentSelectedMobileDevice = _viewModel.MobileDevices.First();
            }
            MobileDeviceListBox.Visibility = Visibility.Visible;
            DownloadingTasksContentControl.Visibility = Visibility.Collapsed;
            OnlineResourceContentContainer.Visibility = Visibility.Collapsed;

            // The browser overlay is hidden explicitly, separate from hiding its content
            // container.
            if (_browserOverlay != null)
            {
                _browserOverlay.HideBrowser();
            }
        }

        private void ShowOnlineResourceUI()
        {
            // The browser is loaded the first time the online view is opened.
            if (_monitor == null)
            {
                LoadBrowserOverlay();
            }

            _viewModel.IsShowingMusicContent = false;
            DeviceContentExpandButton.IsChecked = false;

            MusicContentGrid.Visibility = Visibility.Collapsed;
            // Forced to false here whether or not phones are connected.
            _viewModel.HasNoMobileDeviceConnected = false;
            DeviceToggleButtonLayout.Visibility = Visibility.Collapsed;
            MobileDeviceListBox.Visibility = Visibility.Collapsed;
            DownloadingTasksContentControl.Visibility = Visibility.Collapsed;
            OnlineResourceContentContainer.Visibility = Visibility.Visible;

            // Clears the tree selection so that choosing the same library or playlist later raises
            // Selected again and returns to the music view.
            if (ComputerLibrariesTreeView.SelectedItem != null)
            {
                // A library node is deselected through its container, a playlist node through its
                // model's IsSelected property.
                if (ComputerLibrariesTreeView.SelectedItem is PhonTunesLibraryViewModel)
                {
                    (ComputerLibrariesTreeView.ItemContainerGenerator.ContainerFromItem(ComputerLibrariesTreeView.SelectedItem) as TreeViewItem).IsSelected = false;
                }
                else
                {
                    (ComputerLibrariesTreeView.SelectedItem as PlayListDataModel).IsSelected = false;
                }
            }

            if (_browserOverlay != null)
            {
                _browserOverlay.ShofBrowser();
            }
        }

        private void ShowDownloadingUI()
        {
            // Created once and kept as the content of the download area.
            if (_downloadTasksUserControl == null)
            {
                _downloadTasksUserControl = new DownloadTasksManagementUserControl();
                DownloadingTasksContentControl.Content = _downloadTasksUserControl;
            }

            _viewModel.IsShowingMusicContent = false;
            DeviceContentExpandButton.IsChecked = false;
            _viewModel.HasNoMobileDeviceConnected = false;
            // Unchecks the online toggle so it no longer shows as active.
            ShowOnlineResourceToggleButton.IsChecked = false;

            MobileDeviceListBox.Visibility = Visibility.Collapsed;
            MusicContentGrid.Visibility = Visibility.Collapsed;
            OnlineResourceContentContainer.Visibility = Visibility.Collapsed;
            DownloadingTasksContentControl.Visibility = Visibility.Visible;

            // The tree selection is cleared the same way as in ShowOnlineResourceUI.
            if (ComputerLibrariesTreeView.SelectedItem != null)
            {
                if (ComputerLibrariesTreeView.SelectedItem is PhonTunesLibraryViewModel)
                {
                    (ComputerLibrariesTreeView.ItemContainerGenerator.ContainerFromItem(ComputerLibrariesTreeView.SelectedItem) as TreeViewItem).IsSelected = false;
                }
                else
                {
                    (ComputerLibrariesTreeView.SelectedItem as PlayListDataModel).IsSelected = false;
                }
            }

            if (_browserOverlay != null)
            {
                _browserOverlay.HideBrowser();
            }
        }

        private void LoadBrowserOverlay()
        {
            // Creates the overlay inside WebBrowserHolder, opens the page named by the
            // Music_Home_Page resource, and wraps the browser in a WebBrowserMonitor. The monitor
            // becomes the online container's DataContext.
            _browserOverlay = new WebBrowserOverlayWF(WebBrowserHolder);
            var wb = _browserOverlay.WebBrowser;
            wb.Navigate(new Uri(App.GetResourceForKey("Music_Home_Page")));

            _monitor = new WebBrowserMonitor(wb);
            this.OnlineResourceContentContainer.DataContext = _monitor;
        }

        #region Navigate between Webpages.

        private void OnNavigateBack(object sender, RoutedEventArgs e)
        {
            // _monitor is set only after the online view has been opened once.
            _monitor.NavigateBack();
        }

        private void OnNavigateForward(object sender, RoutedEventArgs e)
        {
            _monitor.NavigateForward();
        }

        private void OnRefreshing(object sender, RoutedEventArgs e)
        {
            _monitor.Refresh();
        }

        private void OnStopNavigating(object sender, RoutedEventArgs e)
        {
            _monitor.StopNavigating();
        }
        #endregion Navigate between Webpages.

        private void UrlButton_Click(object sender, RoutedEventArgs e)
        {
            DownloadTaskUrlViewWindow wnd = new DownloadTaskUrlViewWindow();
            wnd.Owner = this;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Lists the tasks the monitor has collected in a modal window owned by this one.
            var tasks = _monitor.GetTasks();
            wnd.AppendTasks(tasks);

            wnd.ShowDialog();          
        }

        /// <summary>
        /// A click on a checked toggle would normally uncheck it. Handling the event keeps it
        /// checked, and the online view is shown again if it is hidden.
        /// </summary>
        private void PreviewOnlineToggleButtonLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If currently checked, then expand view.
            if ((sender as ToggleButton).IsChecked == true)
	        {
                if (OnlineResourceContentContainer.Visibility == Visibility.Collapsed)
                {
                    ShowOnlineResourceUI();
                }

                e.Handled = true;
	        }
        }

        private void OnOpeningUpdatePage(object sender, RoutedEventArgs e)
        {
            // A borderless, non-resizable window sized to the update control is built in code and
            // shown modally over this window.
            Window updateWindow = new Window
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            updateWindow.Content = new CheckUpdateUserControl(new UpdateDialogViewModel());
            updateWindow.ShowDialog();
        }

        private void UrlTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                string url = UrlTextBox.Text;
                if (!url.StartsWith("http:", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    url = "http://" + url;
                }

                try
                {
                    var escapedUrl = HttpUtility.UrlPathEncode(url);
                    _browserOverlay.WebBrowser.Navigate(escapedUrl);
                }
                catch
                {
                    (System.Windows.Application.Current as App).NotifyUserWithErrorMessage(string.Format("Failed to navigate to site {0}", UrlTextBox.Text), MessageType.Failure, App.AppName, MessageDialogButtonType.OK);                    
                }
            }
        }

        private void GoingHome(object sender, RoutedEventArgs e)
        {
            // The monitor handles going back to the home page.
            _monitor.GoHome();
        }

        #endregion Private members
    }
}
