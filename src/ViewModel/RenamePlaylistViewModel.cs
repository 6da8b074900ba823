/*
 * Renames a playlist in a device library as a management command. StartExecutingCore fetches the
 * transfer controller and marks execution before the base class starts the work.
 * ExecuteManagementCommand calls the rename and stores its status code as the result.
 * ExecuteCommandCompleted turns that code into a success flag and message, then hands on to the
 * base class.
 */
using System.ComponentModel;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes.ViewModel
{
    public class RenamePlaylistViewModel : MusicManagementViewModel
    {
        private string _deviceId;
        private ulong _playlistId;
        private string _playlistName;
        private LibraryType _libType;
        private PhonTunesMusicTransferController _controller;

        /// <summary>
        /// Without a library type, the rename targets LibraryType.iOSiTunes.
        /// </summary>
        public RenamePlaylistViewModel(string deviceId, ulong playlistId, string originalName)
            : this(deviceId, LibraryType.iOSiTunes, playlistId, originalName)
        {
        }

        public RenamePlaylistViewModel(string deviceId, LibraryType libType, ulong playlistId, string originalName)
        {
            _deviceId = deviceId;
            _libType = libType;
            _playlistId = playlistId;
            _playlistName = originalName;
            this.WindowTitle = App.GetResourceForKey("Title_Rename_Playlist");
        }

        public string PlaylistName
        {
            get { return _playlistName; }
            set { this.SetProperty(ref _playlistName, value, "PlaylistName"); }
        }

        protected override void ExecuteManagementCommand(object sender, DoWorkEventArgs e)
        {
            this.ExecutingMessage = "Renaming playlist...";
            uint result = _controller.RenamePlayListInLibrary(_deviceId, _libType, _playlistId, this.PlaylistName);
            e.Result = result;
        }

        protected override void ExecuteCommandCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only the Succeeded status counts as success; every other code reports failure.
            if ((uint)e.Result == (uint)MediaTransferStatus.Succeeded)
            {
                this.ExecuteResult = true;
                this.ResultMessage = "Rename succeeded.";
            }
            else
            {
                this.ExecuteResult = false;
                this.ResultMessage = "Rename failed.";
            }

            base.ExecuteCommandCompleted(sender, e);
        }

        protected override void StartExecutingCore()
        {
            // The controller is set here, before base.StartExecutingCore, because
            // ExecuteManagementCommand uses _controller and nothing else assigns it.
            _controller = PhonTunesMusicTransferController.GetController();
            this.Executing = true;
            base.StartExecutingCore();
        }
    }
}
