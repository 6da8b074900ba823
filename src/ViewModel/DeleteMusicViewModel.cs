/*
 * Deletes songs from a playlist or a library, or deletes a whole playlist, on a cancellable
 * background run. StartExecutingCore turns on cancellation and offers a Cancel action.
 * ExecuteManagementCommand gathers the songs, deletes them in batches while updating progress,
 * then refreshes the device or library. ExecuteCommandCompleted builds the result message and
 * swaps the action to Ok. CancelDeleting asks the running worker to stop, and the loop checks for
 * that before each song.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateVan.PhonTunes.Common;
using System.Diagnostics;
using System.ComponentModel;
using DrateVan.PhonTunes.DataModel;
using System.Windows;

namespace DrateVan.PhonTunes.ViewModel
{
	public class DeleteMusicViewModel : MusicManagementViewModel
	{
		LibraryDataModel _selectedLib;
		PlayListDataModel _selectedPlaylist;
		bool _deleteFile;
		bool _isDeletingList;
		private int _totalFilesToDelete;
		private int _currentDeleteFileCount;
		private int _deletionProgress;
		private CurrentAction _currentAction;

		public int DeletionProgress
		{
			get { return _deletionProgress; }
			set { SetProperty<int>(ref _deletionProgress, value, "DeletionProgress"); }
		}

		/// <summary>
		/// Counts songs in batches already handed to a delete call, including a batch whose call
		/// returned an error.
		/// </summary>
		public bool HasMusicDeleted
		{
			get { return _currentDeleteFileCount > 0; }
		}

		public CurrentAction CurrentAction
		{
			get { return this._currentAction; }
			set { SetProperty<CurrentAction>(ref this._currentAction, value, "CurrentAction"); }
		}

		private int deleteFileCount;

		public int DeleteFileCount
		{
			get { return deleteFileCount; }
			set { deleteFileCount = value; }
		}



		/// <summary>
		/// This overload leaves the library null, so deletion always goes through the playlist.
		/// </summary>
		public DeleteMusicViewModel(PlayListDataModel selectedPlaylist, bool deleteFile, bool isDeletingList)
		{
			this._selectedPlaylist = selectedPlaylist;
			this._deleteFile = deleteFile;
			this._isDeletingList = isDeletingList;
		}

		public DeleteMusicViewModel(LibraryDataModel selectedLib, PlayListDataModel selectedPlaylist, bool deleteFile, bool isDeletingList)
		{
			this._selectedLib = selectedLib;
			this._selectedPlaylist = selectedPlaylist;
			this._deleteFile = deleteFile;
			this._isDeletingList = isDeletingList;

			if (isDeletingList)
			{
				WindowTitle = App.GetResourceForKey("Title_Delete_Playlist");
			}
			else
			{
				WindowTitle = App.GetResourceForKey("Title_Delete_Music");
			}
		}

		protected override void ExecuteManagementCommand(object sender, DoWorkEventArgs e)
		{
			this.ExecutingMessage = App.GetResourceForKey("Management_Deleting");
			List<MusicDataModel> musicToDelete = new List<MusicDataModel>();
			List<MusicDataModel> deletedMusics = new List<MusicDataModel>();

			this.DeleteFileCount = 0;
			bool executeHasError = false;

			// Selected songs come from the playlist's current view, matched by
			// SelectedMusicIdList, when that view exists; otherwise from the library by
			// SelectedMusicId. Deleting a list takes all of its songs.
			if (!_isDeletingList)
			{
				if (_selectedPlaylist != null && _selectedPlaylist.SongsView != null)
				{
					foreach (object m in _selectedPlaylist.SongsView)
					{
						MusicDataModel musicData = m as MusicDataModel;
						if (_selectedPlaylist.SelectedMusicIdList.Contains(musicData.Id))
						{
							musicToDelete.Add(musicData);
						}
					}
				}
				else if (_selectedLib != null)
				{
					var selectedSongs = _selectedLib.LibrarySongs.Where(s => _selectedLib.SelectedMusicId.Contains(s.Id));
					musicToDelete.AddRange(selectedSongs);
				}
			}
			else
			{
				musicToDelete.AddRange(_selectedPlaylist.Songs);
			}

			// With no songs the loop never runs, so the progress division by this total is never
			// reached.
			_totalFilesToDelete = musicToDelete.Count;
			_currentDeleteFileCount = 0;

			int count = 0;
			uint lastResult = 0;
			// count and deletedMusics.Count stay equal, because both are reset together after each
			// flush.
			for (int i = 0; i < musicToDelete.Count; i++)
			{

				// A cancel request stops before this song; songs gathered since the last flush are
				// never passed to a delete call.
				if (!ExecuteBackgroundWorker.CancellationPending)
				{

					deletedMusics.Add(musicToDelete[i]);
					count++;

					// we only fire update UI when finish 1/5 or we finished iteration
					if ((count >= musicToDelete.Count / 5 && deletedMusics.Count > 100) || (i + 1 >= musicToDelete.Count))
					{

						// always append before actual process, to handle delayed problem
						this._currentDeleteFileCount += count;
						this.DeleteFileCount = _currentDeleteFileCount;
						// Progress is a whole percentage; 200 of 1000 gives 20.
						this.DeletionProgress = (_currentDeleteFileCount * 100) / _totalFilesToDelete;

						if (_selectedPlaylist != null)
						{
							lastResult = _selectedPlaylist.DeleteSongsFromPlayList(_selectedPlaylist.Owner.LibraryType,
								deletedMusics.GetRange(0, count), _deleteFile);
						}
						else
						{
							lastResult = _selectedLib.RemoveSongs(deletedMusics.GetRange(0, count), _deleteFile);
						}

						// A nonzero status from the delete call ends the loop with an error, and
						// the playlist itself is then not deleted.
						executeHasError = lastResult != 0;
						if (executeHasError)
						{
							Debug.WriteLineIf(lastResult != 0,
								string.Format("Failed to delete music file with id {0} on device {1} ", musicToDelete[i],
								((_selectedPlaylist != null) ? _selectedPlaylist.DeviceId : _selectedLib.DeviceId)));
							break;
						}

						// clear deletedMusics, prepare for new circle
						deletedMusics.Clear();
						count = 0;
					}
				}
				else
				{
					// Setting e.Cancel makes the completion handler take its cancelled branch and
					// report the songs not yet counted.
					e.Result = false;
					e.Cancel = true;
					return;
				}
			}

			// The playlist is deleted only after all its songs were removed without error.
			if (_isDeletingList && !executeHasError)
			{
				executeHasError = this._selectedPlaylist.Delete() != 0;
			}
			if (_selectedPlaylist != null)
			{
				// Logs the number of songs selected, the last batch status and whether files were
				// deleted (1 or 0).
				_selectedPlaylist.TraceLog((uint)musicToDelete.Count, lastResult, (uint)((this._deleteFile) ? 1 : 0));
				_selectedPlaylist.RefreshDevice();
			}
			else
			{
				this._selectedLib.RefreshLibraryData();
			}

			e.Result = (!executeHasError);
		}


		protected override void ExecuteCommandCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				this.ExecuteResult = false;
				// The count reported is the total minus the songs already handed to delete calls.
				this.ResultMessage = string.Format(App.GetResourceForKey("Management_Deleting_Cancelled"), _totalFilesToDelete - _currentDeleteFileCount);
			}
			else if (e.Result != null)
			{
				if ((bool)e.Result)
				{
					this.ExecuteResult = true;
					this.ResultMessage = App.GetResourceForKey("Management_Deleting_Succeed");
				}
				else
				{
					this.ExecuteResult = false;
					this.ResultMessage = App.GetResourceForKey("Management_Deleting_Failed");
				}
			}
			// This uses the CurrentAction created in StartExecutingCore, turning the Cancel button
			// into Ok.
			this.CurrentAction.ActionName = App.GetResourceForKey("ActionButton_Ok");
			this.CurrentAction.ActionType = ActionType.Ok;
			this.CurrentAction.ActionAllowed = true;

			base.ExecuteCommandCompleted(sender, e);
		}

		protected override void StartExecutingCore()
		{
			this.Executing = true;
			this.CurrentAction = new CurrentAction();
			this.CurrentAction.ActionName = App.GetResourceForKey("ActionButton_Cancel");
			this.CurrentAction.ActionType = ActionType.Cancel;
			this.CurrentAction.ActionAllowed = true;

			// Set before the base call, so CancelAsync in CancelDeleting is honoured by this run.
			this.ExecuteBackgroundWorker.WorkerSupportsCancellation = true;
			base.StartExecutingCore();

		}

		/// <summary>
		/// Does nothing unless the worker is running; the action button is disabled until
		/// completion switches it to Ok.
		/// </summary>
		public void CancelDeleting()
		{
			if (this.ExecuteBackgroundWorker.IsBusy)
			{
				this.ExecuteBackgroundWorker.CancelAsync();
				this.ExecutingMessage = App.GetResourceForKey("Management_Deleting_Cancelling");
				this.CurrentAction.ActionAllowed = false;
			}
		}
	}
}
