/*
 * Keeps the main window's view of connected music sources (a local-library entry,
 * ITunesLibraryDataModel and phone models) and the currently selected source and playlist, and
 * exposes flags that drive the panes, status overlay and transfer buttons. Attach and detach
 * events from PhonTunesMusicTransferController reach OnDeviceStateChanged and are applied to
 * Devices through the WPF dispatcher. Selecting a source or playlist starts a load when it is
 * flagged for reload and sets ShowInfo and StatusType, which the load-completion handlers clear
 * later. Music operations pass the selected source and playlist ids to the controller, so
 * InitTransferContext has to run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using DrateVan.PhonTunes.Common;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using DrateVan.PhonTunes.DataModel;
using System.Diagnostics;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ConvertMusic;
using System.Windows;
using System.Windows.Threading;

namespace DrateVan.PhonTunes.ViewModel
{
    public class MainWindowViewModel : BindableBase, INotifyPropertyChanged
    {

        #region properties for view to bind

        /// <summary>
        /// Read once from VersionFunctionController when the view model is built; later changes
        /// come only through the setter.
        /// </summary>
        private bool isPurchasedVersion = VersionFunctionController.IsPurchasedVersion;
        public bool IsPurchasedVersion
        {
            get { return isPurchasedVersion; }
            set
            {
                if (isPurchasedVersion != value)
                {
                    isPurchasedVersion = value;
                    this.OnPropertyChanged("IsPurchasedVersion");

                }
            }
        }
        /// <summary>
        /// ShowLocalLibrary and ShowMusicList are set as a pair by OnCurrentSelectedSourceChanged;
        /// a playlist source shows the music list, and AndroidInvalidDeviceDataModel shows neither
        /// pane.
        /// </summary>
        private bool _showLocalLibrary = false;
        public bool ShowLocalLibrary
        {
            get { return _showLocalLibrary; }
            set
            {
                if (_showLocalLibrary != value)
                {
                    _showLocalLibrary = value;
                    OnPropertyChanged("ShowLocalLibrary");
                }
            }
        }

        private bool _showMusicList = false;
        public bool ShowMusicList
        {
            get { return _showMusicList; }
            set
            {
                if (_showMusicList != value)
                {
                    _showMusicList = value;
                    OnPropertyChanged("ShowMusicList");
                }
            }
        }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Devices is assigned through its property so that the CollectionChanged handler is
        /// attached from the start.
        /// </summary>
        public MainWindowViewModel()
        {
            Devices = new ObservableCollection<TransferSourceDataModel>();
            // NameFilterCondition is left at its default here, while the lazy getter and the reset
            // on source change set it to string.Empty.
            _filterCondition = new MusicFilterCondition()
            {
                IsNameFilteringRequired = false,
                IsStatusFilteringRequired = false
            };
            
        }

        #endregion

        #region Common Operation and functions for all view

       
        private ObservableCollection<TransferSourceDataModel> _devices;
        public ObservableCollection<TransferSourceDataModel> Devices
        {
            get
            {
                return _devices;
            }

            // The new collection must not be null, because its CollectionChanged event is
            // subscribed right away; the old collection's handler is removed first so it stops
            // raising notifications.
            set
            {
                if (_devices != value)
                {
                    if (_devices != null)
                    {
                        _devices.CollectionChanged -= _devices_CollectionChanged;

                    }
                    _devices = value;
                    _devices.CollectionChanged += _devices_CollectionChanged;
                    this.OnPropertyChanged("Devices");

                }
            }
        }

        /// <summary>
        /// Raises a change for ValidTargetSourceCollection only when the first added item is a
        /// PlayListSourceDataModel; removals leave NewItems null and raise nothing, and
        /// ValidTargetDeviceSourceCollection is not notified here.
        /// </summary>
        void _devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                if (e.NewItems.Count > 0)
                {
                    if (e.NewItems[0] is PlayListSourceDataModel)
                    {
                        this.OnPropertyChanged("ValidTargetSourceCollection");
                    }
                }
            }
        }

        private TransferSourceDataModel _currentSelectedSource;
        public TransferSourceDataModel CurrentSelectedSource
        {
            get
            {
                return _currentSelectedSource;
            }

            set
            {
                if (_currentSelectedSource != value)
                {
                    // The previous playlist source is collapsed and detached from DeviceLoadDone,
                    // so that only the newly selected source can raise
                    // CurrentSelectedSourceShouldExpand.
                    if (_currentSelectedSource != null && _currentSelectedSource is PlayListSourceDataModel)
                    {
                        (_currentSelectedSource as PlayListSourceDataModel).IsExpanded = false;
                        (_currentSelectedSource as PlayListSourceDataModel).DeviceLoadDone -= sourceDataModel_DeviceLoadDone;
                    }
                    _currentSelectedSource = value;
                    this.OnPropertyChanged("CurrentSelectedSource");


                    // Runs after the change notification, so bindings already see the new source
                    // when the panes, status, filter and button flags are updated.
                    this.OnCurrentSelectedSourceChanged();
                }
            }
        }

        void MainWindowViewModel_DeviceLoadDone(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Picks the panes and status for the new selection, subscribes to its load completion,
        /// resets the filter and sets the transfer buttons; a null selection changes none of these.
        /// </summary>
        private void OnCurrentSelectedSourceChanged()
        {
            if (CurrentSelectedSource != null)
            {
                Debug.WriteLine(string.Format("{0} : Selected Source Changed, new source name is {1}", DateTime.Now, CurrentSelectedSource.Name));
                PlayListSourceDataModel dataModel = CurrentSelectedSource as PlayListSourceDataModel;
                if (dataModel != null)
                {
                    ShowLocalLibrary = false;
                    ShowMusicList = true;
                    // A loading source shows the scanning overlay until its load finishes; a
                    // source that is already loaded hides the overlay straight away.
                    if (dataModel.NeedReload)
                    {
                        ShowInfo = true;
                        StatusType = DeviceStatusType.DeviceScanning;
                        dataModel.StartLoadingDevice();
                    }
                    else
                    {
                        ShowInfo = false;
                        StatusType = DeviceStatusType.Ok;
                    }
                    dataModel.IsExpanded = true;
                    // Paired with the unsubscribe in the CurrentSelectedSource setter, so at most
                    // one source has this handler attached at any time.
                    dataModel.DeviceLoadDone += sourceDataModel_DeviceLoadDone;
                }
                else if (CurrentSelectedSource is AndroidInvalidDeviceDataModel)
                {
                    // A device that cannot be read as a playlist source shows only the
                    // AndroidMassiveStorage status, with both panes hidden.
                    ShowInfo = true;
                    ShowLocalLibrary = false;
                    ShowMusicList = false;
                    StatusType = DeviceStatusType.AndroidMassiveStorage;
                }
                else
                {
                    ShowMusicList = false;
                    ShowLocalLibrary = true;
                }

                
                // A fresh, empty filter is set on every source change, and the FilterCondition
                // setter passes it on to the selected playlist.
                FilterCondition = new MusicFilterCondition()
                {
                    IsNameFilteringRequired = false,
                    NameFilterCondition = string.Empty,
                    IsStatusFilteringRequired = false
                };

                // dataModel is null for a non-playlist source, which takes the all-false branch of
                // GetActionButtonStateBySourceType.
                GetActionButtonStateBySourceType(dataModel);
            }
        }

        /// <summary>
        /// The sender is ignored; the event is raised only while the selection is still a playlist
        /// source, so the view can expand it.
        /// </summary>
        void sourceDataModel_DeviceLoadDone(object sender, EventArgs e)
        {
            if (_currentSelectedSource != null && _currentSelectedSource is PlayListSourceDataModel)
            {
                if (CurrentSelectedSourceShouldExpand != null)
                {
                    CurrentSelectedSourceShouldExpand(this, new EventArgs());
                }
            }
        }

        public event EventHandler CurrentSelectedSourceShouldExpand;

        /// <summary>
        /// The parameter is already typed PlayListSourceDataModel, so the outer test fails only for
        /// null.
        /// </summary>
        private void GetActionButtonStateBySourceType(PlayListSourceDataModel dataModel)
        {
            // IOSDeviceDataModel turns on all four actions, ITunesLibraryDataModel only the
            // transfer to another device, any other playlist source all four, and null none.
            if (dataModel is PlayListSourceDataModel)
            {

                if (dataModel is IOSDeviceDataModel)
                {
                    AllowDisplayDuplicates = true;
                    AllowTransferToComputer = true;
                    AllowTransferToiTunes = true;
                    AllowTransferToOtherDevice = true;
                }
                else if (dataModel is ITunesLibraryDataModel)
                {
                    AllowTransferToOtherDevice = true;
                    AllowTransferToiTunes = false;
                    AllowTransferToComputer =false;
                    AllowDisplayDuplicates = false;
                }
                else
                {
                    AllowTransferToOtherDevice = true;
                    AllowTransferToiTunes = true;
                    AllowTransferToComputer = true;
                    AllowDisplayDuplicates = true;
                    
                }
            }
            else
            {
                AllowTransferToOtherDevice = false;
                AllowTransferToiTunes = false;
                AllowTransferToComputer = false;
                AllowDisplayDuplicates = false;
            }
            
            
        }

        private PlayListDataModel _currentSelectedPlayList;
        /// <summary>
        /// The old playlist's IsSelected is cleared before the switch; setting null clears that
        /// flag and does nothing more.
        /// </summary>
        public PlayListDataModel CurrentSelectedPlayList
        {
            get
            {
                return _currentSelectedPlayList;
            }

            set
            {
                if (_currentSelectedPlayList != value)
                {
                    if (_currentSelectedPlayList != null)
                    {
                        _currentSelectedPlayList.IsSelected = false;
                    }
                    _currentSelectedPlayList = value;
                    
                    this.OnPropertyChanged("CurrentSelectedPlayList");
                        if (_currentSelectedPlayList != null)
                        {
                            this.OnCurrentSelectedPlayListChanged();
                        }

                }
            }
        }

        /// <summary>
        /// Rebuilt only in OnCurrentSelectedPlayListChanged, and holds Regular playlists of the
        /// selected source other than the selected one.
        /// </summary>
        private List<PlayListDataModel> _validMoveTargetPlayLists;
        public List<PlayListDataModel> ValidMoveTargetPlayLists
        {
            get
            {
                return _validMoveTargetPlayLists;
            }
        }


        /// <summary>
        /// Subscribed in OnCurrentSelectedPlayListChanged; only the overlay and status are reset
        /// here.
        /// </summary>
        private void OnCurrentSelectedPlayListSongsLoaded(object sender, PlayListLoadCompletedEventArgs e)
        {
            // Completions for another device or another playlist, or with no playlist selected,
            // are ignored, since the selection may have changed during the load. The handler stays
            // attached, so it can fire again later.
            if (this.CurrentSelectedPlayList != null && e.DeviceId == this.CurrentSelectedSource.Id && e.PlayListId == this.CurrentSelectedPlayList.Id)
            {
                ShowInfo = false;
                StatusType = DeviceStatusType.Ok;
            }
        }

        #endregion

        #region Transfer Entry

        /// <summary>
        /// Id of the local library entry that is created when the first device arrives.
        /// </summary>
        private const string LOCALLIBRARYID = "locallibrary";
        
        private PhonTunesMusicTransferController _transferController;


        /// <summary>
        /// The handlers are attached before the controller is initialised, so events raised during
        /// its start-up are not lost.
        /// </summary>
        public void InitTransferContext()
        {
            _transferController = PhonTunesMusicTransferController.GetController();
            _transferController.DeviceStateChanged += OnDeviceStateChanged;
            _transferController.DeviceConnectionFailed += OnDeviceConnectionFailed;
            _transferController.InitTransferContext();
        }

        private void OnDeviceConnectionFailed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Runs on the thread that raises the controller event; every change to Devices is queued
        /// to the UI dispatcher, while the device lookup and data-model fetch happen on the calling
        /// thread.
        /// </summary>
        private void OnDeviceStateChanged(object sender, IOSDeviceConnectionStateChangedEventArgs e)
        {
            // add logic to guess attach or detach
            var currentDeviceWithDeviceId = _devices.FirstOrDefault(d => d.Id == e.DeviceId);
            if (e.IsNewDevice)
            {              
                 /*  If we plug an USB iPhone into the USB port, the USB device may somehow be regarded as unregistered device on the first time.
                 *  Then two new device object, while with the same device ID, will be added.
                 *  So, always refresh the device and make sure no duplication !
                 */
                if (currentDeviceWithDeviceId != null)
                {
                    // Queued on the UI dispatcher ahead of the insert below, so the old entry is
                    // removed before the new one is added; the queued insert reads dataModel
                    // captured here.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => _devices.Remove(currentDeviceWithDeviceId)));
                }
                  
                // Fetched before the insert is queued, and captured by the lambda below.
                var dataModel = _transferController.GetDeviceDataModel(e.DeviceId);

                Application.Current.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        // The local library entry is added when the list is empty, so later
                        // inserts can place devices in front of it.
                        if (_devices.Count == 0)
                        {
                            //added the local library device
                            var localLibrary = new TransferSourceDataModel();
                            localLibrary.Id = LOCALLIBRARYID;
                            localLibrary.Name = "Local Library";
                            Devices.Add(localLibrary);
                        }
                        // sort the devices, make sure that local library is always the last one
                        if (dataModel is PlayListSourceDataModel)
                        {

                            // The ITunesLibraryDataModel goes to the front, and any other playlist
                            // source goes just before the last entry; with
                            // [ITunesLibraryDataModel, local library] the count is 2, so a new
                            // phone lands at index 1.
                            if (dataModel is ITunesLibraryDataModel)
                            {
                                Devices.Insert(0, dataModel);
                            }
                            else
                            {
                                int localLibraryIndex = _devices.Count;
                                Devices.Insert(localLibraryIndex - 1, dataModel);
                                // When the new device is the only physical one it becomes the
                                // selection, which starts its load through
                                // OnCurrentSelectedSourceChanged.
                                if (GetPhysicalDeviceCount() == 1)
                                {
                                    this.ShowInfo = true;
                                    this.StatusType = DeviceStatusType.DeviceScanning;
                                    this.CurrentSelectedSource = dataModel;
                                }
                            }

                        }
                        else
                        {
                            if (dataModel != null)
                            {
                                // add the massive storage device
                                var localLibraryDevice = _devices.Last();

                                // An AndroidInvalidDeviceDataModel is placed in front of the entry
                                // that was last at that point; any other non-playlist model is
                                // appended at the end.
                                if (dataModel is AndroidInvalidDeviceDataModel)
                                {
                                    Devices.Insert(Devices.IndexOf(localLibraryDevice), dataModel);
                                    if (GetPhysicalDeviceCount() == 1)
                                    {
                                        this.ShowInfo = true;
                                        this.StatusType = DeviceStatusType.AndroidMassiveStorage;
                                        // Unlike a playlist device, an invalid device does not
                                        // replace a selection that already exists.
                                        if (this.CurrentSelectedSource == null)
                                        {
                                            this.CurrentSelectedSource = dataModel;
                                        }
                                    }
                                }
                                else
                                {
                                    Devices.Add(dataModel);
                                }
                            }
                            else
                            {
                                // A null data model only writes a log line; Devices is left
                                // unchanged.
                                UILogicFunctionsMapping.LogError(string.Format("{0}: Failed to load device data model from device with id : {1}", DateTime.Now, e.DeviceId));
                            }

                        }

                        // The first physical device clears the no-device and waiting states that
                        // WatingForConnection sets up.
                        if (_devices.Count > 0)
                        {
                            if (GetPhysicalDeviceCount() == 1)
                            {
                                this.HasNoDeviceConnected = false;
                                this.IsWatingForConnection = false;
                            }
                        }

                         
                    })
                    , System.Windows.Threading.DispatcherPriority.Normal);
                // Loading starts straight away on this thread, possibly before the queued insert
                // has added the model to Devices.
                if (dataModel is PlayListSourceDataModel)
                {
                    (dataModel as PlayListSourceDataModel).StartLoadingDevice();
                }
            }
            else
            {
                // A detach for an id that is not in Devices is ignored.
                if (currentDeviceWithDeviceId != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(
                        () =>
                        {
                            _devices.Remove(currentDeviceWithDeviceId);
                            // When the last physical device goes, the overlay shows
                            // ConnectionFailed, except with ITunesLibraryDataModel selected: then
                            // it is hidden if a playlist is selected and left unchanged if none
                            // is.
                            if (GetPhysicalDeviceCount() == 0)
                            {
                                if(this._currentSelectedSource is ITunesLibraryDataModel)
                                {
                                    if(_currentSelectedPlayList != null)
                                    {
                                        this.ShowInfo = false;
                                    }
                                }
                                else
                                {
                                    this.ShowInfo = true;
                                }
                                // ShowInfo and StatusType both recompute IsShowingInfoBackground,
                                // so setting them in either order gives the same result.
                                this.StatusType = DeviceStatusType.ConnectionFailed;
                                this.HasNoDeviceConnected = true;
                                

                            }
                        })
                        , System.Windows.Threading.DispatcherPriority.Normal);
                }
                    
            }
        }

        /// <summary>
        /// Counts only phone entries; the local library and the ITunesLibraryDataModel entry are
        /// not counted, so [ITunesLibraryDataModel, phone, local library] gives 1.
        /// </summary>
        private int GetPhysicalDeviceCount()
        {
            int count = 0;
            if (Devices.Count > 0)
            {
                foreach (var deviceDataModel in Devices)
                {
                    if (deviceDataModel is IOSDeviceDataModel || deviceDataModel is AndroidDeviceDataModel || deviceDataModel is AndroidInvalidDeviceDataModel)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Marks the playlist selected, starts or reflects its load, gives it the shared sort and
        /// filter settings, and rebuilds ValidMoveTargetPlayLists.
        /// </summary>
        private void OnCurrentSelectedPlayListChanged()
        {
            if (CurrentSelectedPlayList != null)
            {
                CurrentSelectedPlayList.IsSelected = true;
                // A load is started only when a reload is flagged and none is running; a load
                // already in progress just shows the scanning status.
                if (CurrentSelectedPlayList.NeedReload && !CurrentSelectedPlayList.IsMusicLoading)
                {
                    // Removing before adding keeps exactly one subscription, however often the
                    // same playlist is selected again.
                    CurrentSelectedPlayList.PlayListSongsLoaded -= OnCurrentSelectedPlayListSongsLoaded;
                    CurrentSelectedPlayList.PlayListSongsLoaded += OnCurrentSelectedPlayListSongsLoaded;
                    CurrentSelectedPlayList.StartLoadingPlayListMusic();
                    ShowInfo = true;
                    StatusType = DeviceStatusType.DeviceScanning;
                }
                else
                {
                    if (CurrentSelectedPlayList.IsMusicLoading)
                    {
                        ShowInfo = true;
                        StatusType = DeviceStatusType.DeviceScanning;
                    }
                    else
                    {
                        ShowInfo = false;
                        StatusType = DeviceStatusType.Ok;
                    }
                }

                CurrentSelectedPlayList.CurrentSortingCondition = (System.Windows.Application.Current as App).CurrentSortingCondition;
                // The playlist receives the same filter instance that the view model holds.
                CurrentSelectedPlayList.FilterCondition = _filterCondition;

                if(CurrentSelectedSource is PlayListSourceDataModel)
                {
                    var sourceDataModel = _currentSelectedSource as PlayListSourceDataModel;
                    // A new list is built each time, so a reference taken earlier does not change.
                    _validMoveTargetPlayLists = new List<PlayListDataModel>();
                    foreach(var playListDataModel in sourceDataModel.MusicList)
                    {
                        // Only Regular playlists other than the selected one can be move targets;
                        // for example, with lists A (Regular), B (Regular) and C, and A selected,
                        // the result is [B].
                        if(playListDataModel.ListType == PlayListType.Regular && !object.Equals(playListDataModel, _currentSelectedPlayList))
                        {
                            _validMoveTargetPlayLists.Add(playListDataModel);
                        }
                    }

                    OnPropertyChanged("ValidMoveTargetPlayLists");
                }

            }
        }


       


        #endregion

        #region those radio button to transfer

        /// <summary>
        /// The four Allow flags are set together only by GetActionButtonStateBySourceType.
        /// </summary>
        private bool _transferToiTunesAllowed;
        public bool AllowTransferToiTunes
        {
            get
            {
                return _transferToiTunesAllowed;
            }
            set
            {
                if(_transferToiTunesAllowed != value)
                {
                    _transferToiTunesAllowed = value;
                    OnPropertyChanged("AllowTransferToiTunes");
                    
                }
            }
        }
        
        private bool _transferToComputerAllowed;
        public bool AllowTransferToComputer
        {
            get
            {
                return _transferToComputerAllowed;
            }
            set
            {
                if (_transferToComputerAllowed != value)
                {
                    _transferToComputerAllowed = value;
                    OnPropertyChanged("AllowTransferToComputer");

                }
            }
        }
        
        private bool _transferToDeviceAllowed;
        public bool AllowTransferToOtherDevice
        {
            get
            {
                return _transferToDeviceAllowed;
            }
            set
            {
                if (_transferToDeviceAllowed != value)
                {
                    _transferToDeviceAllowed = value;
                    OnPropertyChanged("AllowTransferToOtherDevice");

                }
            }
        }

        private bool _checkDuplicatesAllowed;
        public bool AllowDisplayDuplicates
        {
            get
            {
                return _checkDuplicatesAllowed;
            }
            set
            {
                if (_checkDuplicatesAllowed != value)
                {
                    _checkDuplicatesAllowed = value;
                    OnPropertyChanged("AllowDisplayDuplicates");
                }
            }
        }
        #endregion

        #region PlayList
        private bool _allowShowAddPlayListMenu;
        public bool AllowShowAddPlayListMenu
        {
            get
            {
                return _allowShowAddPlayListMenu;
            }
            set
            {
                if(_allowShowAddPlayListMenu != value)
                {
                    _allowShowAddPlayListMenu = value;
                    OnPropertyChanged("AllowShowAddPlayListMenu");
                }
            }
        }

        #endregion

        #region View Music Properties
        private bool _canViewMusicProperty;
        public bool CanViewMusicProperty
        {
            get { return _canViewMusicProperty; }
            set { this.SetProperty(ref _canViewMusicProperty, value); }
        }

        private bool _canEditMusicProperty;
        public bool CanEditMusicProperty
        {
            get { return _canEditMusicProperty; }
            set { this.SetProperty(ref _canEditMusicProperty, value); }
        }
        #endregion

        #region Filter Condition

        /// <summary>
        /// The getter creates a default filter when none exists, so readers never get null.
        /// </summary>
        private MusicFilterCondition _filterCondition;
        public MusicFilterCondition FilterCondition
        {
            get
            {
                if (_filterCondition == null)
                {
                    _filterCondition = new MusicFilterCondition()
                    {
                        IsNameFilteringRequired = false,
                        NameFilterCondition = string.Empty,
                        IsStatusFilteringRequired = false
                    };
                }
                return _filterCondition;
            }
            set
            {
                // A new filter is passed to the selected playlist only when SetProperty reports
                // that the value changed.
                if (this.SetProperty(ref _filterCondition, value))
                {
                    if (_currentSelectedPlayList != null)
                    {
                        _currentSelectedPlayList.FilterCondition = _filterCondition;
                    }
                }
            }
        }

        #endregion
        
        #region Common
        /// <summary>
        /// Computed on every read from all playlists of the selected source, not just the one
        /// shown; zero for a non-playlist or null source.
        /// </summary>
        public int SelectedMusicCountInCurrentDevice
        {
            get
            {
                if (_currentSelectedSource is PlayListSourceDataModel)
                {
                    List<ulong> selectedMusics = new List<ulong>();
                    var sourceDataModel = _currentSelectedSource as PlayListSourceDataModel;
                    foreach(var playlist in sourceDataModel.MusicList)
                    {
                        if (playlist.Songs != null)
                        {
                            foreach (var song in playlist.Songs)
                            {
                                if (song.IsSelected)
                                {
                                    selectedMusics.Add(song.Id);
                                }
                            }
                        }
                    }

                    // Ids are deduplicated, so a song with id 7 selected in two playlists counts
                    // once.
                    return selectedMusics.Distinct().Count();
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Built anew on each read from Devices, leaving out the selected source and anything that
        /// is not a PlayListSourceDataModel.
        /// </summary>
        public ObservableCollection<PlayListSourceDataModel> ValidTargetSourceCollection
        {
            get
            {
                ObservableCollection<PlayListSourceDataModel> androidPlaylistCollection = new ObservableCollection<PlayListSourceDataModel>();
                foreach (var d in this._devices)
                {
                    if (d is PlayListSourceDataModel && d != CurrentSelectedSource)
                    {
                        if (d is AndroidDeviceDataModel)
                        {
                            var index = 0;
                            var device = d as AndroidDeviceDataModel;
                            // Each AndroidDeviceDataModel is split into one entry per playlist;
                            // FreshPlayList runs before every index check, and the loop ends when
                            // index reaches the list count.
                            while (true)
                            {
                                device.FreshPlayList();
                                if (index < device.MusicList.Count())
                                {
                                    var m = new AndroidPlaylistDeviceDataModel(device);
                                    // Each entry keeps the device's Id and carries the playlist
                                    // id, with a name built as device name, space, playlist name:
                                    // a device "Phone" with lists "Gym" and "Road" gives "Phone
                                    // Gym" and "Phone Road".
                                    m.Name = device.Name + " " + device.MusicList[index].PlayListName;
                                    m._uPlayListID = device.MusicList[index].Id;
                                    m.Id = d.Id;
                                    index++;
                                    androidPlaylistCollection.Add(m);
                                    continue;
                                }
                                break;
                            }
                        }
                        else
                        {
                            androidPlaylistCollection.Add(d as PlayListSourceDataModel);
                        }

                    }
                }
                return androidPlaylistCollection;
            }
        }

        /// <summary>
        /// Same as ValidTargetSourceCollection, except that ITunesLibraryDataModel entries are also
        /// left out, so only devices remain.
        /// </summary>
        public ObservableCollection<PlayListSourceDataModel> ValidTargetDeviceSourceCollection
        {
            get
            {
                ObservableCollection<PlayListSourceDataModel> androidPlaylistCollection = new ObservableCollection<PlayListSourceDataModel>();
                foreach (var d in this._devices)
                {
                    if (d is PlayListSourceDataModel && d != CurrentSelectedSource && !(d is ITunesLibraryDataModel))
                    {
                        if(d is AndroidDeviceDataModel)
                        {
                            var index = 0;
                            var device = d as AndroidDeviceDataModel;
                            while (true)
                            {
                                device.FreshPlayList();
                                if(index < device.MusicList.Count())
                                {
                                    var m = new AndroidPlaylistDeviceDataModel(device);
                                    m.Name = device.Name + " " + device.MusicList[index].PlayListName;
                                    m._uPlayListID = device.MusicList[index].Id;
                                    m.Id = d.Id;
                                    index ++;
                                    androidPlaylistCollection.Add(m);
                                    continue;
                                }
                                break;
                            }
                        }
                        else
                        {
                            androidPlaylistCollection.Add(d as PlayListSourceDataModel);
                        }
                        
                    }
                }
                return androidPlaylistCollection;
            }
        }
        #endregion

        #region RefreshAll

        /// <summary>
        /// Only sets flags; the reloads happen when a source or playlist is next selected, through
        /// the NeedReload checks in OnCurrentSelectedSourceChanged and
        /// OnCurrentSelectedPlayListChanged.
        /// </summary>
        public void SetRefreshAllFlag()
        {
            foreach(var d in _devices)
            {
                if(d is PlayListSourceDataModel)
                {
                    (d as PlayListSourceDataModel).NeedReload = true;
                    (d as PlayListSourceDataModel).SetAllListReload();
                }
            }
        }

        #endregion

        #region Music Operation

        /// <summary>
        /// Linear search over every playlist source; returns the first source whose MusicList holds
        /// an item equal by == to the argument, or null when there is none.
        /// </summary>
        public PlayListSourceDataModel FindSourceForSelectedPlayList(PlayListDataModel playListModel)
        {
            foreach (var source in Devices)
            {
                if (source is PlayListSourceDataModel)
                {
                    foreach (var playlist in (source as PlayListSourceDataModel).MusicList)
                    {
                        if (playlist == playListModel)
                        {
                            return source as PlayListSourceDataModel;
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Needs a playlist-source selection with a selected playlist; only selected songs in
        /// SongsView are collected and passed to the controller.
        /// </summary>
        public uint AddSelectedMusicToPlayList(ulong playlistId)
        {
            // this should be run on ui thread.
            List<MusicDataModel> selectedmusics = new List<MusicDataModel>();
            foreach (var song in _currentSelectedPlayList.SongsView)
            {
                MusicDataModel msc = song as MusicDataModel;
                if (msc.IsSelected)
                {
                    selectedmusics.Add(msc);
                }
            }
            uint result = _transferController.AddMusicToPlayList(_currentSelectedSource.Id, playlistId, selectedmusics);
            // A result of 0 is taken as success, and the target playlist is flagged so its songs
            // reload when it is next selected.
            if (result == 0)
            {
                (_currentSelectedSource as PlayListSourceDataModel).MusicList.FirstOrDefault(l => l.Id == playlistId).NeedReload = true;
            }
            return result;
        }

        /// <summary>
        /// The deleting flag is passed to the controller unchanged; no playlist is flagged for
        /// reload here.
        /// </summary>
        public uint RemoveMusicFromPlaylist(bool deleting)
        {
            //this should run on UI thread.
            List<MusicDataModel> selectedmusics = new List<MusicDataModel>();
            foreach (var song in CurrentSelectedPlayList.SongsView)
            {
                MusicDataModel msc = song as MusicDataModel;
                if (msc.IsSelected)
                {
                    selectedmusics.Add(msc);
                }
            }
            uint result = _transferController.RemoveMusicFromPlayList(CurrentSelectedSource.Id, CurrentSelectedPlayList.Id, selectedmusics, deleting);
            return result;
        }

        /// <summary>
        /// Counts selected songs in the selected playlist's SongsView only, with no deduplication,
        /// unlike SelectedMusicCountInCurrentDevice.
        /// </summary>
        public uint GetCountOfCurrentSelectedSongs()
        {
            //This should run on UI thread
            uint count = 0;
            foreach (var song in CurrentSelectedPlayList.SongsView)
            {
                if ((song as MusicDataModel).IsSelected)
                {
                    ++count;
                }
            }
            return count;
        }
        #endregion

        #region Getting State

        private bool _showInfo;
        /// <summary>
        /// IsShowingInfoBackground is true only while ShowInfo is on and the status is
        /// ConnectionFailed or DeviceConnecting; this setter and the StatusType setter both keep
        /// that rule.
        /// </summary>
        public bool ShowInfo
        {
            get { return this._showInfo; }
            set
            {
                if (this.SetProperty(ref this._showInfo, value))
                {
                    if (_showInfo && (_statusType == DeviceStatusType.ConnectionFailed || _statusType == DeviceStatusType.DeviceConnecting))
                    {
                        IsShowingInfoBackground = true;

                    }
                    else
                    {
                        IsShowingInfoBackground = false;
                    }
                }

            }
        }

        private bool _hasNoDeviceConnected;
        public bool HasNoDeviceConnected
        {
            get { return this._hasNoDeviceConnected; }
            set
            {
                this.SetProperty(ref this._hasNoDeviceConnected, value);
            }
        }

        /// <summary>
        /// Starts true, and is cleared by the wait timer or by the first physical device attaching.
        /// </summary>
        private bool _isWaitingForConnection = true;
        public bool IsWatingForConnection
        {
            get { return _isWaitingForConnection; }
            set
            {
                this.SetProperty(ref _isWaitingForConnection, value);
            }
        }

        /// <summary>
        /// Shows the overlay and starts a one-shot 30-second wait; calling it while the timer runs
        /// does not restart the countdown.
        /// </summary>
        public void WatingForConnection()
        {
            if (_waitTimer == null)
            {
                _waitTimer = new System.Windows.Threading.DispatcherTimer();
                _waitTimer.Interval = TimeSpan.FromSeconds(30d);
                // The Tick handler is added once, with the timer, so a restart does not stack
                // another one.
                _waitTimer.Tick += (d, e) =>
                {
                    // The tick stops the timer, so it fires only once per start.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        this._waitTimer.Stop();
                        this.IsWatingForConnection = false;
                        // When the wait ends with exactly two entries in Devices the overlay shows
                        // ConnectionFailed; any other count clears HasNoDeviceConnected.
                        if (_devices.Count == 2)
                        {
                            this.ShowInfo = true;
                            this.StatusType = DeviceStatusType.ConnectionFailed;
                            this.HasNoDeviceConnected = true;
                        }
                        else
                        {
                            this.HasNoDeviceConnected = false;
                        }

                    }), System.Windows.Threading.DispatcherPriority.Normal);

                };
            }
            if (!_waitTimer.IsEnabled)
            {
                this.ShowInfo = true;
                this._waitTimer.Start();
            }

        }

        DispatcherTimer _waitTimer;

        /// <summary>
        /// Starts as DeviceConnecting, which together with ShowInfo set by WatingForConnection
        /// turns on the info background.
        /// </summary>
        private DeviceStatusType _statusType = DeviceStatusType.DeviceConnecting;
        public DeviceStatusType StatusType
        {
            get { return this._statusType; }
            set
            {
                if (this.SetProperty(ref this._statusType, value))
                {
                    if (_showInfo && (_statusType == DeviceStatusType.ConnectionFailed || _statusType == DeviceStatusType.DeviceConnecting))
                    {
                        IsShowingInfoBackground = true;

                    }
                    else
                    {
                        IsShowingInfoBackground = false;
                    }
                }
            }
        }

        private bool _isShowingInfoBackground;
        public bool IsShowingInfoBackground
        {
            get { return _isShowingInfoBackground; }
            set { this.SetProperty(ref _isShowingInfoBackground, value); }
        }

        /// <summary>
        /// Computed on each read: true only for a playlist source with a selected playlist that is
        /// not loading, while the status is neither scanning nor connecting.
        /// </summary>
        public bool CanOpenTreeViewContextMenu
        {
            get
            {
                if (CurrentSelectedSource != null)
                {
                    if (CurrentSelectedSource is PlayListSourceDataModel)
                    {
                        if (CurrentSelectedPlayList != null && !CurrentSelectedPlayList.IsMusicLoading && StatusType != DeviceStatusType.DeviceScanning && StatusType != DeviceStatusType.DeviceConnecting)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        #endregion



        

       
    }
}
