using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using DrateVan.PhonTunes.Common;

namespace DrateVan.PhonTunes.ViewModel
{
    /// <summary>
    /// One music file to download over HTTP. The transfer writes to DownloadFilePath plus
    /// ".ptdownload" and renames that file once complete; a paused transfer keeps it, and a resume
    /// asks the server only for the bytes it does not hold yet. Two tasks are equal when their
    /// URLs match, ignoring case.
    /// </summary>
    public class MusicDownloadViewModel : BindableBase
    {
        private const string TEMP_FILE_EXTENSION = ".ptdownload";
        private const int BUFFER_SIZE = 8192;

        /// <summary>
        /// Transfers may end together, so recording their results in the cache and saving it is
        /// done one at a time.
        /// </summary>
        private static readonly object CacheLock = new object();

        #region Fields

        private string _url;
        private string _name;
        private string _originalSite;
        private string _downloadFilePath;
        private TaskStatus _taskStatus;
        private DownloadStatus _downloadStatus;
        private int _fileSize = -1;
        private int _downloadedProgress;
        private bool _isGettingLength;
        private BackgroundWorker _downloadWorker;
        private HttpWebRequest _request;
        private HttpWebRequest _lengthRequest;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a transfer ends as downloaded, failed or cancelled.
        /// </summary>
        public event EventHandler DownloadFinished;

        /// <summary>
        /// Raised when the user pauses the task; the queue then pauses it and frees its place.
        /// </summary>
        public event EventHandler DownloadSuspended;

        /// <summary>
        /// Raised when the user resumes the task; the queue then takes it in again.
        /// </summary>
        public event EventHandler DownloadResuming;

        /// <summary>
        /// The queue drops a task that raises this; tasks are deleted through
        /// MusicDownloadQueue.RemoveTaskFromQueue instead, so nothing raises it.
        /// </summary>
        public event EventHandler DownloadCancelling;

        public event EventHandler DownloadStatusChanged;

        public event EventHandler GetFileLenghtFinished;

        #endregion

        #region Properties

        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value, "Url"); }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (SetProperty(ref _name, value, "Name"))
                {
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// The scheme and host of the page the music was found on.
        /// </summary>
        public string OriginalSite
        {
            get { return _originalSite; }
            set { SetProperty(ref _originalSite, value, "OriginalSite"); }
        }

        /// <summary>
        /// The full name of the downloaded file; the queue gives it when the download starts.
        /// </summary>
        public string DownloadFilePath
        {
            get { return _downloadFilePath; }
            set { SetProperty(ref _downloadFilePath, value, "DownloadFilePath"); }
        }

        public TaskStatus TaskStatus
        {
            get { return _taskStatus; }
            set { SetProperty(ref _taskStatus, value, "TaskStatus"); }
        }

        public DownloadStatus DownloadStatus
        {
            get { return _downloadStatus; }
            set
            {
                if (SetProperty(ref _downloadStatus, value, "DownloadStatus"))
                {
                    OnPropertyChanged("IsDownloading");
                    if (DownloadStatusChanged != null)
                    {
                        DownloadStatusChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The file length in bytes; -1 until the server has given it.
        /// </summary>
        public int FileSize
        {
            get { return _fileSize; }
            set
            {
                if (SetProperty(ref _fileSize, value, "FileSize"))
                {
                    OnPropertyChanged("DisplayFileSize");
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Percentage of the file received.
        /// </summary>
        public int DownloadedProgress
        {
            get { return _downloadedProgress; }
            set { SetProperty(ref _downloadedProgress, value, "DownloadedProgress"); }
        }

        public bool IsRemovedFromQueue { get; set; }

        public bool IsGettingLength
        {
            get { return _isGettingLength; }
            private set { SetProperty(ref _isGettingLength, value, "IsGettingLength"); }
        }

        public bool IsDownloading
        {
            get { return DownloadStatus == DownloadStatus.Connecting || DownloadStatus == DownloadStatus.Downloading; }
        }

        /// <summary>
        /// The file type, e.g. "MP3".
        /// </summary>
        public string Format
        {
            get { return Path.GetExtension(Name).TrimStart('.').ToUpperInvariant(); }
        }

        public string DisplayFileSize
        {
            get { return FileSize < 0 ? string.Empty : UtilityHelper.CalculateFileSize((ulong)FileSize); }
        }

        /// <summary>
        /// The name with the file size once it is known, e.g. "song.mp3 (3.50 MB)".
        /// </summary>
        public string DisplayName
        {
            get { return FileSize < 0 ? Name : string.Format("{0} ({1})", Name, DisplayFileSize); }
        }

        private string TempFilePath
        {
            get { return DownloadFilePath + TEMP_FILE_EXTENSION; }
        }

        #endregion

        #region Downloading

        /// <summary>
        /// Downloads the file from its first byte.
        /// </summary>
        public void StartDownloading()
        {
            DeleteTempFile();
            BeginTransfer();
        }

        /// <summary>
        /// Continues a paused download after the bytes its temporary file holds.
        /// </summary>
        public void ResumeDownloading()
        {
            BeginTransfer();
        }

        /// <summary>
        /// Stops the transfer and keeps what it received for a later resume.
        /// </summary>
        public void PauseDownloading()
        {
            DownloadStatus = DownloadStatus.Suspended;
            StopTransfer();
        }

        /// <summary>
        /// Drops the task: its record leaves the download history and its temporary file is
        /// removed, by the transfer itself once stopped when one is running.
        /// </summary>
        public void CancelDownloading()
        {
            DownloadInfoCache.GetCache().RemoveFromCache(Url);
            if (_downloadWorker != null && _downloadWorker.IsBusy)
            {
                DownloadStatus = DownloadStatus.Cancelling;
                StopTransfer();
            }
            else
            {
                DeleteTempFile();
                DownloadStatus = DownloadStatus.Cancelled;
            }
        }

        public void OnUserPausingDownloading()
        {
            if (DownloadSuspended != null)
            {
                DownloadSuspended(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A task paused before its transfer wrote anything has nothing to continue, so it waits to
        /// start afresh.
        /// </summary>
        public void OnUserResumingDownloading()
        {
            DownloadStatus = !string.IsNullOrEmpty(DownloadFilePath) && File.Exists(TempFilePath) ? DownloadStatus.Resuming : DownloadStatus.Await;
            if (DownloadResuming != null)
            {
                DownloadResuming(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Records the task in the download history with the given result; the caller saves the
        /// history.
        /// </summary>
        public void AddToDownloadCache(DownloadResult result)
        {
            DownloadInfoCache.GetCache().AddToCache(new DownloadInfo(Url, OriginalSite, Name, DownloadFilePath, FileSize, result));
        }

        private void BeginTransfer()
        {
            DownloadStatus = DownloadStatus.Connecting;
            _downloadWorker = new BackgroundWorker();
            _downloadWorker.WorkerSupportsCancellation = true;
            _downloadWorker.DoWork += new DoWorkEventHandler(DownloadFile);
            _downloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnTransferCompleted);
            _downloadWorker.RunWorkerAsync();
        }

        private void StopTransfer()
        {
            if (_downloadWorker != null && _downloadWorker.IsBusy)
            {
                _downloadWorker.CancelAsync();
                // Aborting the request ends a wait for the server or for the next bytes.
                HttpWebRequest request = _request;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        private void DownloadFile(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                long received = File.Exists(TempFilePath) ? new FileInfo(TempFilePath).Length : 0;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                if (received > 0)
                {
                    request.AddRange(received);
                }
                _request = request;
                if (worker.CancellationPending)
                {
                    return;
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // A server that ignores the range sends the whole file, which replaces the part
                    // already received.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        received = 0;
                    }
                    long total = response.ContentLength < 0 ? -1 : received + response.ContentLength;
                    if (total >= 0)
                    {
                        FileSize = (int)total;
                    }
                    if (worker.CancellationPending)
                    {
                        return;
                    }
                    DownloadStatus = DownloadStatus.Downloading;
                    using (Stream input = response.GetResponseStream())
                    using (FileStream output = new FileStream(TempFilePath, received > 0 ? FileMode.Append : FileMode.Create))
                    {
                        byte[] buffer = new byte[BUFFER_SIZE];
                        int count;
                        while (!worker.CancellationPending && (count = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, count);
                            received += count;
                            if (total > 0)
                            {
                                DownloadedProgress = (int)(received * 100 / total);
                            }
                        }
                    }
                }
                if (!worker.CancellationPending)
                {
                    File.Move(TempFilePath, DownloadFilePath);
                }
            }
            catch (Exception) when (worker.CancellationPending)
            {
                // The request was aborted to stop the transfer.
            }
            finally
            {
                e.Cancel = worker.CancellationPending;
            }
        }

        private void OnTransferCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // Stopped on request: a paused transfer keeps its temporary file and does not end.
                if (DownloadStatus != DownloadStatus.Cancelling)
                {
                    return;
                }
                DeleteTempFile();
                DownloadStatus = DownloadStatus.Cancelled;
            }
            else
            {
                bool succeeded = e.Error == null;
                TaskStatus = succeeded ? TaskStatus.Downloaded : TaskStatus.Failed;
                DownloadStatus = succeeded ? DownloadStatus.Downloaded : DownloadStatus.Error;
                lock (CacheLock)
                {
                    AddToDownloadCache(succeeded ? DownloadResult.Downloaded : DownloadResult.DownloadFailed);
                    DownloadInfoCache.GetCache().Save();
                }
            }
            if (DownloadFinished != null)
            {
                DownloadFinished(this, EventArgs.Empty);
            }
        }

        private void DeleteTempFile()
        {
            if (File.Exists(TempFilePath))
            {
                File.Delete(TempFilePath);
            }
        }

        #endregion

        #region File length

        /// <summary>
        /// Asks the server for the file length in the background; GetFileLenghtFinished follows on
        /// the calling thread, with FileSize still -1 when the server did not give it.
        /// </summary>
        public void GetFileLength()
        {
            IsGettingLength = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "HEAD";
                _lengthRequest = request;
                using (WebResponse response = request.GetResponse())
                {
                    e.Result = (int)response.ContentLength;
                }
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                _lengthRequest = null;
                if (e.Error == null)
                {
                    FileSize = (int)e.Result;
                }
                IsGettingLength = false;
                if (GetFileLenghtFinished != null)
                {
                    GetFileLenghtFinished(this, EventArgs.Empty);
                }
            };
            worker.RunWorkerAsync();
        }

        public void CancelGetFileLenght()
        {
            HttpWebRequest request = _lengthRequest;
            if (request != null)
            {
                request.Abort();
            }
        }

        #endregion

        public override bool Equals(object obj)
        {
            MusicDownloadViewModel other = obj as MusicDownloadViewModel;
            return other != null && string.Equals(other.Url, Url, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Url == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Url);
        }
    }
}
