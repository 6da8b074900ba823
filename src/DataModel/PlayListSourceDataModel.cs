/*
 * Holds one device's playlists in an observable collection and loads them through the shared
 * transfer controller. StartLoadingDevice runs the load on a background worker: it clears the
 * controller cache, refreshes the device, reads playlists by index until the controller flags the
 * last one, and posts both the clear and the additions to the WPF dispatcher so that MusicList
 * changes on the dispatcher's thread. When the worker completes, NeedReload is reset, CanExpand is
 * turned back on and DeviceLoadDone is raised. The reload flags, selection helpers and
 * default-name generation all work over the same MusicList.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes.DataModel
{
    public class PlayListSourceDataModel : TransferSourceDataModel
    {
        /// <summary>
        /// Base for GetUniqeDefaultPlaylistName; numbered variants append the counter directly,
        /// with no space.
        /// </summary>
        private const string DEFAULT_PLAYLIST_NAME = "New Playlist";

        /// <summary>
        /// Shared controller from GetController; both load paths fetch it again if it is null.
        /// </summary>
        protected PhonTunesMusicTransferController _controller;

        private ObservableCollection<PlayListDataModel> _musicLists;
        public ObservableCollection<PlayListDataModel> MusicList
        {
            get { return _musicLists; }
            set
            {
                if (_musicLists != value)
                {
                    _musicLists = value;
                    NotifyPropertyChanged("MusicList");
                }
            }
        }

        public event EventHandler DeviceLoadDone;

        /// <summary>
        /// A single worker, created on first use and reused; a start request while it is busy is
        /// dropped.
        /// </summary>
        private BackgroundWorker deviceInfoLoadingWorker = null;

        public PlayListSourceDataModel()
        {
            _controller = PhonTunesMusicTransferController.GetController();
            _musicLists = new ObservableCollection<PlayListDataModel>();
        }

        public void SetAllListReload()
        {
            if (_musicLists == null)
                return;

            foreach (var playList in _musicLists)
            {
                playList.NeedReload = true;
            }
        }

        /// <summary>
        /// Flags only the playlist with that id; an unknown id does nothing.
        /// </summary>
        public void SetListReload(ulong playListId)
        {
            var list = _musicLists.FirstOrDefault(p => p.Id == playListId);
            if (list != null)
            {
                list.NeedReload = true;
            }
        }

        /// <summary>
        /// Checked by FreshPlayList and reset when the device worker completes.
        /// </summary>
        private bool needReload = false;
        public bool NeedReload { get { return needReload; } set { needReload = value; } }

        public bool ForceRefreshAllowed
        {
            // True when no playlist is loading music, including when MusicList is empty, because
            // All on an empty sequence returns true.
            get { return _musicLists.All(l => !l.IsMusicLoading); }
        }

        public void StartLoadingDevice()
        {
            if (deviceInfoLoadingWorker == null)
            {
                deviceInfoLoadingWorker = new BackgroundWorker();
                deviceInfoLoadingWorker.DoWork += new DoWorkEventHandler(deviceInfoLoadingWorker_DoWork);
                deviceInfoLoadingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deviceInfoLoadingWorker_RunWorkerCompleted);
            }
            if (!deviceInfoLoadingWorker.IsBusy)
            {
                deviceInfoLoadingWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread; CanExpand stays false until RunWorkerCompleted sets it back.
        /// </summary>
        private void deviceInfoLoadingWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_controller == null)
            {
                _controller = PhonTunesMusicTransferController.GetController();
            }
            CanExpand = false;
            _controller.CleanUpCache(this.Id);
            //Clear the mediadata cache of the current device, avoid async issue (load a old cached mediadata into a new playlist)

            _controller.RefreshDevice(this.Id);

            if (MusicList != null)
            {
                // The clear is queued rather than run here so that MusicList changes on the
                // dispatcher's thread; it is queued at Normal priority before the additions below,
                // so it runs first.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MusicList.Clear();
                }));
            }

            List<PlayListDataModel> rawPlayList = new List<PlayListDataModel>();

            // Each GetPlayListInfo call sets iLast. The loop always runs at least once and stops
            // after the first call that sets iLast nonzero, and that call's playlist is still
            // kept. For example, if the call for index 2 sets it to 1, indices 0, 1 and 2 are read
            // and i ends at 3.
            uint iLast = 0;
            int i = 0;
            do
            {
                PlayListDataModel playlist = _controller.GetPlayListInfo(this.Id, i, out iLast);
                // A null result is skipped but i still advances, so IndexOfDevicePlayList stays
                // the device index rather than the position in rawPlayList.
                if (playlist != null)
                {
                    playlist.DeviceId = Id;
                    playlist.IndexOfDevicePlayList = (uint)i;
                    rawPlayList.Add(playlist);
                }

                i++;
            } while (iLast == 0);



            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // OrderBy is stable, so playlists of the same ListType keep the order in which the
                // device returned them.
                List<PlayListDataModel> sortedPlaylists = new List<PlayListDataModel>(rawPlayList.OrderBy(p => p.ListType));
                foreach (PlayListDataModel playlist in sortedPlaylists)
                {
                    MusicList.Add(playlist);
                }
            }));
        }

        /// <summary>
        /// Synchronous reload on the caller's thread that runs only while NeedReload is set.
        /// MusicList is changed directly, and playlists are added in device order without the
        /// DeviceId, the index and the sorting that the worker path applies.
        /// </summary>
        public void FreshPlayList()
        {
            if (!NeedReload)
                return;

            if (_controller == null)
            {
                _controller = PhonTunesMusicTransferController.GetController();
            }

            _controller.CleanUpCache(this.Id);
            //Clear the mediadata cache of the current device, avoid async issue (load a old cached mediadata into a new playlist)

            MusicList.Clear();

            uint iLast = 0;
            int i = 0;
            do
            {
                PlayListDataModel playlist = _controller.GetPlayListInfo(this.Id, i, out iLast);
                if (playlist != null)
                {
                    MusicList.Add(playlist);
                }

                i++;
            } while (iLast == 0);
        }


        /// <summary>
        /// Runs after DoWork returns; during DoWork the MusicList additions were only queued on the
        /// dispatcher.
        /// </summary>
        private void deviceInfoLoadingWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            NeedReload = false;
            CanExpand = true;
            if (DeviceLoadDone != null)
                DeviceLoadDone(this, new EventArgs());
        }

        /// <summary>
        /// A non-null playlist is added even when the error code is nonzero; the return value only
        /// reports whether the code was 0.
        /// </summary>
        public bool AddNewPlaylist(string playlistName)
        {
            uint errorCode;

            PlayListDataModel playlist = _controller.AddPlayList(this.Id, playlistName, out errorCode);
            if (playlist != null)
            {
                playlist.DeviceId = this.Id;
                MusicList.Add(playlist);
            }

            return errorCode == 0;
        }

        /// <summary>
        /// Clears IsSelected on every song of each playlist; playlists whose Songs is null are
        /// skipped.
        /// </summary>
        public void UnselectAllMusic()
        {
            if (_musicLists.Count > 0)
            {
                foreach (PlayListDataModel playList in _musicLists)
                {
                    if (playList.Songs != null)
                    {
                        foreach (MusicDataModel music in playList.Songs)
                        {
                            music.IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries the base name first, then appends 1, 2 and so on. For example, with New Playlist
        /// and New Playlist1 present, the loop tries New Playlist1 and then returns New Playlist2.
        /// Equals is case-sensitive, so a name that differs only in case does not count as taken.
        /// </summary>
        public string GetUniqeDefaultPlaylistName()
        {
            int count = 0;
            var newPlaylistName = DEFAULT_PLAYLIST_NAME;

            while (_musicLists.FirstOrDefault(p => p.PlayListName.Equals(newPlaylistName)) != null)
            {
                count++;
                newPlaylistName = string.Format("{0}{1}", DEFAULT_PLAYLIST_NAME, count);
            }

            return newPlaylistName;
        }

        /// <summary>
        /// True as soon as any song in any playlist is selected; false when MusicList is null or
        /// empty.
        /// </summary>
        public bool HasMusicSelectedInDevice
        {
            get
            {
                if (_musicLists != null && _musicLists.Count > 0)
                {
                    foreach (PlayListDataModel playList in _musicLists)
                    {
                        if (playList.Songs != null && playList.Songs.Any(s => s.IsSelected == true))
                            return true;
                    }
                }

                return false;
            }
        }
    }
}
