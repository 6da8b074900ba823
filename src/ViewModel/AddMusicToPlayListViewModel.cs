/*
 * Adds a chosen set of songs to one playlist on a device through the transfer controller. Either
 * constructor gathers the songs, device id and owning library. StartExecutingCore is the only
 * place that sets _controller, so it must run before ExecuteManagementCommand. The uint code that
 * the command stores becomes the result flags and message in ExecuteCommandCompleted.
 */
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;

namespace DrateVan.PhonTunes.ViewModel
{
    public class AddMusicToPlayListViewModel : MusicManagementViewModel
    {
        PhonTunesMusicTransferController _controller;
        ulong _playlistId;
        string _deviceId;
        List<MusicDataModel> _selectedSongs;
        LibraryDataModel _libDataModel;

        /// <summary>
        /// Keeps the songs from SongsView whose IsSelected flag is set, in view order. The
        /// playlist's Owner library later supplies the library type.
        /// </summary>
        public AddMusicToPlayListViewModel(string deviceId, ulong targetPlayListId, PlayListDataModel selectedPlaylist)
        {
            _playlistId = targetPlayListId;
            _deviceId = deviceId;
            _libDataModel = selectedPlaylist.Owner;
            _selectedSongs = new List<MusicDataModel>();
            foreach (var s in selectedPlaylist.SongsView)
            {
                MusicDataModel song = s as MusicDataModel;
                if (song.IsSelected)
                {
                    _selectedSongs.Add(song);
                }
            }
        }

        /// <summary>
        /// With no playlist selected, the songs are the library songs whose ids are in
        /// SelectedMusicId. Otherwise they are the playlist songs whose ids are in
        /// SelectedMusicIdList. Where keeps source order, so songs are added in list order rather
        /// than in the order they were selected.
        /// </summary>
        public AddMusicToPlayListViewModel(PhonTunesLibraryViewModel selectedLib, ulong targetPlaylistId)
        {
            _libDataModel = selectedLib.LibraryData;
            _deviceId = _libDataModel.DeviceId;
            _playlistId = targetPlaylistId;
            _selectedSongs = new List<MusicDataModel>();
            if (selectedLib.SelectedPlaylist == null)
            {
                _selectedSongs = selectedLib.LibraryData.LibrarySongs.Where(
                    s => selectedLib.LibraryData.SelectedMusicId.Contains(s.Id)).ToList();
            }
            else
            {
                _selectedSongs = selectedLib.SelectedPlaylist.Songs.Where
                    (s => selectedLib.SelectedPlaylist.SelectedMusicIdList.Contains(s.Id)).ToList();
            }
            WindowTitle = App.GetResourceForKey("Title_Add_To_Playlist");

        }
        /// <summary>
        /// The raw code goes into e.Result so the completion handler can unbox it as a uint, where
        /// 0 means success.
        /// </summary>
        protected override void ExecuteManagementCommand(object sender, DoWorkEventArgs e)
        {
            ExecutingMessage = "Adding music to playlist...";
            uint result = _controller.AddMusicToPlayListInLibrary(_deviceId,
                _libDataModel.LibraryType,
                _playlistId, _selectedSongs);
            e.Result = result;
        }

        protected override void ExecuteCommandCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Executing = false;
            if ((uint)e.Result == 0)
            {
                ExecuteResult = true;
                ResultMessage = "Add music to playlist succeeed.";
            }
            else
            {
                ExecuteResult = false;
                // X2 prints hexadecimal with at least two digits; for example, 5 becomes 05 and
                // 255 becomes FF.
                Debug.WriteLine(string.Format("Add music to playlist failed with error code : {0}", ((uint)e.Result).ToString("X2")));
                ResultMessage = "Failed to add music.";
            }
            base.ExecuteCommandCompleted(sender, e);
        }

        protected override void StartExecutingCore()
        {
            // The controller is fetched here, ahead of the base call.
            _controller = PhonTunesMusicTransferController.GetController();
            Executing = true;
            base.StartExecutingCore();
        }
    }
}
