namespace DrateVan.PhonTunes.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Data;
    using System.Linq;
    using DrateVan.PhonTunes;
    using DrateVan.PhonTunes.PInvoke;
    using DrateVan.PhonTunes.Common;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    /// <label id="user manual introduce">
    /// PlayListDataModel
    /// The data model for a play list, including the songs in this play list,
    /// the play list name, the sort rule and the filter rule.
    /// </label>
    public class PlayListDataModel : INotifyPropertyChanged
    {
        private PhonTunesMusicTransferController _controller;

        //Event for all song selection status checked/changed
        public event EventHandler<CheckBoxStateShouldChangeEventArgs> HasMusicSelectedChanged;
        //All Song check box status to be reflected on UI
        private Nullable<bool> _isAllSongSelected = false;

        //All sogn relative variables
        /// <label id="user manual introduce">
        /// The songs in this play list
        /// </label>
        private List<MusicDataModel> _songs;
        /// <label id="user manual introduce">
        /// Whether the play list have some music is selected.
        /// </label>
        private Boolean _hasMusicSelected;
        /// <label id="user manual introduce">
        /// All song item check box status to be reflected on UI
        /// </label>
        private Boolean _isTriState = false;
        private bool _needReload = true;

        /// <label id="user manual introduce">
        /// The play list name
        /// </label>
        private string _playlistName;
        /// <label id="user manual introduce">
        /// The count of the play list.
        /// </label>
        private uint _count;

        /// <label id="user manual introduce">
        /// Identify whether the Playlist is selected.
        /// </label>
        private Boolean _isSelected = false;

        /// <label id="user manual introduce">
        /// The collection for songs which need used to sort, filter.
        /// </label>
        private ICollectionView _songsCollectionView;
        /// <label id="user manual introduce">
        /// The Filter Condition
        /// </label>
        private MusicFilterCondition _filterCondition;
        /// <label id="user manual introduce">
        /// The Sorting Condition
        /// </label>
        private SortingCondition _sortingCondition;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isMusicLoading = false;
        private bool _isInEditMode;

        /// <summary>
        /// Subscribes to the App's SortingConditionChanged and never unsubscribes, so the App keeps
        /// every instance reachable. The filter starts with no name or status filtering.
        /// </summary>
        public PlayListDataModel()
        {
            //filter events
            (Application.Current as App).SortingConditionChanged += new EventHandler(PlayListDataModel_SortingConditionChanged);

            _filterCondition = new MusicFilterCondition { IsNameFilteringRequired = false, IsStatusFilteringRequired = false };
            _songs = new List<MusicDataModel>();

            _controller = PhonTunesMusicTransferController.GetController();
        }

        private void PlayListDataModel_SortingConditionChanged(object sender, EventArgs e)
        {
            CurrentSortingCondition = (Application.Current as App).CurrentSortingCondition;
        }

        #region PlayListProperty
        /// <label id="entity#playlist">
        /// The id of the play list.
        /// </label>
        private ulong _playListId;
        public ulong Id
        {
            get { return _playListId; }
            set { _playListId = value; }
        }

        /// <label id="entity#playlist">
        /// The type of the play list.
        /// </label>
        private PlayListType _playListType;
        public PlayListType ListType
        {
            get { return _playListType; }
            set { _playListType = value; }
        }
        private string _TimeStamp;
        public string TimeStamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; }
        }

        /// <label id="entity#playlist">
        /// The name of the play list
        /// </label>
        public string PlayListName
        {
            get { return _playlistName; }
            set
            {
                if (_playlistName != value)
                {
                    _playlistName = value;
                    NotifyPropertyChanged("PlayListName");
                }
            }
        }

        /// <label id="entity#playlist">
        /// Whether this is the Master Playlist.
        /// Master Playlist store all the music on device.
        /// </label>
        private bool _bIsMasterPlayList;
        public bool IsMasterPlayList
        {
            get { return _bIsMasterPlayList; }
            set { _bIsMasterPlayList = value; }
        }

        /// <label id="entity#playlist">
        /// The total number of songs in the playlist
        /// </label>
        public uint Count
        {
            get { return _count; }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    NotifyPropertyChanged("Count");
                }
            }
        }

        /// <label id="entity#playlist">
        /// Identify whether the Playlist is selected.
        /// When a Playlist is selected, this field is true,
        /// otherwise, this field is fault.
        /// </label>
        public Boolean IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        /// <label id="user manual introduce">
        /// Get the current song count of the song list
        /// This method is to propagate the count, since it is a
        /// combination of observable collection and count changed property.
        /// When the observable collection changes, the count property
        /// will get change.
        /// </label>
        public uint SongCount
        {
            get
            {
                if (Songs != null) return (uint)Songs.Count;
                else return 0;
            }
        }
        //All song check box status to be reflected on UI
        public Nullable<bool> IsAllSongsSelected
        {
            get
            {
                return _isAllSongSelected;
            }
            set
            {
                // Setting null switches IsTriState on and setting true or false switches it off.
                // HasMusicSelectedChanged is raised only when the value actually changes, after
                // the property notification.
                if (_isAllSongSelected != value)
                {
                    _isAllSongSelected = value;
                    if (_isAllSongSelected == null)
                    {
                        IsTriState = true;
                    }
                    else
                    {
                        IsTriState = false;
                    }
                    NotifyPropertyChanged("IsAllSongsSelected");

                    if (HasMusicSelectedChanged != null)
                    {
                        HasMusicSelectedChanged(this, new CheckBoxStateShouldChangeEventArgs(IsTriState, _isAllSongSelected));
                    }
                }
            }
        }
        public Boolean IsTriState
        {
            get
            {
                return _isTriState;
            }
            private set
            {
                if (_isTriState != value)
                {
                    _isTriState = value;
                    NotifyPropertyChanged("IsTriState");
                }
            }
        }
        public Boolean HasMusicSelected
        {
            get { return _hasMusicSelected; }
            set
            {
                if (_hasMusicSelected != value)
                {
                    _hasMusicSelected = value;
                    NotifyPropertyChanged("HasMusicSelected");
                }
            }
        }
        private uint _index;
        public uint IndexOfDevicePlayList
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <label id="entity#playlist">
        /// The songs in the playlist
        /// The UI code update the view and the filter and sort
        /// according to this field when it changed.
        /// </label>
        public List<MusicDataModel> Songs
        {
            get
            {
                return _songs;
            }
            set
            {
                if (_songs != value)
                {
                    _songs = value;
                    if (_songs != null)
                    {
                        _songsCollectionView = CollectionViewSource.GetDefaultView(_songs);
                        // Written to the field directly, so no HasMusicSelected change
                        // notification goes out when Songs is replaced.
                        _hasMusicSelected = _songs.Any(s => s.IsSelected);

                        // The handler is added to the new default view, and nothing removes it
                        // from the view of the earlier list.
                        _songsCollectionView.CollectionChanged += new NotifyCollectionChangedEventHandler(_songsCollectionView_CollectionChanged);
                    }
                    NotifyPropertyChanged("Songs");
                }
            }
        }

        /// <summary>
        /// Turns the visible songs' check state into a three-way value: true when all are checked,
        /// false when none are, null when mixed. Nothing is done while loading.
        /// </summary>
        private void RefreshAllSongSelectedStatus()
        {
            if (IsMusicLoading) return;

            // bChecked starts true only when the view has at least one item. An empty or fully
            // filtered-out view therefore ends with bUnChecked still true and reports false, never
            // true.
            Boolean bChecked = false == _songsCollectionView.IsEmpty;
            Boolean bUnChecked = true;

            // Only songs that pass the current filter are counted, so "all selected" means all
            // visible songs. The loop stops as soon as both a checked and an unchecked song have
            // been seen, since the answer is then null.
            foreach (Object obj in _songsCollectionView)
            {
                MusicDataModel md = obj as MusicDataModel;
                if (md.IsSelected)
                {
                    bUnChecked = false;
                }
                else
                {
                    bChecked = false;
                }
                if (!bUnChecked && !bChecked)
                {
                    break;
                }
            }
            if (bChecked)
            {
                IsAllSongsSelected = true;
            }
            else if (bUnChecked)
            {
                IsAllSongsSelected = false;
            }
            else
            {
                IsAllSongsSelected = null;
            }
        }

        public void RegisterSongSelectionChangedEvent()
        {
            //We are after HasMusicSelected and New Check box status ....
            foreach (MusicDataModel mdm in Songs)
            {
                mdm.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
            }
        }

        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                MusicDataModel md = sender as MusicDataModel;
                // Songs hidden by the filter do not change the header check box. Even so,
                // HasMusicSelected is only worked out again here when a visible song changes, and
                // it does look at all songs.
                if (_songsCollectionView.Contains(md))
                {
                    RefreshAllSongSelectedStatus();
                    HasMusicSelected = _songs.Any(s => s.IsSelected);
                }
            }
        }

        void _songsCollectionView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_songsCollectionView != null)
            {
                RefreshAllSongSelectedStatus();
            }
        }


        public string CurrentStatusFilterCondition
        {
            get
            {
                if (_filterCondition != null)
                {
                    if (_filterCondition.IsStatusFilteringRequired)
                    {
                        switch (_filterCondition.StatusFilterCondition)
                        {
                            // PARTSYNC and NOTSYNC share the unexported label, which matches how
                            // GetFilterForCollectionView groups them.
                            case MusicSyncState.MUSIC_FULLSYNC: return App.GetResourceForKey("Menu_Filter_Exported");
                            case MusicSyncState.MUSIC_PARTSYNC:
                            case MusicSyncState.MUSIC_NOTSYNC: return App.GetResourceForKey("Menu_Filter_Unexported");
                        }
                    }
                }
                return App.GetResourceForKey("Menu_Filter_All");
            }
        } 
        /// <label id="entity#musictransfercontroller">
        /// Set the sorting condition for the play list
        /// </label>
        public SortingCondition CurrentSortingCondition
        {
            get
            {
                return _sortingCondition;
            }
            set
            {
                // The first value given is stored as the same object, so later changes made on the
                // App's condition object are shared. After that, only SortBy and Ascending are
                // copied into the stored object, and a different object with equal values still
                // counts as a change.
                if (_sortingCondition == null)
                {
                    _sortingCondition = value;
                    _sortingCondition.SortBy = value.SortBy;
                    _sortingCondition.Ascending = value.Ascending;
                    if (!IsMusicLoading)
                    {
                        OnSortingChanged();
                    }
                }
                else
                {
                    // Because the first assignment keeps the caller's object, a later set with
                    // that same object gives equal fields and does not re-sort, even if its fields
                    // changed in between.
                    if ((_sortingCondition != value)
                        || (_sortingCondition.Ascending != value.Ascending
                        || (_sortingCondition.SortBy != value.SortBy)))
                    {
                        _sortingCondition.SortBy = value.SortBy;
                        _sortingCondition.Ascending = value.Ascending;
                        if (!IsMusicLoading)
                        {
                            OnSortingChanged();
                        }
                    }
                }
            }
        }

        private void OnSortingChanged()
        {
            if (!IsMusicLoading && _songsCollectionView!=null)
            {
                // Clearing first keeps exactly one primary sort key. Sorting by ExistedInItunes
                // adds checked songs first as a tiebreak within each sync state.
                _songsCollectionView.SortDescriptions.Clear();
                _songsCollectionView.SortDescriptions.Add(new SortDescription(_sortingCondition.SortBy, _sortingCondition.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending));
                if (_sortingCondition.SortBy == "ExistedInItunes")
                    _songsCollectionView.SortDescriptions.Add(new SortDescription("IsSelected", ListSortDirection.Descending));
                _songsCollectionView.Refresh();
            }                
        }

        /// <label id="entity#musictransfercontroller">
        /// Set the filter condition
        /// </label>
        public MusicFilterCondition FilterCondition
        {
            get { return this._filterCondition; }
            set
            {
                // Equals on the current condition, so this assumes _filterCondition is never null;
                // the constructor sets it. Assigning null here replaces the condition, and the
                // filter then lets every song through.
                if (_filterCondition.Equals(value) == false)
                {
                    _filterCondition = value;
                    OnFilterChanged();
                    NotifyPropertyChanged("FilterCondition");
                    NotifyPropertyChanged("CurrentStatusFilterCondition");
                }
            }
        }


        private void OnFilterChanged()
        {
            // Any exception from setting or refreshing the filter is swallowed, and the view keeps
            // whatever filter and order it had before.
            try
            {
                if (!IsMusicLoading && _songsCollectionView != null)
                {
                    _songsCollectionView.Filter = GetFilterForCollectionView;
                    _songsCollectionView.Refresh();
                }
            }
            catch (System.Exception)
            {
            }
        }

        public ICollectionView SongsView
        {
            get { return _songsCollectionView; }
        }
        /// <summary>
        /// The status filter treats PARTSYNC the same as NOTSYNC, so "unexported" covers both. The
        /// text match is case-insensitive and checks name, genre, artist and album. For example,
        /// "rock" matches a song whose genre is "Rock".
        /// </summary>
        private Boolean GetFilterForCollectionView(Object item)
        {
            MusicDataModel model = item as MusicDataModel;
            if (_filterCondition != null && model != null)
            {
                if (_filterCondition.IsStatusFilteringRequired)
                {
                    if (_filterCondition.IsNameFilteringRequired)
                    {
                        if (_filterCondition.StatusFilterCondition == MusicSyncState.MUSIC_FULLSYNC)
                        {
                            return model.ExistedInItunes == _filterCondition.StatusFilterCondition
                                && (model.Name.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Genre.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Artist.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Album.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant()));
                        }
                        else
                        {
                            return (model.ExistedInItunes == MusicSyncState.MUSIC_NOTSYNC || model.ExistedInItunes == MusicSyncState.MUSIC_PARTSYNC)
                                && (model.Name.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Genre.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Artist.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Album.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant()));
                        }
                    }
                    else
                    {
                        if (_filterCondition.StatusFilterCondition == MusicSyncState.MUSIC_FULLSYNC)
                        {
                            return model.ExistedInItunes == _filterCondition.StatusFilterCondition;
                        }
                        else
                        {
                            return model.ExistedInItunes == MusicSyncState.MUSIC_NOTSYNC
                                || model.ExistedInItunes == MusicSyncState.MUSIC_PARTSYNC;
                        }
                    }
                }
                else
                {
                    if (_filterCondition.IsNameFilteringRequired)
                    {
                        return model.Name.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Genre.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Artist.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant())
                                || model.Album.ToLowerInvariant().Contains(_filterCondition.NameFilterCondition.ToLowerInvariant());
                    }
                    else
                        return true;
                }
            }
            else
                return true;
        }
        #endregion

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <label id="entity#playlist">
        /// This field is to tell  whether this
        /// play list is the new loaded from Device.
        /// PhonTunes should load this play list from 
        /// device.
        /// </label>
        public bool NeedReload
        {
            get { return _needReload; }
            set
            {
                if (_needReload != value)
                {
                    _needReload = value;
                    NotifyPropertyChanged("NeedReload");
                }
            }
        }

        public bool IsMusicLoading
        {
            get { return _isMusicLoading; }
            set
            {
                if (_isMusicLoading != value)
                {
                    _isMusicLoading = value;
                    NotifyPropertyChanged("IsMusicLoading");
                }
            }
        }

        private int _indexInDevice;
        public int IndexInDevice
        {
            get { return _indexInDevice; }
            set { _indexInDevice = value; }
        }

        private string _deviceId;
        public string DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                if (_isInEditMode != value)
                {
                    _isInEditMode = value;
                    NotifyPropertyChanged("IsInEditMode");
                }
            }
        }


        public void StartLoadingPlayListMusic()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(loadMusicBackgroundWorker_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(loadMusicBackgroundWorker_RunWorkerCompleted);
            bw.RunWorkerAsync();
        }

        public event EventHandler<PlayListLoadCompletedEventArgs> PlayListSongsLoaded;

        void loadMusicBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the BackgroundWorker thread. IsMusicLoading goes true first so
            // RefreshAllSongSelectedStatus, OnSortingChanged and OnFilterChanged skip their work
            // while the list is being filled, and it stays true until RunWorkerCompleted.
            IsMusicLoading = true;
            // The songs are gathered in a list of their own and handed to Songs on completion, on
            // the thread that started the load, so the default collection view that the Songs
            // setter makes belongs to the UI thread.
            List<MusicDataModel> songs = new List<MusicDataModel>();
            if (_controller == null)
            {
                _controller = PhonTunesMusicTransferController.GetController();
            }
            uint count = 0;
            if (IsMasterPlayList)
            {
                count = _controller.GetMusicCountOfDevice(DeviceId);//numbers of songs in playlist
            }
            else
            {
                count = _controller.GetPlayListSongCount(DeviceId, IndexOfDevicePlayList);
            }

            Count = count;

            // Any index the controller returns null for is skipped, so songs.Count can end up
            // below Count. Count keeps the device-reported number and is the figure
            // SelectionStatisticInPlaylist shows.
            for (int i = 0; i < count; i++)
            {
                MusicDataModel model = null;
                if (IsMasterPlayList)
                {
                    model = _controller.GetDeviceMusicInfo(DeviceId, i);
                }
                else
                {
                    // The master playlist is read by device index alone, while a normal playlist
                    // also passes its Id and its index among the device playlists.
                    model = _controller.GetPlayListMusicInfo(DeviceId, Id, IndexOfDevicePlayList, (uint)i);
                }
                if (model != null)
                {
                    songs.Add(model);
                }
            }
            e.Result = songs;
        }
        /// <summary>
        /// Runs after DoWork and clears IsMusicLoading before anything else, because
        /// OnFilterChanged and OnSortingChanged do nothing while it is still set. A failed load
        /// keeps the songs it had and NeedReload, and reports nothing loaded.
        /// </summary>
        void loadMusicBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsMusicLoading = false;
            if (e.Error != null)
            {
                return;
            }
            Songs = (List<MusicDataModel>)e.Result;
            NeedReload = false;
            if (PlayListSongsLoaded != null)
            {
                PlayListSongsLoaded(this, new PlayListLoadCompletedEventArgs(DeviceId, Id));
            }
            // Song handlers are attached only here, after loading. Each call attaches them again
            // to every song in Songs, so running it twice on the same songs raises
            // item_PropertyChanged twice per change.
            RegisterSongSelectionChangedEvent();

            // The filter goes on before the sort descriptions. The view is then refreshed again so
            // the songs added during loading show up.
            OnFilterChanged();
            OnSortingChanged();
            HasMusicSelected = _songs.Any(s => s.IsSelected);

            if (_songsCollectionView != null)
            {
                _songsCollectionView.Refresh();
            }
            NotifyPropertyChanged("SongsView");
        }

        /// <label id="entity#musictransfercontroller">
        /// This is the method which rename the play list
        /// </label>
        public uint Rename(string newName)
        {
            return _controller.RenamePlayList(DeviceId, Id, newName);
        }
        public uint Delete()
        {
            // Needs Owner to be set, and uses the owner's device and library type instead of this
            // playlist's DeviceId.
            return _controller.RemovePlayListFromLibrary(this.Owner.DeviceId, this.Owner.LibraryType, this.Id);
        }

        public uint RemoveSelectedSongs(bool deleting)
        {
            // 65535 is the result kept when nothing is passed to the controller; here it is always
            // overwritten.
            uint result = 65535u;
            List<MusicDataModel> listDel = new List<MusicDataModel>();
            // Only songs that are both selected and visible through the current filter are
            // removed. Selected songs hidden by the filter are left alone.
            if (SongsView != null)
            {
                foreach (object obj in SongsView)
                {
                    MusicDataModel model = obj as MusicDataModel;
                    if (model.IsSelected)
                        listDel.Add(model);
                }
            }

            //if we are master playlist, remove files from disk
            result = _controller.RemoveMusicFromPlayList(DeviceId, Id, listDel, deleting || IsMasterPlayList);

            return result;
        }

        /// <label id="entity#musictransfercontroller">
        /// Delete a song from the play list.
        /// If it is master playlist, the file will be deleted.
        /// If it is the other play list, only the reference is deleted.
        /// The file will be deleted only if it has no reference.
        /// </label>
        public uint DeleteSongFromPlaylist(ulong songId, Boolean bDeleteFile)
        {
            // 65535 is returned when no song in Songs has songId, and the controller is not
            // called.
            uint result = 65535u;
            if (Songs.FirstOrDefault(s => s.Id == songId) != null)
            {
                result = _controller.RemoveMusicFromPlayList(DeviceId,
                    Id,
                    Songs.Where(s => s.Id == songId),
                    bDeleteFile);
            }
            return result;
        }
        public uint DeleteSongsFromPlayList(IEnumerable<MusicDataModel> listDel, Boolean bDeleteFile)
        {
            return _controller.RemoveMusicFromPlayList(DeviceId,
                Id,
                listDel,
                bDeleteFile);
        }

        public void RefreshDevice()
        {
            _controller.RefreshLibrary(Owner.DeviceId, Owner.LibraryType);
        }

        /// <summary>
        /// Nothing is logged when the controller has no device pointer for DeviceId.
        /// </summary>
        public void TraceLog(uint iFiles, uint eRet, uint bDeleteFile)
        {
            IntPtr pDev = _controller.GetDevicePtrById(DeviceId);
            if (pDev != IntPtr.Zero)
            {
                UILogicFunctionsMapping.logRemoveMusic(pDev, iFiles, eRet, bDeleteFile);
            }
        }

        /// <summary>
        /// Checks the first selectCount songs in the current sorted and filtered order. A count
        /// larger than the view checks every visible song, and 0 checks none.
        /// </summary>
        public void SelectTopMusic(uint selectCount)
        {
            if (_songsCollectionView != null)
            {
                foreach (Object obj in _songsCollectionView)
                {

                    if (selectCount != 0)
                    {
                        (obj as MusicDataModel).IsSelected = true;
                    }
                    else
                    {
                        break;
                    }
                    selectCount--;
                }
            }
        }

        #region  Update for 4.0 start

        public Boolean CanPlay
        {
            // Counts every loaded song, filtered or not.
            get { return Songs.Count > 0; }
        }

        public Boolean IsUserPlaylist
        {
            get { return ListType == PlayListType.User; }
        }

        #region Fields

        private List<ulong> _playlistSongs;
        #endregion

        #region Properties

        public List<ulong> PlaylistSongs
        {
            get { return _playlistSongs; }
            set
            {
                if (!object.Equals(_playlistSongs, value))
                {
                    _playlistSongs = value;
                    NotifyPropertyChanged("PlaylistSongs");
                }
            }
        }
        #endregion

        #region Interface Function

        //Function to delete the playlist
        public uint Delete(LibraryType libType)
        {
            return _controller.RemovePlayListFromLibrary(this._deviceId, libType, this._playListId);
        }

        //Function to rename the playlist
        public uint Rename(LibraryType libType, string newName)
        {
            return _controller.RenamePlayListInLibrary(this._deviceId, libType, this._playListId, newName);
        }

        //Function to delete the selected songs from the playlist
        public uint RemoveSelectedSongs(LibraryType libType, bool deleting)
        {
            uint result = 65535u;
            List<MusicDataModel> listDel = new List<MusicDataModel>();
            if (SongsView != null)
            {
                foreach (object obj in SongsView)
                {
                    MusicDataModel model = obj as MusicDataModel;
                    if (model.IsSelected)
                        listDel.Add(model);
                }
            }

            result = _controller.RemoveMusicFromPlayListInLibrary(
                this._deviceId,
                libType,
                this._playListId,
                listDel,
                deleting || IsMasterPlayList);

            return result;
        }

        //Delete a song from the play list.
        //If it is master playlist, the file will be deleted.
        //If it is the other play list, only the reference is deleted.
        //The file will be deleted only if it has no reference.
        public uint DeleteSongFromPlaylist(LibraryType libType, ulong songId, Boolean bDeleteFile)
        {
            uint result = 65535u;
            if (this.Songs.FirstOrDefault(s => s.Id == songId) != null)
            {
                result = _controller.RemoveMusicFromPlayListInLibrary(
                    _deviceId,
                    libType,
                    _playListId,
                    Songs.Where(s => s.Id == songId),
                    bDeleteFile);
            }
            return result;
        }

        //Remove the music from the play list
        public uint DeleteSongsFromPlayList(LibraryType libType, IEnumerable<MusicDataModel> listDel, Boolean bDeleteFile)
        {
            return _controller.RemoveMusicFromPlayListInLibrary(_deviceId,
                libType,
                Id,
                listDel,
                bDeleteFile);
        }

        #endregion

        #region Fields

        private LibraryType _libType;
        private ObservableCollection<ulong> _selectedMusicIdList;
        private int _selectedMusicCount;
        private LibraryDataModel _owner;

        #endregion

        #region Properties

        public LibraryType LibraryType
        {
            get { return _libType; }
            set { _libType = value; }
        }

        public ObservableCollection<ulong> SelectedMusicIdList
        {
            get
            {
                if (_selectedMusicIdList == null)
                {
                    _selectedMusicIdList = new ObservableCollection<ulong>();

                    // The handler is attached once, when the list is first read. Duplicate ids are
                    // removed before they are compared with Songs.Count, but HasMusicSelected and
                    // the selected count still count duplicates.
                    _selectedMusicIdList.CollectionChanged += (s, e) =>
                        {
                            HasMusicSelected = _selectedMusicIdList.Count > 0;
                            // Setting IsAllSongsSelected here can only give true or false, never
                            // the mixed null state. An empty list against an empty Songs gives
                            // true.
                            IsAllSongsSelected = (from n in _selectedMusicIdList
                                                  select n).Distinct().Count() == Songs.Count;
                            SelectedMusicCountInPlaylist = _selectedMusicIdList.Count;
                        };
                }

                return _selectedMusicIdList;
            }
        }

        public int SelectedMusicCountInPlaylist
        {
            get { return _selectedMusicCount; }
            set
            {
                if (_selectedMusicCount != value)
                {
                    _selectedMusicCount = value;
                    NotifyPropertyChanged("SelectedMusicCountInPlaylist");
                    NotifyPropertyChanged("SelectionStatisticInPlaylist");
                }
            }
        }

        public string SelectionStatisticInPlaylist
        {
            get
            {
                // Shows just the total, such as "12", when nothing is selected, and "3/12" when 3
                // of 12 are selected.
                if (SelectedMusicCountInPlaylist == 0)
                    return string.Format("{0}", Count);
                else
                    return string.Format("{0}/{1}", SelectedMusicCountInPlaylist, Count);
            }
        }

        public LibraryDataModel Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// Needs Owner and Owner.View to be set. Only user playlists outside Android MTP or storage
        /// libraries can be modified, and only while the owner's playlists are not loading.
        /// </summary>
        public bool CanBeModified
        {
            get
            {
                return this.IsUserPlaylist
                && Owner.LibraryType != LibraryType.AndroidMTP
                && Owner.LibraryType != LibraryType.AndroidStorage
                && !Owner.View.LoadingPlaylists;
            }
        }
        #endregion

        #endregion  Update for 4.0 end
    }

    public class CheckBoxStateShouldChangeEventArgs : EventArgs
    {
        private bool _isThreeState;
        public bool IsThreeState
        {
            get { return _isThreeState; }
        }
        private Nullable<bool> _isChecked;
        public Nullable<bool> IsChecked
        {
            get
            {
                return _isChecked;
            }
        }
        public CheckBoxStateShouldChangeEventArgs(bool isThreeState, Nullable<bool> isChecked)
        {
            _isChecked = isChecked;
            _isThreeState = isThreeState;
        }
    }
}
