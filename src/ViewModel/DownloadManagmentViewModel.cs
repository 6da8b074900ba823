using DrateVan.PhonTunes.Common;

namespace DrateVan.PhonTunes.ViewModel
{
    /// <summary>
    /// The download summary shown on the download progress button; MusicDownloadQueue updates it
    /// as tasks are added and finish.
    /// </summary>
    public class DownloadManagmentViewModel : BindableBase
    {
        private int _downloadItemProgress;
        private string _downloadProgressInfo;
        private bool _showProgress;

        /// <summary>
        /// Percentage of the tasks that have ended.
        /// </summary>
        public int DownloadItemProgress
        {
            get { return _downloadItemProgress; }
            set { SetProperty(ref _downloadItemProgress, value, "DownloadItemProgress"); }
        }

        /// <summary>
        /// The ended and total task counts, e.g. "2/3".
        /// </summary>
        public string DownloadProgressInfo
        {
            get { return _downloadProgressInfo; }
            set { SetProperty(ref _downloadProgressInfo, value, "DownloadProgressInfo"); }
        }

        public bool ShowProgress
        {
            get { return _showProgress; }
            set { SetProperty(ref _showProgress, value, "ShowProgress"); }
        }
    }
}
