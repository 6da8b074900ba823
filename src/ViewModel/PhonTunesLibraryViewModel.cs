/*
 * Presents one device library's songs and playlists to a WPF view, built on a LibraryDataModel
 * that loads them asynchronously and reports back through events. A load runs in order: the
 * songs-loaded handler copies songs into SongsViewModel on the dispatcher and starts the playlist
 * load, and the playlists-loaded handler fills PlaylistsViewModel, rebuilds the artist or album
 * tiles and reactivates the owning device. SongsView is the shared default collection view over
 * the songs; searching, tile filtering and sorting all replace its Filter or CustomSort. Selection
 * counts, total size and the tri-state select-all flag are kept here from calls made by the song
 * and playlist models, with the flag recomputed on a short dispatcher timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.DataModel;
using System.Windows.Data;
using System.ComponentModel;
using DrateVan.PhonTunes.PInvoke;
using System.Collections;
using System.Windows.Threading;
using System.Windows;

namespace DrateVan.PhonTunes.ViewModel
{
    public class PhonTunesLibraryViewModel : BindableBase
    {
        /// <summary>
        /// Base name for new playlists; GetUniqeDefaultPlaylistName appends a counter to it when
        /// the name is taken.
        /// </summary>
        private const string DEFAULT_PLAYLIST_NAME = "New Playlist";

        LibraryDataModel _libDataModel;

        /// <summary>
        /// Tile collections keyed by playlist id, where key 0 holds the tiles for the whole
        /// library; GetFilters fills them, and RefreshLibrary and AddMusicToPlaylist drop entries.
        /// </summary>
        Dictionary<ulong, ObservableCollection<LibraryMusicViewFilter>> _cachedAlbumViewFilters;
        Dictionary<ulong, ObservableCollection<LibraryMusicViewFilter>> _cachedArtistViewFilters;

        public event EventHandler LibraryPlaylistsLoaded;
        public event EventHandler LibraryMusicLoaded;

        public LibraryDataModel LibraryData
        {
            get { return _libDataModel; }
        }

        /// <summary>
        /// Sum of Size over the ids in _totalMusicSelectionInLibrary; UpdateSelectionStatistics
        /// keeps both in step and MusicSelectionStatistics formats them.
        /// </summary>
        ulong _totalSelectionSizeInLibrary = 0ul;
        bool _hasMusicSelected = false;
        /// <summary>
        /// Tri-state select-all value: true when every visible song is selected, null when only
        /// some are, false when none are or the view is empty.
        /// </summary>
        bool? _isAllSongSelected = false;
        bool _isPartlySelected;

        /// <summary>
        /// The data model gets a back reference to this view model, and both loading flags start
        /// true so CanRefresh is false until the first song and playlist loads report in.
        /// </summary>
        public PhonTunesLibraryViewModel(LibraryDataModel dataModel)
        {
            _libDataModel = dataModel;
            dataModel.View = this;

            LoadingMusic = true;
            LoadingPlaylists = true;

            _songsViewModel = new ObservableCollection<MusicDataModel>();
            _playlistsViewModel = new ObservableCollection<PlayListDataModel>();

            _libDataModel.LibraryLoading += new EventHandler<LibrarySongsLoadingEventArgs>(OnLibraryMusicLoading);
            _libDataModel.LibraryLoaded += new EventHandler<LibrarySongsLoadedEventArgs>(OnLibraryMusicLoaded);

            _libDataModel.LibraryPlaylistsLoading += new EventHandler<LibraryPlaylistsLoadingEventArgs>(OnLibraryPlaylistsLoading);
            _libDataModel.LibraryPlaylistsLoaded += new EventHandler<LibraryPlaylistsLoadedEventArgs>(OnLibraryPlaylistsLoaded);

            _cachedAlbumViewFilters = new Dictionary<ulong, ObservableCollection<LibraryMusicViewFilter>>();
            _cachedArtistViewFilters = new Dictionary<ulong, ObservableCollection<LibraryMusicViewFilter>>();
        }

        /// <summary>
        /// A new song load resets the selection totals, so counts from the previous load are not
        /// carried over.
        /// </summary>
        private void OnLibraryMusicLoading(object sender, LibrarySongsLoadingEventArgs e)
        {
            LoadingMusic = true;
            LoadingPlaylists = true;
            ClearViewModel();
        }

        /// <summary>
        /// Events for another device or library type are ignored, because the data model's ids are
        /// compared with the ones carried by the event.
        /// </summary>
        private void OnLibraryMusicLoaded(object sender, LibrarySongsLoadedEventArgs e)
        {
            if (e.DeviceId == _libDataModel.DeviceId && e.LibraryType == _libDataModel.LibraryType)
            {
                LoadingMusic = false;
                // Songs are added inside BeginInvoke so the ObservableCollection bound to the view
                // changes on the UI thread; playlists are requested only after every song is in
                // SongsViewModel, so playlist loading follows song loading.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (MusicDataModel item in _libDataModel.LibrarySongs)
                        {
                            
                            lock (SongsView)
                            {
                                // Each song gets this view model as Owner, which lets it call back
                                // into the selection methods below.
                                item.Owner = this;
                                SongsViewModel.Add(item);
                            }
                        }

                        LoadLibraryPlaylists();
                        if (LibraryMusicLoaded != null)
                        {
                            LibraryMusicLoaded(this, new EventArgs());
                        }
                    })); 
            }
            
        }

        /// <summary>
        /// Fills PlaylistsViewModel on the dispatcher, raises LibraryPlaylistsLoaded, rebuilds the
        /// tiles for the last used filter type and reactivates the device that LoadLibrarySongs or
        /// RefreshLibrary deactivated; Owner must be set before this runs.
        /// </summary>
        private void OnLibraryPlaylistsLoaded(object sender, LibraryPlaylistsLoadedEventArgs e)
        {
            LoadingPlaylists = false;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (e.DeviceId == _libDataModel.DeviceId && e.LibraryType == _libDataModel.LibraryType)
                {
                    LoadingPlaylists = false;
                    // Ends the refresh that RefreshLibrary began; the property has no change
                    // notification.
                    IsRefrehing = false;

                    foreach (PlayListDataModel item in _libDataModel.Playlists)
                    {
                        _playlistsViewModel.Add(item);
                    }

                    if (LibraryPlaylistsLoaded != null)
                    {
                        LibraryPlaylistsLoaded(this, new EventArgs());
                    }
                    // RefreshUI also resets HasMusicSelected to false, so the selection state
                    // starts clean once playlists are in.
                    RefreshUI();
                    GetFilters(_filterViewType);

                    Owner.ActivateDevice();
                    
                }
                
            
            }));
            
        }

        private void OnLibraryPlaylistsLoading(object sender, LibraryPlaylistsLoadingEventArgs e)
        {
            LoadingPlaylists = true;
        }

        /// <summary>
        /// Called when a song load starts; clears the selected ids and their total size, then
        /// notifies the computed properties.
        /// </summary>
        private void ClearViewModel()
        {
            _totalMusicSelectionInLibrary = new List<ulong>();
            _totalSelectionSizeInLibrary = 0;
            RefreshUI();
        }

        /// <summary>
        /// These properties have no backing field of their own, so their bindings only refresh when
        /// they are raised here by name.
        /// </summary>
        private void RefreshUI()
        {
            this.OnPropertyChanged("MusicSelectionStatistics");
            this.OnPropertyChanged("LibraryMusicCount");
            this.OnPropertyChanged("Name");

            this.HasMusicSelected = false;
        }

        /// <summary>
        /// Devices other than the computer are deactivated for the duration of the load;
        /// OnLibraryPlaylistsLoaded activates them again when the playlists arrive.
        /// </summary>
        public void LoadLibrarySongs()
        {
            LoadingMusic = true;

            if (Owner.DeviceType != DeviceType.Computer)
            {
                Owner.DeactivateDevice();
            }
            _libDataModel.StartLoadLibraryMusic();
        }

        public void LoadLibraryPlaylists()
        {
            LoadingPlaylists = true;
            _libDataModel.StartLoadLibraryPlaylists();
        }

        private bool _loadingLibraryMusic;
        public bool LoadingMusic
        {
            get
            {
                return _loadingLibraryMusic;
            }
            set
            {
                SetProperty(ref _loadingLibraryMusic, value, "LoadingMusic");
            }
        }

        private bool _loadingPlaylists;
        public bool LoadingPlaylists
        {
            get
            {
                return _loadingPlaylists;
            }
            set
            {
                SetProperty(ref _loadingPlaylists, value, "LoadingPlaylists");
            }
        }

        private ObservableCollection<PlayListDataModel> _playlistsViewModel;
        public ObservableCollection<PlayListDataModel> PlaylistsViewModel
        {
            get
            {
                return _playlistsViewModel;
            }
            set
            {
                SetProperty(ref _playlistsViewModel, value, "PlaylistsViewModel");
            }
        }

        private ObservableCollection<MusicDataModel> _songsViewModel;
        public ObservableCollection<MusicDataModel> SongsViewModel
        {
            get
            {
                return _songsViewModel;
            }
            set
            {
                SetProperty(ref _songsViewModel, value, "SongsViewModel");
            }
        }

        private PlayListDataModel _selectedPlaylist;
        public PlayListDataModel SelectedPlaylist
        {
            get
            {
                return _selectedPlaylist;
            }
            set
            {
                SetProperty(ref _selectedPlaylist, value, "SelectedPlaylist");
            }
        }

        public LibraryType LibraryType
        {
            get
            {
                return _libDataModel.LibraryType;
            }
        }

        /// <summary>
        /// Copies the selection into the static SelectedPlaylistId and, once playlists are loaded,
        /// restricts SongsView to the playlist's songs; DeferRefresh applies the filter with a
        /// single view refresh.
        /// </summary>
        private void OnSelectedPlaylistChanged()
        {
            if (_selectedPlaylist == null)
            {
                PhonTunesLibraryViewModel.SelectedPlaylistId = 0;
            }
            else
            {
                PhonTunesLibraryViewModel.SelectedPlaylistId = _selectedPlaylist.Id;

                if (!LoadingPlaylists)
                {
                    using (SongsView.DeferRefresh())
                    {
                        SongsView.Filter = IsInSelectedPlaylist;
                    }
                }
            }
        }

        /// <summary>
        /// Collection-view filter; with no playlist selected nothing passes, and an object that is
        /// not a MusicDataModel is looked up as null.
        /// </summary>
        private bool IsInSelectedPlaylist(object obj)
        {
            if (_selectedPlaylist == null) 
            {
                return false;
            }
            MusicDataModel m = obj as MusicDataModel;
            if(_selectedPlaylist.Songs.Contains(m))
            {
                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only runs when neither songs nor playlists are loading; clearing both tile caches means
        /// thumbnails are fetched again when GetFilters next runs, and the device stays deactivated
        /// until the playlists-loaded handler activates it.
        /// </summary>
        public void RefreshLibrary()
        {

            if (CanRefresh)
            {
                IsRefrehing = true;
                SongsViewModel.Clear();
                _cachedAlbumViewFilters.Clear();
                _cachedArtistViewFilters.Clear();
                ViewFilters.Clear();
                PlaylistsViewModel.Clear();
                Owner.DeactivateDevice();

                LoadingMusic = true;
                LoadingPlaylists = true;
                _libDataModel.RefreshLibrary();
            }
        }

        public bool CanRefresh
        {
            get
            {
                return !_loadingLibraryMusic && !_loadingPlaylists;
            }
        }

        /// <summary>
        /// The data model returns null when it does not create the playlist, in which case the list
        /// shown is left unchanged.
        /// </summary>
        public void AddPlaylist(string playlistName)
        {
            PlayListDataModel p = _libDataModel.AddPlaylist(playlistName);
            if (p != null)
            {
                PlaylistsViewModel.Add(p);
            }
        }

        /// <summary>
        /// The controller result 0 is treated as success; only then are the songs appended to the
        /// local playlist and that playlist's tiles dropped so GetFilters rebuilds them, while the
        /// library tiles under key 0 are kept.
        /// </summary>
        public void AddMusicToPlaylist(ulong targetPlaylistId, IEnumerable<MusicDataModel> selectedMusic)
        {
            if (PhonTunesMusicTransferController.GetController().AddMusicToPlayListInLibrary(_libDataModel.DeviceId, LibraryType, targetPlaylistId, selectedMusic) == 0)
            {
                PlayListDataModel currentPlaylist = PlaylistsViewModel.FirstOrDefault(p => p.Id == targetPlaylistId);
                if (currentPlaylist != null)
                {
                    currentPlaylist.Songs.AddRange(selectedMusic);
                    _cachedAlbumViewFilters.Remove(targetPlaylistId);
                    _cachedArtistViewFilters.Remove(targetPlaylistId);
                }                
            }
        }

        /// <summary>
        /// Passes straight to the data model; PlaylistsViewModel is not changed here.
        /// </summary>
        public bool DeletePlaylist(ulong playlistId, bool deletingFile)
        {
            return _libDataModel.DeletePlaylist(playlistId, deletingFile);
            
        }

        /// <summary>
        /// SelectedPlaylist must be set; a result of 0 from the playlist is reported as true.
        /// </summary>
        public bool RemoveSelectedSongsFromSelectedPlaylist(bool deletingFile)
        {
            return SelectedPlaylist.RemoveSelectedSongs(this.LibraryType, deletingFile) == 0;
        }

        public bool RemoveSelectedSongsFromLibrary()
        {
            return _libDataModel.RemoveSelectedSongs() == 0;
        }


        

        ListCollectionView _songsView;
        /// <summary>
        /// Created on first use from the default view of SongsViewModel, which WPF shares with
        /// every binding to that collection, so any filter or sort set here shows wherever the
        /// collection is bound.
        /// </summary>
        public ListCollectionView SongsView
        {
            get
            {
                if (_songsView == null)
                {
                    _songsView = CollectionViewSource.GetDefaultView(SongsViewModel) as ListCollectionView;
                    _songsView.CustomSort = new MusicSorter(_sortColumnType, _sortDirection);
                }
                return _songsView;
            }
            set
            {
                SetProperty(ref _songsView, value, "SongsView");
            }
        }

        /// <summary>
        /// Static, so the value is shared by every library view model.
        /// </summary>
        private static ulong _selectedPlaylistId;

        public static ulong SelectedPlaylistId
        {
            get { return _selectedPlaylistId; }
            set { _selectedPlaylistId = value; }
        }


        /// <summary>
        /// Tries the base name, then the base name with 1, 2 and so on appended and no space
        /// between; with "New Playlist" and "New Playlist1" already present, the loop runs twice
        /// and returns "New Playlist2".
        /// </summary>
        public string GetUniqeDefaultPlaylistName()
        {
            int count = 0;
            string newPlaylistName = DEFAULT_PLAYLIST_NAME;
            while (PlaylistsViewModel.FirstOrDefault(p => p.PlayListName.Equals(newPlaylistName)) != null)
            {
                count++;
                newPlaylistName = String.Format("{0}{1}", DEFAULT_PLAYLIST_NAME, count);
            }
            return newPlaylistName;
        }

        /// <summary>
        /// Clears the selected ids held by the library and by each playlist; the totals behind
        /// MusicSelectionStatistics are not changed here.
        /// </summary>
        internal void ClearMusicSelection()
        {
            LibraryData.SelectedMusicId.Clear();

            foreach (PlayListDataModel item in PlaylistsViewModel)
            {
                item.SelectedMusicIdList.Clear();
            }
        }

        List<ulong> _totalMusicSelectionInLibrary;
        DispatcherTimer _statusUpdateTimer;

        /// <summary>
        /// Called with each selection change of a song. A selection adds the id and size once, even
        /// if the same song is selected in several places; a deselection removes them only when
        /// neither the library nor any playlist still lists the id. For example, a song selected
        /// both in the library and in one playlist and then deselected in the library only stays
        /// counted until the playlist drops it too.
        /// </summary>
        internal void UpdateSelectionStatistics(MusicDataModel musicDataModel, bool isSelected)
        {
            {
                if (_totalMusicSelectionInLibrary == null) 
                {
                    _totalMusicSelectionInLibrary = new List<UInt64>();
                }
                if (isSelected)
                {
                    if (!_totalMusicSelectionInLibrary.Contains(musicDataModel.Id))
                    {
                        _totalMusicSelectionInLibrary.Add(musicDataModel.Id);
                        _totalSelectionSizeInLibrary += musicDataModel.Size;
                        OnPropertyChanged("MusicSelectionStatistics");
                    }
                }
                else
                {
                    if (_totalMusicSelectionInLibrary.Contains(musicDataModel.Id))
                    {
                        if (!LibraryData.SelectedMusicId.Contains(musicDataModel.Id) && PlaylistsViewModel.All(p => !p.SelectedMusicIdList.Contains(musicDataModel.Id)))
                        {
                            _totalMusicSelectionInLibrary.Remove(musicDataModel.Id);
                            _totalSelectionSizeInLibrary -= musicDataModel.Size;
                            OnPropertyChanged("MusicSelectionStatistics");
                        }
                    }
                }

                // The select-all state is recomputed after a delay rather than once for each song
                // in a bulk selection.
                StartUpdateStatusTimer();
            }
        }

        /// <summary>
        /// Creates the timer once; the tick stops the timer before computing, so a burst of calls
        /// made while it is running leads to a single GetSelectStatus run on the dispatcher thread
        /// about 50 ms later.
        /// </summary>
        private void StartUpdateStatusTimer()
        {

            if (_statusUpdateTimer == null)
            {
                _statusUpdateTimer = new DispatcherTimer();
                _statusUpdateTimer.Interval = TimeSpan.FromMilliseconds(50);
                _statusUpdateTimer.Tick += (d, e) =>
                    {
                        _statusUpdateTimer.Stop();
                        IsAllSongSelected = GetSelectStatus();
                    };
            }
            _statusUpdateTimer.Start();



        }

        /// <summary>
        /// Fills the "Library_Selection_Statistic" resource format with count, size and unit; with
        /// no selection it uses 0, 0 and "MB", otherwise UtilityHelper picks the unit and the value
        /// is shown with two decimals.
        /// </summary>
        public string MusicSelectionStatistics
        {
            get
            {
                if (_totalMusicSelectionInLibrary == null || _totalMusicSelectionInLibrary.Count == 0)
                {
                    return String.Format(App.GetResourceForKey("Library_Selection_Statistic"), 0, 0, "MB");
                }
                else
                {
                    string sizeUnit = string.Empty;
                    double displayValue = UtilityHelper.CalculateFileSizeAndUnit(_totalSelectionSizeInLibrary, ref sizeUnit);
                    return String.Format(App.GetResourceForKey("Library_Selection_Statistic"), _totalMusicSelectionInLibrary.Count, displayValue.ToString("N2"), sizeUnit);
                }
            }
        }

        /// <summary>
        /// Resets the totals and both select-all flags in one step; the per-library and
        /// per-playlist id lists are not touched.
        /// </summary>
        public void ClearSelectionStatistics()
        {
            _totalMusicSelectionInLibrary.Clear();
            _totalSelectionSizeInLibrary = 0;
            IsAllSongSelected = false;
            IsPartiallySelected = false;
            OnPropertyChanged("MusicSelectionStatistics");
        }

        public int LibraryMusicCount
        {
            get
            {
                return SongsViewModel.Count;
            }
        }

        public String Name
        {
            get
            {
                return _libDataModel.Name;
            }
        }

        private string _searchKeyword;
        /// <summary>
        /// The search runs only when SetProperty reports the keyword actually changed, so setting
        /// the same text again does not re-filter.
        /// </summary>
        public string SearchKeyword
        {
            get
            {
                return _searchKeyword;
            }
            set
            {
                if (SetProperty(ref _searchKeyword, value, "SearchKeyword"))
                {
                    DoSearchInDefaultView();
                }
            }
        }

        /// <summary>
        /// Chooses the playlist search when a playlist is selected and the library search
        /// otherwise, then recomputes the select-all state for the songs now visible; this filter
        /// replaces any artist or album tile filter.
        /// </summary>
        internal void DoSearchInDefaultView()
        {
            if (SongsViewModel != null)
            {
                if (SelectedPlaylist != null)
                {
                    SongsView.Filter = DoSearchInPlaylist;
                }
                else
                {
                    SongsView.Filter = DoSearchInLibrary;
                }

                UpdateViewSelectionStatus();
            }
        }

        /// <summary>
        /// Walks the filtered view using each song's IsSelectedByCurrentPlaylist flag and stops as
        /// soon as one selected and one unselected song are found, since that already means
        /// partial. For example, 3 visible songs with 2 selected give null and partial; an empty
        /// view gives false and false.
        /// </summary>
        private void UpdateViewSelectionStatus()
        {
            int selectedItemCount = 0;
            int unselectedItemCount = 0;
            foreach (var item in SongsView)
            {
                if ((item as MusicDataModel).IsSelectedByCurrentPlaylist)
                {
                    selectedItemCount++;
                }
                else
                {
                    unselectedItemCount++;
                }

                if (selectedItemCount > 0 && unselectedItemCount > 0)
                {
                    break;
                }


            }

            if (selectedItemCount > 0)
            {
                if (unselectedItemCount == 0)
                {
                    IsAllSongSelected = true;
                    IsPartiallySelected = false;
                }
                else
                {
                    IsAllSongSelected = null;
                    IsPartiallySelected = true;
                }
            }
            else
            {
                IsAllSongSelected = false;
                IsPartiallySelected = false;
            }
        }

        /// <summary>
        /// Songs outside the selected playlist never pass; within it an empty keyword passes
        /// everything, otherwise the keyword is compared case-insensitively by lowering both sides.
        /// </summary>
        private bool DoSearchInPlaylist(object item)
        {
            if (IsInSelectedPlaylist(item))
            {
                if (string.IsNullOrEmpty(_searchKeyword))
                {
                    return true;
                }
                else
                {
                    var keyword = _searchKeyword.ToLowerInvariant();
                    var songModel = item as MusicDataModel;

                    // A substring match in any one of artist, title or album is enough; "rock"
                    // matches an album named "Hard Rock Hits".
                    return songModel.Artist.ToLowerInvariant().Contains(keyword) || 
                        songModel.Name.ToLowerInvariant().Contains(keyword) || 
                        songModel.Album.ToLowerInvariant().Contains(keyword);
                }
            }
            return false;
        }

        /// <summary>
        /// Same matching as the playlist search but over every song in the library.
        /// </summary>
        private bool DoSearchInLibrary(object item)
        {
            if (string.IsNullOrEmpty(_searchKeyword))
            {
                return true;
            }
            else
            {

                var keyword = _searchKeyword.ToLowerInvariant();
                var songModel = item as MusicDataModel;

                return songModel.Artist.ToLowerInvariant().Contains(keyword) ||
                    songModel.Name.ToLowerInvariant().Contains(keyword) ||
                    songModel.Album.ToLowerInvariant().Contains(keyword);
            }
        }

        private ObservableCollection<LibraryMusicViewFilter> _viewFilters;
        /// <summary>
        /// Created empty on first read so bindings get a collection before GetFilters runs.
        /// </summary>
        public ObservableCollection<LibraryMusicViewFilter> ViewFilters
        {
            get
            {
                if (_viewFilters == null)
                {
                    _viewFilters = new ObservableCollection<LibraryMusicViewFilter>();
                }
                return _viewFilters;
            }
            set
            {
                SetProperty(ref _viewFilters, value, "ViewFilters");
            }
        }

        /// <summary>
        /// Last type passed to GetFilters; the playlists-loaded handler uses it to rebuild the
        /// tiles after a load.
        /// </summary>
        FilterViewType _filterViewType;
        /// <summary>
        /// Builds the artist or album tiles for the selected playlist, or for the whole library
        /// when id is 0, and caches them per playlist id. A later call for the same playlist and
        /// type reuses the cached tiles, so thumbnails are fetched only once until RefreshLibrary
        /// clears the cache; AddMusicToPlaylist drops the tiles of the playlist it adds to. Tiles
        /// are sorted by name.
        /// </summary>
        public void GetFilters(FilterViewType filterType)
        {
            _filterViewType = filterType;
            List<LibraryMusicViewFilter> filters = new List<LibraryMusicViewFilter>();
            // Key 0 stands for the whole library when no playlist is selected.
            ulong playlistId = SelectedPlaylist == null ? 0 : SelectedPlaylist.Id;
            IEnumerable<IGrouping<string, MusicDataModel>> loadedFilter = null;
            switch (filterType)
            {
                case FilterViewType.ByArtists:
                    if (_cachedArtistViewFilters.ContainsKey(playlistId))
                    {
                        // The cached collection instance is reused as is, so no thumbnails are
                        // fetched for a repeat request.
                        ViewFilters = _cachedArtistViewFilters[playlistId];
                        return;
                    }
                    if (SelectedPlaylist != null)
                    {
                        loadedFilter = from m in SelectedPlaylist.Songs
                                       group m by m.Artist;
                    }
                    else
                    {
                        loadedFilter = from m in SongsViewModel
                                       group m by m.Artist;
                    }
                    
                    if (loadedFilter != null)
                    {
                        foreach (var item in loadedFilter)
                        {
                            // The tile takes its name from the first song in the group and its
                            // image from the first song in the group that has artwork.
                            MusicDataModel model = item.FirstOrDefault();
                            MusicDataModel imgModel = item.FirstOrDefault(m => m.HasArtwork);
                            bool hasImage = imgModel != null;
                            if (model != null)
                            {
                                LibraryMusicViewFilter filter = new LibraryMusicViewFilter();
                                filter.Filter = model.Artist;
                                filter.Type = FilterViewType.ByArtists;
                                if (hasImage)
                                {
                                    // Thumbnails are requested at 70 by 70 from the controller for
                                    // this device and library type.
                                    filter.FilterImage = PhonTunesMusicTransferController.GetController().GetMusicCoverThumb(this.LibraryData.DeviceId,
                                    this.LibraryType, imgModel.File, 70.0, 70.0);
                                }
                                else
                                {
                                    // Artists whose songs have no artwork show the application's
                                    // default artist image.
                                    filter.FilterImage = (Application.Current as App).DefaultArtistCoverImage;
                                }
                                filters.Add(filter);
                            }
                        }  
                    }

                    break;
                case FilterViewType.ByAlbums:
                    if (_cachedAlbumViewFilters.ContainsKey(playlistId))
                    {
                        ViewFilters = _cachedAlbumViewFilters[playlistId];
                        
                        return;
                    }
                    if (SelectedPlaylist != null)
                    {
                        loadedFilter = from m in SelectedPlaylist.Songs
                                       group m by m.Album;
                    }
                    else
                    {
                        loadedFilter = from m in SongsViewModel
                                       group m by m.Album;
                    }
                    if (loadedFilter != null)
                    {
                        foreach (var album in loadedFilter)
                        {
                            MusicDataModel model = album.FirstOrDefault();
                            // As for artists, the first song in the album group with artwork
                            // supplies the thumbnail.
                            MusicDataModel imgModel = album.FirstOrDefault(m => m.HasArtwork);
                            bool hasImage = imgModel != null;
                            if (model != null)
                            {
                                LibraryMusicViewFilter filter = new LibraryMusicViewFilter();
                                filter.Filter = model.Album;
                                filter.Type = FilterViewType.ByAlbums;
                                if (hasImage)
                                {
                                    filter.FilterImage = PhonTunesMusicTransferController.GetController().GetMusicCoverThumb(this.LibraryData.DeviceId,
                                    this.LibraryType, imgModel.File, 70.0, 70.0);
                                }
                                else
                                {
                                    filter.FilterImage = (Application.Current as App).DefaultAlbumCoverImage;
                                }
                                
                                filters.Add(filter);
                            }
                        }
                    }

                    break;

                case FilterViewType.None:
                default:
                    ViewFilters = null;
                    break;
            }
            // Tiles are sorted by name with the default string comparer before being published;
            // the same collection instance is then stored in the cache for this playlist and type.
            ViewFilters = new ObservableCollection<LibraryMusicViewFilter>(filters.OrderBy(f => f.Filter));
            if (filterType == FilterViewType.ByAlbums)
            {
                _cachedAlbumViewFilters[playlistId] = ViewFilters;
            }
            else if (filterType == FilterViewType.ByArtists)
            {
                _cachedArtistViewFilters[playlistId] = ViewFilters;
            }
        }

        /// <summary>
        /// Does nothing until SongsView has been created, because the field is checked rather than
        /// the property. A tile filter replaces the keyword search filter, so the search text is
        /// not applied while a tile is active.
        /// </summary>
        public void DoFilterInFilterView(LibraryMusicViewFilter filter)
        {
            if (_songsView != null)
            {
                
                switch (filter.Type)
                {
                    case FilterViewType.ByAlbums:
                        {
                            using (SongsView.DeferRefresh())
                            {
                                // Album names are compared ordinally without case; with a playlist
                                // selected a song must also belong to it, so for example a library
                                // song from the album that is not in the playlist is hidden.
                                SongsView.Filter = o =>
                                {
                                    MusicDataModel m = o as MusicDataModel;
                                    if (SelectedPlaylist != null)
                                    {
                                        if (IsInSelectedPlaylist(o))
                                        {
                                            if (String.Equals(filter.Filter, m.Album, StringComparison.OrdinalIgnoreCase))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return String.Equals(filter.Filter, m.Album, StringComparison.OrdinalIgnoreCase);
                                    }
                                    return false;
                                };
                            }
                        }
                        
                        break;
                    case FilterViewType.ByArtists:
                        {
                            using (SongsView.DeferRefresh())
                            {
                                // Same rule as the album case, matched on the artist name.
                                SongsView.Filter = o =>
                                {
                                    MusicDataModel m = o as MusicDataModel;
                                    if (SelectedPlaylist != null)
                                    {
                                        if (IsInSelectedPlaylist(o))
                                        {
                                            if (String.Equals(filter.Filter, m.Artist, StringComparison.OrdinalIgnoreCase))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return String.Equals(filter.Filter, m.Artist, StringComparison.OrdinalIgnoreCase);
                                    }
                                    return false;
                                };
                            }
                        }
                        break;
                    case FilterViewType.None:
                    default:
                        // A tile with no type returns the view to the keyword search for the
                        // library or playlist.
                        DoSearchInDefaultView();
                        break;
                }
            }
        }

        public bool HasMusicSelected
        {
            get
            {
                return _hasMusicSelected;
            }
            set
            {
                SetProperty(ref _hasMusicSelected, value, "HasMusicSelected");
            }
        }

        /// <summary>
        /// True when the library or any playlist has at least one selected id; with no songs loaded
        /// it is false regardless of those lists.
        /// </summary>
        internal void OnPlaylistSelectedMusicChanged()
        {
            bool playlistSelect = true;
            if (SongsViewModel.Count == 0)
            {
                HasMusicSelected = false;
                return;
            }
            
            if (PlaylistsViewModel.All(p => p.SelectedMusicIdList.Count == 0))
            {
                if (LibraryData.SelectedMusicId.Count == 0)
                {
                    playlistSelect = false;
                }
            }

            
                HasMusicSelected = playlistSelect;
            

        }




        public bool IsPartiallySelected
        {
            get
            {
                return _isPartlySelected;
            }
            set
            {
                SetProperty(ref _isPartlySelected, value, "IsPartiallySelected");
            }
        }

        public bool? IsAllSongSelected
        {
            get
            {

                return _isAllSongSelected;
            }
            set
            {
                SetProperty(ref _isAllSongSelected, value, "IsAllSongSelected");
            }
        }


        /// <summary>
        /// Copies the filtered view into a list, then checks it against the selected playlist's
        /// ids, or the library's ids when no playlist is selected: all selected gives true, some
        /// gives null, none gives false, and IsPartiallySelected is set to match. An empty view
        /// returns false and leaves IsPartiallySelected as it was.
        /// </summary>
        private bool? GetSelectStatus()
        {
            
            bool? returnValue;
            List<MusicDataModel> itemList = new List<MusicDataModel>();
            lock (_songsView)
            {
                foreach (var item in _songsView)
                {
                    itemList.Add(item as MusicDataModel);
                }
            }
            if (itemList.Count == 0)
            {
                return false;
            }
            else
            {
                returnValue = false;
                if (SelectedPlaylist != null)
                {
                    if (itemList.All(m => SelectedPlaylist.SelectedMusicIdList.Contains(m.Id)))
                    {
                        returnValue = true;
                        IsPartiallySelected = false;
                    }
                    else if (itemList.Any(m => SelectedPlaylist.SelectedMusicIdList.Contains(m.Id)))
                    {
                        returnValue = null;
                        IsPartiallySelected = true;
                    }
                    else
                    {
                        returnValue = false;
                        IsPartiallySelected = false;
                    }
                }
                else
                {
                    if (itemList.All(m => LibraryData.SelectedMusicId.Contains(m.Id)))
                    {
                        returnValue = true;
                        IsPartiallySelected = false;
                    }
                    else if (itemList.Any(m => LibraryData.SelectedMusicId.Contains(m.Id)))
                    {
                        returnValue = null;
                        IsPartiallySelected = true;
                    }
                    else
                    {
                        returnValue = false;
                        IsPartiallySelected = false;
                    }

                }
            }
            return returnValue;
        }

        /// <summary>
        /// Editing is off for the two Android library types and while playlists are still loading.
        /// </summary>
        public bool CanLibraryPlaylistsEdit
        {
            get
            {
                return LibraryType != LibraryType.AndroidStorage && LibraryType != LibraryType.AndroidMTP && !LoadingPlaylists;
            }
        }

        /// <summary>
        /// Device that owns this library; LoadLibrarySongs, RefreshLibrary and the playlists-loaded
        /// handler call it to deactivate and activate the device.
        /// </summary>
        public PhonTunesDeviceDataModel Owner { get; set; }

        SortColumnType _sortColumnType = SortColumnType.Default;
        /// <summary>
        /// Changing the column rebuilds the sorter and recomputes the select-all state; the current
        /// filter is kept.
        /// </summary>
        public SortColumnType SortColumnType
        {
            get
            {
                return _sortColumnType;
            }
            set
            {
                if (SetProperty(ref _sortColumnType, value, "SortColumnType"))
                {
                    RefreshView(true, false);
                }
            }
        }

        /// <summary>
        /// Changing the direction reapplies the sorter the same way as a column change.
        /// </summary>
        ListSortDirection _sortDirection;
        public ListSortDirection SortDirection
        {
            get
            {
                return _sortDirection;
            }
            set
            {
                if (SetProperty(ref _sortDirection, value, "SortDirection"))
                {
                    RefreshView(true, false);
                }
            }
        }

        /// <summary>
        /// Sort and filter changes are made inside one DeferRefresh so the view re-sorts and
        /// re-filters once; the select-all state is recomputed afterwards against the refreshed
        /// view.
        /// </summary>
        private void RefreshView(bool isSorterChanged, bool isFilterChanged)
        {
            if (SongsView != null)
            {
                using (SongsView.DeferRefresh())
                {
                    if (isSorterChanged)
                    {
                        SongsView.CustomSort = new MusicSorter(this.SortColumnType, SortDirection);
                    }
                    if (isFilterChanged)
                    {
                        if (SelectedPlaylist == null)
                        {
                            SongsView.Filter = DoSearchInLibrary;
                        }
                        else
                        {
                            SongsView.Filter = DoSearchInPlaylist;
                        }


                    }
                }
                UpdateViewSelectionStatus();
  
            }
        }

        /// <summary>
        /// Set true by RefreshLibrary and false when the playlists of the refreshed library arrive;
        /// no change notification is raised.
        /// </summary>
        public bool IsRefrehing { get; private set; }
    }
}
