/*
 * Deletes one playlist as a background management command. Starting sets Executing, the worker
 * sets the in-progress message and stores the result of Delete, and completion turns that result
 * into a success or failure message before the base class raises the finished event.
 */
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using System.ComponentModel;
using System.Windows;

namespace DrateVan.PhonTunes.ViewModel
{
    public class DeletePlaylistViewModel : MusicManagementViewModel
    {
        private PlayListDataModel _playlist;
        public DeletePlaylistViewModel(PlayListDataModel playlist)
        {
            _playlist = playlist;
        }

        public PlayListDataModel Playlist
        {
            get { return _playlist; }
        }

        protected override void StartExecutingCore()
        {
            Executing = true;
            base.StartExecutingCore();
        }

        protected override void ExecuteCommandCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Executing = false;
            // The worker's result is unboxed as uint, so Delete's return value must box as a uint.
            // Zero counts as success and any other value counts as failure.
            if ((uint)e.Result == 0u)
            {
                ResultMessage = App.GetResourceForKey("Management_Deleting_Succeed");
                ExecuteResult = true;
            }
            else
            {
                ResultMessage = App.GetResourceForKey("Management_Deleting_Failed");
                ExecuteResult = false;
            }
            base.ExecuteCommandCompleted(sender, e);
        }

        protected override void ExecuteManagementCommand(object sender, DoWorkEventArgs e)
        {
            ExecutingMessage = App.GetResourceForKey("Management_Deleting");
            e.Result = _playlist.Delete();
        }
    }
}
