/*
 * Main window view model: it tracks one computer device and a list of connected phones, and
 * exposes the flags, grouping, sorting and version text the view binds to. Connection events from
 * the transfer controller arrive in OnDeviceStateChanged, which runs one at a time behind an
 * AutoResetEvent and posts every change to the phone list onto the UI dispatcher. Each new device
 * loads its libraries and raises DeviceViewModelPrepared. For the computer, that picks a default
 * library, updates the add buttons and raises ComputerDeviceReadyToShow. Grouping and sorting
 * changes are pushed down to the computer's selected library, so those paths need DeviceViewModel
 * and its SelectedLibrary to be set first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.UserControls;
namespace DrateVan.PhonTunes.ViewModel
{
    using System.Windows.Controls;
    using System.Windows.Threading;

    /// <summary>
    /// Also implements ISonglistGroupSelChangeImp, so the song list can report grouping choices
    /// through UserChangeSonglistGroupType.
    /// </summary>
    public class MainViewModel : BindableBase, ISonglistGroupSelChangeImp
    {
        #region Data Members.
        MusicViewType _currentViewType = MusicViewType.MusicView;
        /// <summary>
        /// Created signalled, so it acts as a one-at-a-time gate: the first OnDeviceStateChanged
        /// call passes and each later call waits until the previous one calls Set.
        /// </summary>
        private AutoResetEvent _lock; 
        /// <summary>
        /// The computer device; OnDeviceStateChanged assigns this field directly rather than the
        /// property, so no DeviceViewModel change notification is raised at that point.
        /// </summary>
        DeviceViewModel _deviceViewModel;
        PhonTunesMusicTransferController _controller;
        public event EventHandler ComputerDeviceReadyToShow;
        ObservableCollection<DeviceViewModel> _mobileDevices;
        public event EventHandler FirstMobileDeviceLoaded;
        DeviceViewModel _currentSelectedMobileDevice;
        bool _canRefreshDevice;
        bool _canSearchMusic;
        bool _canTransferToPC;
        bool _canTransferToDevice;
        bool _canAddMusicToLocalLibrary;
        bool _canAddMusicToLocaliTunes;
        /// <summary>
        /// Starts true so the view shows its empty state until the first phone is added.
        /// </summary>
        bool _hasNoMobileDeviceConnected=true;
        FilterViewType _viewType;
        string _viewFilterName;
        LibraryMusicViewFilter _viewFilter;
        SortColumnType _sortColumnType = SortColumnType.Default;
        ListSortDirection _sortDirection = ListSortDirection.Ascending;
        #endregion

        #region Devices

        public DeviceViewModel DeviceViewModel
        {
            get { return _deviceViewModel; }
            set
            {
                SetProperty(ref _deviceViewModel, value, "DeviceViewModel");
            }
        }

        public ObservableCollection<DeviceViewModel> MobileDevices
        {
            get
            {
                if (_mobileDevices == null)
                {
                    _mobileDevices = new ObservableCollection<DeviceViewModel>();
                    // Keeps both transfer flags equal to whether any phone is listed, posted to
                    // the dispatcher so it runs on the UI thread after the change: adding the
                    // first phone sets both to true, removing the last sets both to false.
                    _mobileDevices.CollectionChanged += (s, args) =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            CanTransferToDevice = _mobileDevices.Count > 0;
                            CanTransferToPC = _mobileDevices.Count > 0;
                        }));
                    };
                }
                return _mobileDevices;
            }
            // A collection assigned here never passes through the null branch of the getter, so it
            // gets no handler that updates the transfer flags.
            set
            {
                SetProperty(ref _mobileDevices, value, "MobileDevices");
            }
        }

        public DeviceViewModel CurrentSelectedMobileDevice
        {
            get { return _currentSelectedMobileDevice; }
            set
            {
                SetProperty(ref _currentSelectedMobileDevice, value, "CurrentSelectedMobileDevice");
            }
        }

        #endregion

        #region Life Circle

        public MainViewModel()
        {
            // True means initially signalled, so the first device event is not blocked.
            _lock = new AutoResetEvent(true);
            // Set before any device event can arrive, so the first phone can be auto-selected and
            // the empty state restored.
            IsShowingMusicContent = true;
            _controller = PhonTunesMusicTransferController.GetController();
            _controller.DeviceStateChanged += new EventHandler<IOSDeviceConnectionStateChangedEventArgs>(OnDeviceStateChanged);
        }
        
        /// <summary>
        /// Forwards to the shared controller; the constructor only subscribes to device events, so
        /// starting the controller's transfer context is this separate call.
        /// </summary>
        public void InitTransferContext()
        {
            _controller.InitTransferContext();
        }

        private void OnDeviceStateChanged(object sender, IOSDeviceConnectionStateChangedEventArgs e)
        {            
            // Waits until any earlier event has finished; the Set in finally releases the gate
            // even when an exception escapes, so later events are not stuck waiting.
            _lock.WaitOne();
            try
            {
                if (e.IsNewDevice)//be connected
                {
                    PhonTunesDeviceDataModel deviceDataModel = _controller.GetPhonTunesDeviceDataModel(e.DeviceId);
                    // Only the computer fills the single DeviceViewModel slot, and a later
                    // computer event replaces it; devices of Unknown type are ignored.
                    if (deviceDataModel.DeviceType == DeviceType.Computer)
    				{
    					_deviceViewModel = new DeviceViewModel(deviceDataModel);
                        _deviceViewModel.DeviceViewModelPrepared += new EventHandler(OnDeviceViewModelPrepared);
                        // The handler is attached before loading; when the load reports
                        // DeviceViewModelPrepared, OnDeviceViewModelPrepared chooses a default
                        // library and raises ComputerDeviceReadyToShow.
                        _deviceViewModel.LoadLibrarys();
                    }
                    else if (deviceDataModel.DeviceType!= DeviceType.Unknown)
                    {
                        if (MobileDevices == null)
                        {
                            MobileDevices = new ObservableCollection<DeviceViewModel>();                        
                        }
                        DeviceViewModel connectedMobileDevice = new DeviceViewModel(deviceDataModel);
                        //if this device is already there, replace it.
                        DeviceViewModel device = MobileDevices.FirstOrDefault((m) => m.DeviceDataModel.DeviceId == e.DeviceId);
                        // A reconnect of an id already listed queues removal of the old entry
                        // ahead of the new add; its prepared handler is detached first so the
                        // stale entry no longer sets IsDevicePrepared.
                        if (device != null)
                        {
                            device.DeviceViewModelPrepared -= new EventHandler(OnMobileDeviceViewModelPrepared);
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => MobileDevices.Remove(device)));
                        }
                        // List changes happen on the UI thread because the collection is bound to the
                        // view; the removal above and this lambda run later, in that order, after the
                        // lock is released.
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            MobileDevices.Add(connectedMobileDevice);     
                            HasNoMobileDeviceConnected = false;
                            // Count is 1 only when this is the sole phone, so the first phone is
                            // selected (while music content is showing) and
                            // FirstMobileDeviceLoaded fires. Because removal runs first, a
                            // reconnect of the only phone [A] gives [A'], which is selected again
                            // and raises the event again.
                            if (MobileDevices.Count == 1)
                            {
                                if (IsShowingMusicContent)
                                {
                                    CurrentSelectedMobileDevice = connectedMobileDevice;
                                }
                                if (FirstMobileDeviceLoaded != null)
                                {
                                    FirstMobileDeviceLoaded(this, new EventArgs());
                                }
                            }
                        }));
                        // LoadLibrarys runs here on the event thread while the list insertion
                        // above is only queued, so the device can begin loading before it appears
                        // in the list.
                        connectedMobileDevice.LoadLibrarys();
                        connectedMobileDevice.DeviceViewModelPrepared += new EventHandler(OnMobileDeviceViewModelPrepared);
                    }
                }
                else
                {
                    // An unplug whose id is not listed, such as the computer's, does nothing.
                    DeviceViewModel removedDevice = MobileDevices.FirstOrDefault((m) =>m.DeviceDataModel.DeviceId == e.DeviceId);
                    if (removedDevice != null)
                    {
                        removedDevice.DeviceViewModelPrepared -= new EventHandler(OnMobileDeviceViewModelPrepared);
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            // Before removing the selected phone, the selection moves to its
                            // neighbour: the previous entry when it is last, otherwise the next one.
                            // For devices [A,B,C], removing C selects B and removing A selects B.
                            // Removing a phone that is not selected leaves the selection alone.
                            if (MobileDevices.Count > 1 && removedDevice == CurrentSelectedMobileDevice)
                            {
                                int index = MobileDevices.IndexOf(removedDevice);
                                if (index == MobileDevices.Count - 1)
                                {
                                    CurrentSelectedMobileDevice = MobileDevices[index - 1];
                                }
                                else
                                {
                                    CurrentSelectedMobileDevice = MobileDevices[index + 1];
                                }
                            }
                            else if (MobileDevices.Count <= 1)
                            { 
                                //the only connected device has gone.
                                if (IsShowingMusicContent)
                                {
                                    // When music content is not showing, the flag stays false
                                    // after the last phone leaves.
                                    HasNoMobileDeviceConnected = true;
                                }
                            }
                            // Removal comes after the reselection so IndexOf and the neighbour
                            // lookup still see the old list.
                            MobileDevices.Remove(removedDevice);
                        }));
                    }
                }
            }
            finally
            {
                _lock.Set();
            }
        }

        private void OnDeviceViewModelPrepared(object sender, EventArgs e)
        {
            // Runs when the computer's libraries are loaded or refreshed; the first library becomes
            // selected while none is, so SelectedLibrary is set before the button state reads it.
            CanRefreshDevice = true;
            if (DeviceViewModel.SelectedLibrary == null)
            {
                DeviceViewModel.SelectedLibrary = DeviceViewModel.LibrariesViewModel.FirstOrDefault();
            }
            SetActionButtonsState();
            // A computer view model that was replaced by a newer connection still updates the
            // buttons here, but only the current one announces readiness.
            if (object.Equals(sender,_deviceViewModel))
            {
                if (ComputerDeviceReadyToShow != null)
                {
                    ComputerDeviceReadyToShow(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// The sender is expected to be a DeviceViewModel; the flag marks a phone whose libraries
        /// have loaded.
        /// </summary>
        private void OnMobileDeviceViewModelPrepared(object sender, EventArgs e)
        {
            DeviceViewModel dev = sender as DeviceViewModel;
            dev.IsDevicePrepared = true;
        }

      
        #endregion

        #region View Status Bindings.

        public bool CanRefreshDevice
        {
            get { return _canRefreshDevice; }
            set
            {
                SetProperty(ref _canRefreshDevice, value, "CanRefreshDevice");
            }
        }

        public bool CanSearchMusic
        {
            get { return _canSearchMusic; }
            set
            {
                SetProperty(ref _canSearchMusic, value, "CanSearchMusic");
            }
        }

        public MusicViewType CurrentViewType
        {
            get { return _currentViewType; }
            set
            {
                SetProperty(ref _currentViewType, value, "CurrentViewType");
            }
        }
        
        public bool CanTransferToPC
        {
            get { return _canTransferToPC; }
            set
            {
                SetProperty(ref _canTransferToPC, value, "CanTransferToPC");
            }
        }
        public bool CanTransferToDevice
        {
            get { return _canTransferToDevice; }
            set 
            {
                SetProperty(ref _canTransferToDevice, value, "CanTransferToDevice");
            }
        }

        public bool CanAddMusicToLocalLibrary
        {
            get { return _canAddMusicToLocalLibrary; }
            set
            {
                SetProperty(ref _canAddMusicToLocalLibrary, value, "CanAddMusicToLocalLibrary");
            }
        }
        public bool CanAddMusicToLocaliTunes
        {
            get { return _canAddMusicToLocaliTunes; }
            set
            {
                SetProperty(ref _canAddMusicToLocaliTunes, value, "CanAddMusicToLocaliTunes");
            }
        }

        public bool HasNoMobileDeviceConnected
        {
            get { return _hasNoMobileDeviceConnected; }
            set
            {
                SetProperty(ref _hasNoMobileDeviceConnected, value, "HasNoMobileDeviceConnected");
            }
        }

        /// <summary>
        /// Both flags read the computer's selected library, so it must be set. For example, a
        /// LocaliTunes library gives CanAddMusicToLocaliTunes false and CanAddMusicToLocalLibrary
        /// true, and a library of any other type enables both.
        /// </summary>
        internal void SetActionButtonsState()
        {
            CanAddMusicToLocaliTunes = _deviceViewModel.SelectedLibrary.LibraryType != LibraryType.LocaliTunes;
            CanAddMusicToLocalLibrary = _deviceViewModel.SelectedLibrary.LibraryType != LibraryType.LocalFolder;            
        }
        internal static bool CheckMusicIsFavorited(MusicDataModel musicDataModel)
        {
            return false;
        }
        /// <summary>
        /// Switching grouping reloads the filters for the selected library and applies the first
        /// one, or falls back to the ungrouped search when there are none. With no library
        /// selected yet, only the grouping changes.
        /// </summary>
        public void SetCurrentViewType(FilterViewType viewType)
        {
            // The notifications and the label update only when the grouping actually changes, but
            // the filter reload below runs every time, which RefreshFilter relies on.
            if (ViewType != viewType)
            {
                ViewType = viewType;
                // ShowViewFilter is computed from ViewType and has no setter, so its change is
                // announced by hand.
                OnPropertyChanged("ShowViewFilter");
                ViewFilterName = GetViewFilterName();
               
            }
            if (DeviceViewModel.SelectedLibrary != null)
            {
                DeviceViewModel.SelectedLibrary.GetFilters(viewType);
                LibraryMusicViewFilter filter = DeviceViewModel.SelectedLibrary.ViewFilters.FirstOrDefault();
                if (filter != null)
                {
                    // The first filter is marked selected and applied; switching to ByAlbums with
                    // three album filters shows the songs of the first album filter.
                    ViewFilter = filter;
                    ViewFilter.IsSelected = true;
                    DeviceViewModel.SelectedLibrary.DoFilterInFilterView(ViewFilter);
                }
                else
                {
                    DeviceViewModel.SelectedLibrary.DoSearchInDefaultView();
                }
            }
        }

        /// <summary>
        /// Returns Album or Artist for the active grouping, and an empty string for None or any
        /// other value, which leaves the filter label blank.
        /// </summary>
        string GetViewFilterName()
        {
            switch (ViewType)
            {
                case FilterViewType.ByAlbums:
                    return "Album";
                case FilterViewType.ByArtists:
                    return "Artist";
                case FilterViewType.None:
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the selected library to its ungrouped search results without changing ViewType
        /// or the stored ViewFilter.
        /// </summary>
        public void RestoreView()
        {
            if (DeviceViewModel.SelectedLibrary != null)
            {
                DeviceViewModel.SelectedLibrary.DoSearchInDefaultView();
            }
        }
        public FilterViewType ViewType
        {
            get { return _viewType; }
            set
            {
                SetProperty(ref _viewType, value, "ViewType");                
            }
        }


        public string ViewFilterName
        {
            get { return _viewFilterName; }
            set
            {
                SetProperty(ref _viewFilterName, value, "ViewFilterName");
            }
        } 
        public LibraryMusicViewFilter ViewFilter
        {
            get { return _viewFilter; }
            set
            {                
                SetProperty(ref _viewFilter, value, "ViewFilter");
            }
        }

        /// <summary>
        /// Re-runs SetCurrentViewType with the unchanged type, which skips the notifications and
        /// only reloads and re-applies the filters.
        /// </summary>
        internal void RefreshFilter()
        {
            SetCurrentViewType(ViewType);
        }
        public bool ShowViewFilter
        {
            get { return ViewType != FilterViewType.None; }
        }
        #endregion

        #region Version Info
        public string CurrentVersion
        {
            get
            {
                // A controller CurrentVersion of 1.2 gives Ver1.2.
                return string.Format("Ver{0}", VersionFunctionController.GetController().CurrentVersion);
            }
        }
        public bool HasNewVersion
        {
            get
            {
                VersionFunctionController controller = VersionFunctionController.GetController();
                if (!string.IsNullOrEmpty(controller.LatestVersion))
                {
                    // Any difference counts, not only a higher number: current 1.2 and latest 1.3
                    // give true, and equal strings give false. An empty or null latest value
                    // returns false before any comparison.
                    return !string.Equals(controller.CurrentVersion,controller.LatestVersion);
                }
                return false;
            }
        }

        public string LatestVersion
        {
            get
            {
                if (HasNewVersion)
                {
                    // The resource text is used as a format string with the latest version as its
                    // argument; without a newer version the plain resource text is returned.
                    return string.Format(App.GetResourceForKey("MainWindow_UpgradVersion"), VersionFunctionController.GetController().LatestVersion);
                }
                else
                {
                    return App.GetResourceForKey("MainWindow_LatestVersion");
                }
            }
        }
        #endregion

        #region ISonglistGroupSelChangeImp Members

        /// <summary>
        /// Album and Artist map to their groupings; Song and any unrecognised value clear the
        /// grouping.
        /// </summary>
        public void UserChangeSonglistGroupType(SonglistGroupType eType)
        {
            switch (eType)
            {
                case SonglistGroupType.Album:
                    SetCurrentViewType(FilterViewType.ByAlbums);
                    break;
                case SonglistGroupType.Artist:
                    SetCurrentViewType(FilterViewType.ByArtists);
                    break;
                case SonglistGroupType.Song:
                default:
                    SetCurrentViewType(FilterViewType.None);
                    break;
            }
        }
        #endregion

        public SortColumnType SortType
        {
            get
            {
                return _sortColumnType;
            }
            set
            {
                // Pushed to the computer's selected library only when SetProperty returns true, so
                // setting the same column again does nothing; DeviceViewModel and its
                // SelectedLibrary must be set.
                if (SetProperty(ref _sortColumnType,value,"SortType"))
                {
                    _deviceViewModel.SelectedLibrary.SortColumnType = _sortColumnType;
                }
            }
        }

        public ListSortDirection SortDirection
        {
            get
            {
                return _sortDirection;                
            }
            set
            {
                // Same rule as SortType: a direction reaches the selected library only when
                // SetProperty returns true.
                if (SetProperty(ref _sortDirection, value, "SortDirection"))
                {
                    _deviceViewModel.SelectedLibrary.SortDirection = _sortDirection;
                }
            }
        }

        private bool _isShowingMusicContent;
        /// <summary>
        /// Plain property with no change notification. OnDeviceStateChanged reads it to decide
        /// whether a first phone is auto-selected and whether the empty-state flag is raised when
        /// the last phone leaves.
        /// </summary>
        public bool IsShowingMusicContent
        {
            get => _isShowingMusicContent;
            set => _isShowingMusicContent = value;
        }
    }

    /// <summary>
    /// Pairs the newly selected phone with the one selected before it; both values are set only
    /// through the constructor.
    /// </summary>
    public class SelectedMobileDeviceChangedEventArgs : EventArgs
    {
        private DeviceViewModel _newDevice;
        public DeviceViewModel NewDevice
        {
            get => _newDevice;
            private set => _newDevice = value;
        }

        private DeviceViewModel _previousDevice;
        public DeviceViewModel PreviousDevice
        {
            get => _previousDevice;
            private set => _previousDevice = value;
        }

        public SelectedMobileDeviceChangedEventArgs(DeviceViewModel newDevice, DeviceViewModel previousDevice)
        {
            NewDevice = newDevice;
            PreviousDevice = previousDevice;
        }
    }
}
