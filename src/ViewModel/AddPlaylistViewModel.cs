/*
 * Creates a playlist on a device library through the music-management run sequence.
 * StartExecutingCore sets Executing and fetches the transfer controller before handing off to the
 * base. ExecuteManagementCommand runs the creation, keeps the returned PlayListDataModel and
 * passes the native status code on as e.Result. ExecuteCommandCompleted treats code 0 as success
 * and any other code as failure, logging it in hex, before the base completion runs.
 */
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.DataModel;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;

namespace DrateVan.PhonTunes.ViewModel
{
	public class AddPlaylistViewModel : MusicManagementViewModel
	{
		private string _deviceId;
		private LibraryType _libType;
		private PhonTunesMusicTransferController _controller;
		private string _playlistName;
		private PlayListDataModel _newPlaylistDataModel;

		public PlayListDataModel NewPlaylistDataModel
		{
			get { return _newPlaylistDataModel; }
		}

		/// <summary>
		/// A device id alone targets the iOSiTunes library.
		/// </summary>
		public AddPlaylistViewModel(string deviceId)
			: this(deviceId, LibraryType.iOSiTunes)
		{
		}

		public AddPlaylistViewModel(string deviceId, LibraryType libType)
		{
			this._deviceId = deviceId;
			this._libType = libType;
			WindowTitle = App.GetResourceForKey("Title_Create_Playlist");
		}

		public string PlaylistName
		{
			get { return _playlistName; }
			set { SetProperty<string>(ref _playlistName, value, "PlaylistName"); }
		}

		protected override void StartExecutingCore()
		{
			this.Executing = true;
			// The controller is fetched here because ExecuteManagementCommand uses it to create
			// the playlist.
			_controller = PhonTunesMusicTransferController.GetController();
			base.StartExecutingCore();
		}

		protected override void ExecuteCommandCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			this.Executing = false;
			if ((uint)e.Result == 0)
			{
				this.ExecuteResult = true;
				this.ResultMessage = "Create playlist succeeed.";
			}
			else
			{
				this.ExecuteResult = false;
				// X2 prints the code in hexadecimal, padded to at least two digits.
				Debug.WriteLine(string.Format("Create playlist failed with error code : {0}", ((uint)e.Result).ToString("X2")));
				this.ResultMessage = string.Format("Failed to create playlist.");
			}
			base.ExecuteCommandCompleted(sender, e);
		}

		protected override void ExecuteManagementCommand(object sender, DoWorkEventArgs e)
		{
			this.ExecutingMessage = "Creating playlist, please wait...";
			uint ret = 0;
			// The status arrives through the out parameter, and the returned model is exposed as
			// NewPlaylistDataModel.
			this._newPlaylistDataModel = _controller.AddPlayListForLibrary(_deviceId, _libType, this.PlaylistName, out ret);
			e.Result = ret;
		}
	}
}
