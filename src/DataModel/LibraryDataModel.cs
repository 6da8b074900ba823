/*
 * Loads a device library's songs and playlists on background workers and keeps them, together with
 * a library-wide song selection, for the library view. StartLoadLibraryMusic deactivates the
 * view's owning device and fills LibrarySongs. StartLoadLibraryPlaylists then builds Playlists by
 * matching each playlist's song ids against LibrarySongs, so LibrarySongs has to be filled before
 * the playlist load runs, and the device is reactivated when that load completes. The Loading
 * events are raised on the worker threads, while the Loaded events come from RunWorkerCompleted.
 * Playlist and song edits go straight through the shared transfer controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Mime;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;
using MediaType = DrateVan.PhonTunes.PInvoke.MediaType;

namespace DrateVan.PhonTunes.DataModel
{
    /// <summary>
    /// Adds library-specific state on top of the device playlist source: the library's songs, its
    /// playlists and a list of selected song ids.
    /// </summary>
    public class LibraryDataModel : PlayListSourceDataModel
    {
        /// <summary>
        /// Created on first use and reused, so a call to StartLoadLibraryMusic while a load is
        /// running is ignored.
        /// </summary>
        private BackgroundWorker _libraryLoadBackgroundWorker;
        /// <summary>
        /// Created on first use and reused; a call to StartLoadLibraryPlaylists while it is busy
        /// does nothing.
        /// </summary>
        private BackgroundWorker _libraryLoadPlaylistBackgroundWorker;

        #region Event
        /// <summary>
        /// Raised from RunWorkerCompleted once the song load's DoWork has returned.
        /// </summary>
        public event EventHandler<LibrarySongsLoadedEventArgs> LibraryLoaded;
        public event EventHandler<LibraryPlaylistsLoadedEventArgs> LibraryPlaylistsLoaded;
        /// <summary>
        /// Raised on the worker thread at the start of DoWork, so handlers that touch the UI have
        /// to marshal themselves.
        /// </summary>
        public event EventHandler<LibrarySongsLoadingEventArgs> LibraryLoading;
        public event EventHandler<LibraryPlaylistsLoadingEventArgs> LibraryPlaylistsLoading;
        #endregion

        public LibraryDataModel(string deviceId, LibraryType libType)
        {
            DeviceId = deviceId;
            LibraryType = libType;
            Playlists = new List<PlayListDataModel>();
        }

        #region Properties
        private List<MusicDataModel> _librarySongs;
        public List<MusicDataModel> LibrarySongs
        {
            get { return _librarySongs; }
            private set { _librarySongs = value; }
        }

        private List<PlayListDataModel> _playlists;
        public List<PlayListDataModel> Playlists
        {
            get { return _playlists; }
            private set { _playlists = value; }
        }

        /// <summary>
        /// Returns null, not an empty list, when Playlists is empty. Otherwise it drops Unclassfied
        /// and Smart playlists, so a library with only smart playlists yields an empty list rather
        /// than null.
        /// </summary>
        public List<PlayListDataModel> ValidTransferPlaylists
        {
            get
            {
                if (Playlists.Count > 0)
                {
                    return Playlists.Where(
                        p => p.ListType != PlayListType.Unclassfied && p.ListType != PlayListType.Smart).ToList();
                }
                return null;
            }
        }

        private LibraryType _libraryType;
        public LibraryType LibraryType
        {
            get { return _libraryType; }
            private set { _libraryType = value; }
        }

        private string _deviceId;
        public string DeviceId
        {
            get { return _deviceId; }
            private set { _deviceId = value; }
        }

        private bool _isRefreshing;
        /// <summary>
        /// Set to true by RefreshLibrary's worker after the controller refresh, whatever result
        /// code that refresh returns.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { _isRefreshing = value; }
        }

        /// <summary>
        /// Backing field for SelectedMusicId, which creates the list on first read.
        /// </summary>
        private List<ulong> _selectedMusicId;
        #endregion

        #region Start Loading

        /// <summary>
        /// The device is deactivated here, and the only reactivation is in LoadPlaylistsDone, so a
        /// song load is expected to be followed by StartLoadLibraryPlaylists to bring the device
        /// back.
        /// </summary>
        public void StartLoadLibraryMusic()
        {
            if (_libraryLoadBackgroundWorker == null)
            {
                _libraryLoadBackgroundWorker = new BackgroundWorker();
                _libraryLoadBackgroundWorker.DoWork += LoadLibrarySongsAsync;
                _libraryLoadBackgroundWorker.RunWorkerCompleted += LoadLibrarySongsCompleted;
            }
            // Returning while busy also skips DeactivateDevice, so a second call does not add a
            // deactivation that nothing would pair.
            if (_libraryLoadBackgroundWorker.IsBusy)
            {
                return;
            }

            View.Owner.DeactivateDevice();
            _libraryLoadBackgroundWorker.RunWorkerAsync();
        }

        private void LoadLibrarySongsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (LibraryLoaded != null)
            {
                LibraryLoaded(this, new LibrarySongsLoadedEventArgs(LibraryType, DeviceId));
            }
        }

        /// <summary>
        /// Runs on the worker thread. LibrarySongs is replaced with an empty list before the
        /// controller call, so anything reading it during the load sees no songs rather than the
        /// previous ones.
        /// </summary>
        private void LoadLibrarySongsAsync(object sender, DoWorkEventArgs e)
        {
            if (LibraryLoading != null)
            {
                LibraryLoading(this, new LibrarySongsLoadingEventArgs(LibraryType, DeviceId));
            }
            LibrarySongs = new List<MusicDataModel>();
            CanExpand = false;
            List<MusicDataModel> libMusic = _controller.LoadLibraryMusic(DeviceId, LibraryType);
            LibrarySongs.AddRange(libMusic);
        }

        public void StartLoadLibraryPlaylists()
        {
            if (_libraryLoadPlaylistBackgroundWorker == null)
            {
                _libraryLoadPlaylistBackgroundWorker = new BackgroundWorker();
                _libraryLoadPlaylistBackgroundWorker.DoWork += LoadPlaylistsAsync;
                _libraryLoadPlaylistBackgroundWorker.RunWorkerCompleted += LoadPlaylistsDone;
            }

            if (_libraryLoadPlaylistBackgroundWorker.IsBusy)
            {
            }
            else
                _libraryLoadPlaylistBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread and reads LibrarySongs, so the song load needs to have filled
        /// it first.
        /// </summary>
        private void LoadPlaylistsAsync(object sender, DoWorkEventArgs e)
        {
            if (LibraryPlaylistsLoading != null)
            {
                LibraryPlaylistsLoading(this, new LibraryPlaylistsLoadingEventArgs(LibraryType, DeviceId));
            }

            // The playlists are gathered in a list of their own; LoadPlaylistsDone puts them in
            // Playlists on the thread that started the load, where AddPlaylist, DeletePlaylist and
            // UnselectAllMusic use it.
            List<PlayListDataModel> loadedPlaylists = new List<PlayListDataModel>();

            List<PlayListDataModel> playlistsInLib = _controller.LoadLibraryPlaylists(DeviceId, LibraryType);

            if (playlistsInLib != null)
            {
                foreach (PlayListDataModel playlist in playlistsInLib)
                {
                    // The controller is given both the playlist id and the playlist's index on the
                    // device, and returns the ids of the songs in it.
                    var songsInPlaylist = _controller.GetLibraryPlaylistMediaSongs(DeviceId, LibraryType, playlist.Id, playlist.IndexOfDevicePlayList);

                    // Only songs already present in LibrarySongs are kept, and they keep library
                    // order rather than playlist order; an id with no matching library song is
                    // dropped.
                    playlist.Songs = new List<MusicDataModel>(LibrarySongs.Where(s => songsInPlaylist.Contains(s.Id)));

                    playlist.Owner = this;
                    // Count is taken from the matched songs, not from the id list, so it matches
                    // Songs exactly.
                    playlist.Count = (uint)playlist.Songs.Count;

                    loadedPlaylists.Add(playlist);

                    Debug.WriteLine(string.Format("Playlist loaded, Playlist name is {0}, playlist song count is {1}",
                                                    playlist.PlayListName, playlist.Songs.Count));
                }
            }
            e.Result = loadedPlaylists;
        }

        /// <summary>
        /// Reactivates the device that StartLoadLibraryMusic deactivated. This runs even if loading
        /// threw an exception, because RunWorkerCompleted fires either way; the playlists are then
        /// left as they were.
        /// </summary>
        private void LoadPlaylistsDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is read only when Error is null, because RunWorkerCompletedEventArgs.Result
            // throws when DoWork ended in an exception.
            if (e.Error == null)
            {
                // Clear followed by AddRange replaces the contents in place, so code holding the
                // Playlists reference sees the new set.
                Playlists.Clear();
                Playlists.AddRange((List<PlayListDataModel>)e.Result);
            }

            if (LibraryPlaylistsLoaded != null)
            {
                LibraryPlaylistsLoaded(this, new LibraryPlaylistsLoadedEventArgs(LibraryType, DeviceId));
            }

            View.Owner.ActivateDevice();
        }
        #endregion


        #region Library Operation
        /// <summary>
        /// Each call creates a new worker, so two refreshes can run at the same time. The song load
        /// is started only when the controller returns 0; the playlist load is not started here.
        /// </summary>
        public void RefreshLibrary()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (d, e) =>
                {
                    var resultCode = _controller.RefreshLibrary(DeviceId, LibraryType);
                    IsRefreshing = true;
                    if (resultCode == 0)
                    {
                        // This runs on the refresh worker's thread, so the DeactivateDevice call
                        // inside StartLoadLibraryMusic happens on that thread too.
                        StartLoadLibraryMusic();
                    }
                };

            // The selection is cleared here, on the caller's thread, where the UI reads it.
            SelectedMusicId.Clear();
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Synchronous refresh with no reload and no selection clearing; the controller's result is
        /// discarded.
        /// </summary>
        public void RefreshLibraryData()
        {
            _controller.RefreshLibrary(DeviceId, LibraryType);
        }

        /// <summary>
        /// The playlist joins Playlists only when the error code is 0 and the object is non-null,
        /// but it is returned in every case, so a non-null return does not by itself mean success.
        /// </summary>
        public PlayListDataModel AddPlaylist(string playlistName)
        {
            uint errorCode;
            var playlist = _controller.AddPlayListForLibrary(DeviceId, LibraryType, playlistName, out errorCode);
            if (errorCode == 0)
            {
                if (playlist != null)
                {
                    Playlists.Add(playlist);
                }
            }
            return playlist;
        }

        /// <summary>
        /// Returns false when no playlist has that id. With deletingMusic set, the playlist's songs
        /// are deleted first and then the playlist itself; the result reflects only whether the
        /// playlist deletion returned 0.
        /// </summary>
        public bool DeletePlaylist(ulong playlistId, bool deletingMusic)
        {
            var playlistToDelete = Playlists.FirstOrDefault(p => p.Id == playlistId);

            if (deletingMusic && playlistToDelete != null)
            {
                playlistToDelete.DeleteSongsFromPlayList(LibraryType, playlistToDelete.Songs, true);
            }

            if (playlistToDelete != null)
            {
                return playlistToDelete.Delete(LibraryType) == 0;
            }

            return false;
        }

        public uint RemoveSelectedSongs()
        {
            // Selected ids are matched against LibrarySongs, so a selected id with no library song
            // is not passed on.
            return RemoveSongs(LibrarySongs.Where(s => SelectedMusicId.Contains(s.Id)), true);
        }

        public uint RemoveSongs(IEnumerable<MusicDataModel> songsToRemove, bool deleting)
        {
            // Returns the controller's result code unchanged.
            return _controller.RemoveMusicFromPlayListInLibrary(DeviceId, LibraryType, 0, songsToRemove, true);
        }

        /// <summary>
        /// Never returns null: the list is created on first read and the same instance is kept
        /// afterwards, so Clear empties it for every holder.
        /// </summary>
        public List<ulong> SelectedMusicId
        {
            get
            {
                if (_selectedMusicId == null)
                {
                    _selectedMusicId = new List<ulong>();
                }

                return _selectedMusicId;
            }
        }

        private string _iosVersion;
        public string IOSVersion
        {
            get { return _iosVersion; }
            set { _iosVersion = value; }
        }

        /// <summary>
        /// Hides the base UnselectAllMusic, which is not virtual, so a call through a
        /// PlayListSourceDataModel reference runs the base version instead. This version clears the
        /// id lists of Playlists and of the library, then resets the view's counters, so View must
        /// be set.
        /// </summary>
        public void UnselectAllMusic()
        {
            foreach (PlayListDataModel playList in Playlists)
            {
                if (playList.SelectedMusicIdList.Count > 0)
                {
                    playList.SelectedMusicIdList.Clear();
                }
            }
            SelectedMusicId.Clear();
            View.ClearSelectionStatistics();
        }

        private PhonTunesLibraryViewModel _view;
        /// <summary>
        /// Set from outside. The song load and LoadPlaylistsDone use its Owner, and
        /// UnselectAllMusic calls it directly.
        /// </summary>
        public PhonTunesLibraryViewModel View
        {
            get { return _view; }
            set { _view = value; }
        }
        #endregion
    }

    /// <summary>
    /// Carries which library and device finished loading their songs.
    /// </summary>
    public class LibrarySongsLoadedEventArgs : EventArgs
    {
        private LibraryType _libraryType;
        public LibraryType LibraryType
        {
            get { return _libraryType; }
            private set { _libraryType = value; }
        }

        private string _deviceId;
        public string DeviceId
        {
            get { return _deviceId; }
            private set { _deviceId = value; }
        }

        public LibrarySongsLoadedEventArgs(LibraryType libType, string deviceId)
        {
            LibraryType = libType;
            DeviceId = deviceId;
        }
    }

    public class LibraryPlaylistsLoadedEventArgs : EventArgs
    {
        private LibraryType _libraryType;
        public LibraryType LibraryType
        {
            get { return _libraryType; }
            private set { _libraryType = value; }
        }

        private string _deviceId;
        public string DeviceId
        {
            get { return _deviceId; }
            private set { _deviceId = value; }
        }

        private bool _isLibRefreshing;
        public bool IsRefrehing
        {
            get { return _isLibRefreshing; }
            private set { _isLibRefreshing = value; }
        }

        public LibraryPlaylistsLoadedEventArgs(LibraryType libType, string deviceId)
        {
            LibraryType = libType;
            DeviceId = deviceId;
        }
    }

    public class LibrarySongsLoadingEventArgs : EventArgs
    {
        private LibraryType _libraryType;
        public LibraryType LibraryType
        {
            get { return _libraryType; }
            private set { _libraryType = value; }
        }

        private string _deviceId;
        public string DeviceId
        {
            get { return _deviceId; }
            private set { _deviceId = value; }
        }

        public LibrarySongsLoadingEventArgs(LibraryType libType, string deviceId)
        {
            LibraryType = libType;
            DeviceId = deviceId;
        }
    }

    public class LibraryPlaylistsLoadingEventArgs : EventArgs
    {
        private LibraryType _libraryType;
        public LibraryType LibraryType
        {
            get { return _libraryType; }
            private set { _libraryType = value; }
        }

        private string _deviceId;
        public string DeviceId
        {
            get { return _deviceId; }
            private set { _deviceId = value; }
        }

        public LibraryPlaylistsLoadingEventArgs(LibraryType libType, string deviceId)
        {
            LibraryType = libType;
            DeviceId = deviceId;
        }
    }

}
