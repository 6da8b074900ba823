/*
 * Keeps the list of download tasks shown to the UI and a FIFO queue that a BackgroundWorker
 * drains, starting or resuming tasks and blocking once ten are running. Callers append tasks and
 * start the worker. Appending adds a task to UrlsViewModel and the download cache, then enqueues
 * it. The worker dequeues each task, attaches handlers to its cancel, finish, resume and suspend
 * events, and records it in the running list. Those handlers shrink the running list and signal a
 * ManualResetEvent that the worker waits on. After each change, the progress figures on
 * ManagementViewModel are recomputed from task statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Threading;
using DrateVan.PhonTunes.Common;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.Windows;

namespace DrateVan.PhonTunes.ViewModel
{
    public class MusicDownloadQueue : BindableBase
    {
        /// <summary>
        /// Running-task count at which the worker resets its wait handle and stops taking new tasks
        /// until one finishes or is suspended.
        /// </summary>
        private const int DOWNLOAD_REQUESTS_LIMITATION = 10;
        // The queue which contains the downloading tasks.
        private Queue<MusicDownloadViewModel> _urlQueue;

        // Download tasks.
        private ObservableCollection<MusicDownloadViewModel> _urlsViewModel;

        // All tasks should be tried to download.
        public ObservableCollection<MusicDownloadViewModel> UrlsViewModel
        {
            // Creates the list on first read if the setter was given null; the setter replaces the
            // list without raising a change notification.
            get
            {
                if (_urlsViewModel == null)
                {
                    _urlsViewModel = new ObservableCollection<MusicDownloadViewModel>();
                }
                return _urlsViewModel;
            }
            set { _urlsViewModel = value; }
        }
        // The list which contains the music being downloaded in the queue.
        private List<MusicDownloadViewModel> _currentDownloadingList;

        // Use to signal the worker.
        private ManualResetEvent _waitHandle;

        // When a music being downloaded, raise the MusicDownloaded event to inform the external observers.
        public event EventHandler<MusicDownloadFinishedEventArgs> MusicDownloaded;

        /// <summary>
        /// Raised once for each task that AppendDownloadUrls adds to the list, not for tasks
        /// already present.
        /// </summary>
        public event EventHandler DownloadTaskAppended;

        private List<MusicDownloadViewModel> _finishedDownloadList;

        // Async actions will be runned in the backgroud worker thread.
        private BackgroundWorker _downloadWorker;

        private string _downloadHint;

        /// <summary>
        /// Gets or sets DownloadHint.
        /// </summary>
        public string DownloadHint
        {
            get { return _downloadHint; }
            set
            {
                SetProperty(ref _downloadHint, value, "DownloadHint");
            }
        }

        /// <summary>
        /// Recomputed each time a length request finishes, as true when no task in the list is
        /// still fetching its length.
        /// </summary>
        private bool _isGettingAllFilesLength;

        public bool IsGettingAllFilesLength
        {
            get { return _isGettingAllFilesLength; }
            set { SetProperty(ref _isGettingAllFilesLength, value, "IsGettingAllFilesLength"); }
        }

        /// <summary>
        /// True when at least one task is waiting or paused, so there is something a start command
        /// could act on.
        /// </summary>
        public bool CanStart
        {
            get
            {
                return (from t in _urlsViewModel
                        where t.DownloadStatus == DownloadStatus.Await || t.DownloadStatus == DownloadStatus.Suspended
                        select t).Count() > 0;
            }
        }
        /// <summary>
        /// True when at least one task is waiting or running, so there is something a pause command
        /// could act on.
        /// </summary>
        public bool CanPause
        {
            get
            {
                return (from t in _urlsViewModel
                        where t.DownloadStatus == DownloadStatus.Await || t.DownloadStatus == DownloadStatus.Downloading
                        select t).Count() > 0;
            }
        }

        private DownloadManagmentViewModel _manangementViewModel;

        /// <summary>
        /// All four collections exist from construction, so members that read them without a null
        /// check, such as CanStart, rely on this.
        /// </summary>
        public MusicDownloadQueue()
        {
            _finishedDownloadList = new List<MusicDownloadViewModel>();
            _currentDownloadingList = new List<MusicDownloadViewModel>();
            _urlsViewModel = new ObservableCollection<MusicDownloadViewModel>();
            _urlQueue = new Queue<MusicDownloadViewModel>();
        }

        /// <summary>
        /// Enqueue the new download music
        /// </summary>
        /// <param name="musicToDownload"></param>
        public void EnqueueDownloadMusic(MusicDownloadViewModel musicToDownload)
        {
            // Locks on the queue object itself, so the worker's dequeue and the event handlers
            // that enqueue see a consistent queue; Contains uses the task type's own Equals, so a
            // task already waiting is not queued twice.
            if (_urlQueue == null)
            {
                _urlQueue = new Queue<MusicDownloadViewModel>();
            }

            lock (_urlQueue)
            {
                if (!_urlQueue.Contains(musicToDownload))
                {
                    _urlQueue.Enqueue(musicToDownload);
                }
            }
        }

        public bool IsDownloading
        {
            // False both before the first start, when no worker exists, and after the worker's
            // loop has ended.
            get { return _downloadWorker != null && _downloadWorker.IsBusy; }
        }

        public void CancellAll()
        {
            if (_downloadWorker != null)
            {
                // Only requests a stop: the loop sees it at the top of its next pass, and the
                // finally block then closes the wait handle and empties the running lists.
                _downloadWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Download Files
        /// </summary>
        public void StartDownloadingFiles()
        {
            // The worker and its handlers are created once and reused for later starts.
            if (_downloadWorker == null)
            {
                _downloadWorker = new BackgroundWorker();
                _downloadWorker.WorkerSupportsCancellation = true;
                _downloadWorker.DoWork += new DoWorkEventHandler(DownloadMusicAsync);
                _downloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnDownloadMusicFinished);
            }

            // RunWorkerAsync throws InvalidOperationException on a worker that is still busy, so a
            // second start while running does nothing.
            if (!_downloadWorker.IsBusy)
            {
                _downloadWorker.RunWorkerAsync();
            }
        }

        private void OnDownloadMusicFinished(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Downloads the music async.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.DoWorkEventArgs"/> instance containing the event data.</param>
        private void DownloadMusicAsync(object sender, DoWorkEventArgs e)
        {
            // Each run gets a fresh handle that starts signaled, so the first WaitOne passes at
            // once.
            _waitHandle = new ManualResetEvent(true);
            _allDownloaded = false;
            OnPropertyChanged("CanStart");
            try
            {
                if (_urlQueue != null)
                {
                    while (true)
                    {
                        // Cancellation is checked only here, before waiting; a pass that is
                        // blocked in WaitOne continues once the handle is set.
                        if ((sender as BackgroundWorker).CancellationPending)
                        {
                            break;
                        }
                        _waitHandle.WaitOne();

                        MusicDownloadViewModel musicToDownload = null;
                        lock (_urlQueue)
                        {
                            if (_urlQueue.Count > 0)
                            {
                                // Dequeued under the same lock the handlers use when they enqueue
                                // resumed tasks.
                                musicToDownload = _urlQueue.Dequeue();
                            }
                        }

                        // Tasks removed through RemoveTaskFromQueue stay in the queue, flagged,
                        // and are dropped here when dequeued.
                        if (musicToDownload != null && !musicToDownload.IsRemovedFromQueue)
                        {
                            if (musicToDownload.DownloadStatus == DownloadStatus.Resuming)
                            {
                                // Handlers are attached again at every start or resume, so a task
                                // requeued by its resume event is still watched.
                                AttachDownloadHandlers(musicToDownload);
                                musicToDownload.ResumeDownloading();
                                DownloadHint = string.Format("Resuming downloading, file name {0}", musicToDownload.Name);
                            }
                            else if (musicToDownload.DownloadStatus == DownloadStatus.Await)
                            {
                                AttachDownloadHandlers(musicToDownload);
                                // The name is first made valid for the file system, then given a
                                // numbered suffix if that file already exists in the download
                                // folder.
                                musicToDownload.DownloadFilePath = GetUniqueName(UtilityHelper.GetValidFileName(musicToDownload.Name));
                                musicToDownload.StartDownloading();
                                DownloadHint = string.Format("Starting new download, file name {0}", musicToDownload.Name);
                            }
                            else
                            {
                                // A task that neither starts nor resumes takes no place among
                                // the running ones.
                                continue;
                            }
                            Debug.Assert(_currentDownloadingList.Count < DOWNLOAD_REQUESTS_LIMITATION, "More than 5 tasks is being processed!");
                            // The task is recorded as running. When the tenth is added, the handle
                            // is reset, so the next WaitOne blocks until a finish or suspend
                            // handler frees a slot and calls Set.
                            lock (_currentDownloadingList)
                            {
                                _currentDownloadingList.Add(musicToDownload);
                                if (_currentDownloadingList.Count == DOWNLOAD_REQUESTS_LIMITATION)
                                {
                                    _waitHandle.Reset();
                                }
                            }
                        }
                        else
                        {
                            // With nothing to start, the loop polls every two seconds instead of
                            // spinning.
                            Thread.Sleep(2000);
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Runs on cancellation or on any exception; nulling the handle makes the finish
                // and suspend handlers skip Set once the worker has ended.
                if (_waitHandle != null)
                {
                    _waitHandle.Close();
                    _waitHandle = null;
                }
                _finishedDownloadList.Clear();
                _currentDownloadingList.Clear();
            }
        }

        /// <summary>
        /// Drops the task from the shown list and the running list before telling it to cancel.
        /// </summary>
        private void musicToDownload_DownloadCancelling(object sender, EventArgs e)
        {
            var viewModel = sender as MusicDownloadViewModel;
            lock (_urlsViewModel)
            {
                _urlsViewModel.Remove(viewModel);
            }
            lock (_currentDownloadingList)
            {
                if (_currentDownloadingList.Contains(viewModel))
                {
                    _currentDownloadingList.Remove(viewModel);
                }
            }
            viewModel.CancelDownloading();
        }

        /// <summary>
        ///  Occurs when a music downloding is suspended.
        /// </summary>
        /// <param name="sender">The sender which should be a downloding task.</param>
        /// <param name="e">The e.</param>
        private void musicToDownload_DownloadSuspended(object sender, EventArgs e)
        {
            var viewModel = sender as MusicDownloadViewModel;
            if (viewModel != null)
            {
                // The task is paused before it leaves the running list.
                viewModel.PauseDownloading();
                lock (_currentDownloadingList)
                {
                    _currentDownloadingList.Remove(viewModel);
                }
                // A paused task frees a slot, so the worker, while it runs, is released to start
                // another; after the worker ends, _waitHandle is null.
                if (_waitHandle != null)
                {
                    _waitHandle.Set();
                }
                OnPropertyChanged("CanStart");
            }
        }

        /// <summary>
        /// A resumed or retried task already carries the handlers from its first start, so they
        /// are removed before re-adding to avoid each event firing twice.
        /// </summary>
        private void AttachDownloadHandlers(MusicDownloadViewModel musicToDownload)
        {
            musicToDownload.DownloadCancelling -= new EventHandler(musicToDownload_DownloadCancelling);
            musicToDownload.DownloadFinished -= new EventHandler(musicToDownload_DownloadFinished);
            musicToDownload.DownloadResuming -= new EventHandler(musicToDownload_DownloadResuming);
            musicToDownload.DownloadSuspended -= new EventHandler(musicToDownload_DownloadSuspended);

            musicToDownload.DownloadCancelling += new EventHandler(musicToDownload_DownloadCancelling);
            musicToDownload.DownloadFinished += new EventHandler(musicToDownload_DownloadFinished);
            musicToDownload.DownloadResuming += new EventHandler(musicToDownload_DownloadResuming);
            musicToDownload.DownloadSuspended += new EventHandler(musicToDownload_DownloadSuspended);
        }

        /// <summary>
        /// Musics to download download resuming.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void musicToDownload_DownloadResuming(object sender, EventArgs e)
        {
            // A resumed task is put back in the queue; the worker then sees the Resuming status,
            // attaches its handlers again and calls ResumeDownloading.
            var musicToResume = sender as MusicDownloadViewModel;
            if (musicToResume != null)
            {
                if (_urlQueue != null)
                {
                    lock (_urlQueue)
                    {
                        if (!_urlQueue.Contains(musicToResume))
                        {
                            _urlQueue.Enqueue(musicToResume);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloding process is finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void musicToDownload_DownloadFinished(object sender, EventArgs e)
        {
            var musicDownloaded = sender as MusicDownloadViewModel;
            if (musicDownloaded != null)
            {
                lock (_currentDownloadingList)
                {
                    // Removes every task whose status is Downloaded, Cancelled, Error or
                    // Suspended, not only the sender, so tasks that ended without a removal of
                    // their own are also cleared from the running list.
                    _currentDownloadingList.RemoveAll(
                        t => t.DownloadStatus == DownloadStatus.Downloaded || t.DownloadStatus == DownloadStatus.Cancelled ||
                            t.DownloadStatus == DownloadStatus.Error || t.DownloadStatus == DownloadStatus.Suspended);
                }

                if (MusicDownloaded != null)
                {
                    // Observers are told before the finished list and progress figures are
                    // updated.
                    MusicDownloaded(this, new MusicDownloadFinishedEventArgs(musicDownloaded));
                }

                _finishedDownloadList.Add(musicDownloaded);
                // With a slot free, a worker that is still running is released to take the next
                // queued task.
                if (_currentDownloadingList.Count < DOWNLOAD_REQUESTS_LIMITATION)
                {
                    if (_waitHandle != null && _downloadWorker.IsBusy)
                    {
                        _waitHandle.Set();
                    }
                }

                // True once every task in the shown list has been seen finishing.
                _allDownloaded = _urlsViewModel.All(music => _finishedDownloadList.Contains(music));
                UpdateManagementViewModel();
            }
        }

        /// <summary>
        /// Assumes App.DownloadFilePath ends with a directory separator, since the path is built by
        /// plain concatenation and compared with the full paths that Directory.GetFiles returns.
        /// Example: if "song.mp3" exists, the loop tries "song (1).mp3", then "song (2).mp3", and
        /// returns the first one not found.
        /// </summary>
        private string GetUniqueName(string fileName)
        {
            string[] fileNames = Directory.GetFiles(App.DownloadFilePath);
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            string newFileName = string.Format("{0}{1}", App.DownloadFilePath, fileName);
            int index = 0;
            while (fileNames.Contains(newFileName))
            {
                index++;
                newFileName = string.Format("{0}{1} ({2}){3}", App.DownloadFilePath, name, index, extension);
            }
            return newFileName;
        }

        /// <summary>
        /// A task is added to the shown list only if no task there has the same URL ignoring case,
        /// but every task is passed to EnqueueDownloadMusic, which skips those already queued.
        /// </summary>
        internal void PrepareQueue(IEnumerable<MusicDownloadViewModel> tasks)
        {
            foreach (var item in tasks)
            {
                if (!UrlsViewModel.Any(url => string.Equals(item.Url, url.Url, StringComparison.OrdinalIgnoreCase)))
                {
                    UrlsViewModel.Add(item);
                }
                EnqueueDownloadMusic(item);
            }
        }

        internal void RetryTasks(IEnumerable<MusicDownloadViewModel> tasks)
        {
            foreach (var item in tasks)
            {
                // Resetting to Await makes the worker take the fresh-start branch, so the task
                // gets a new unique file path and starts over from zero.
                item.DownloadStatus = DownloadStatus.Await;
                item.DownloadedProgress = 0;
                EnqueueDownloadMusic(item);
            }
        }

        /// <summary>
        /// Queue cannot remove from its middle, so the task stays queued and is only flagged; the
        /// worker drops it when dequeued.
        /// </summary>
        public void RemoveTaskFromQueue(MusicDownloadViewModel viewModel)
        {
            lock (_urlsViewModel)
            {
                _urlsViewModel.Remove(viewModel);
                viewModel.IsRemovedFromQueue = true;
                viewModel.CancelDownloading();
            }
            UpdateManagementViewModel();
        }

        /// <summary>
        /// Appends the download URL.
        /// </summary>
        /// <param name="task">The task to be appended.</param>
        public void AppendDownloadUrl(MusicDownloadViewModel task)
        {
            lock (_urlsViewModel)
            {
                // A task whose URL, ignoring case, is already listed is not added again or written
                // to the cache; the cache is saved only when a task is added.
                if (!UrlsViewModel.Any(t => string.Equals(task.Url, t.Url, StringComparison.OrdinalIgnoreCase)))
                {
                    _urlsViewModel.Add(task);
                    task.AddToDownloadCache(DownloadResult.Undownloaded);
                    DownloadInfoCache.GetCache().Save();
                }
            }

            lock (_urlQueue)
            {
                if (!_urlQueue.Contains(task))
                {
                    _urlQueue.Enqueue(task);
                }
                else
                {
                    // Already queued but flagged as removed: clearing the flag lets the worker
                    // process it when it is dequeued.
                    MusicDownloadViewModel t = _urlQueue.FirstOrDefault(d => d.Equals(task) && d.IsRemovedFromQueue);
                    if (t != null)
                    {
                        t.IsRemovedFromQueue = false;
                    }
                }
            }
            UpdateManagementViewModel();
            OnPropertyChanged("CanStart");
        }

        /// <summary>
        /// Adds tasks to the shown list and the cache only; they are neither queued nor started
        /// here.
        /// </summary>
        public void LoadUndownloadedTasks(IEnumerable<MusicDownloadViewModel> tasks)
        {
            // Load undownloaded tasks to start page for downlodaing.
            lock (_urlsViewModel)
            {
                foreach (var task in tasks)
                {
                    if (!_urlsViewModel.Contains(task))
                    {
                        _urlsViewModel.Add(task);
                        task.AddToDownloadCache(DownloadResult.Undownloaded);
                    }
                }
            }
        }


        /// <summary>
        /// Appends the download urls.
        /// </summary>
        /// <param name="tasks">The tasks.</param>
        public void AppendDownloadUrls(IEnumerable<MusicDownloadViewModel> tasks)
        {
            lock (_urlsViewModel)
            {
                foreach (var task in tasks)
                {
                    // Membership is checked with the task type's Equals, not by URL.
                    if (!_urlsViewModel.Contains(task))
                    {
                        _urlsViewModel.Add(task);
                        task.AddToDownloadCache(DownloadResult.Undownloaded);
                        if (DownloadTaskAppended != null)
                        {
                            DownloadTaskAppended(this, new EventArgs());
                        }
                    }
                }
            }
            if (_urlQueue != null)
            {
                lock (_urlQueue)
                {
                    foreach (var item in tasks)
                    {
                        if (!_urlQueue.Contains(item))
                        {
                            _urlQueue.Enqueue(item);
                        }
                        else
                        {
                            MusicDownloadViewModel t = _urlQueue.FirstOrDefault(d => d.Equals(item) && d.IsRemovedFromQueue);
                            if (t != null)
                            {
                                t.IsRemovedFromQueue = false;
                            }
                        }
                    }
                }
            }
            UpdateManagementViewModel();
            OnPropertyChanged("CanStart");
            // Unlike AppendDownloadUrl, this also starts the worker when it is idle.
            if (!IsDownloading)
            {
                StartDownloadingFiles();
            }
        }

        /// <summary>
        /// Reads ManagementViewModel, so the first call also creates it.
        /// </summary>
        private void UpdateManagementViewModel()
        {
            ManagementViewModel.DownloadItemProgress = GetDownloadItemsProgress();
            ManagementViewModel.DownloadProgressInfo = GetDownloadProgressInfo();
            ManagementViewModel.ShowProgress = _urlsViewModel.Count > 0;
        }

        internal void GetAllFilesLength()
        {
            lock (_urlsViewModel)
            {
                foreach (var url in _urlsViewModel)
                {
                    // Only tasks whose size is still unknown (-1) and that have no request in
                    // flight are asked for their length.
                    if (!url.IsGettingLength && url.FileSize == -1)
                    {
                        url.GetFileLenghtFinished += new EventHandler(url_GetFileLengthFinished);
                        url.GetFileLength();
                    }
                }
            }
        }

        void url_GetFileLengthFinished(object sender, EventArgs e)
        {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method.
            IsGettingAllFilesLength = _urlsViewModel.All(url => !url.IsGettingLength);
            (sender as MusicDownloadViewModel).GetFileLenghtFinished -= new EventHandler(url_GetFileLengthFinished);
        }

        private bool _allDownloaded = false;

        public DownloadManagmentViewModel ManagementViewModel
        {
            get
            {
                if (_manangementViewModel == null)
                {
                    // The view model is created on first read with progress figures computed at
                    // that moment; later changes arrive through UpdateManagementViewModel.
                    _manangementViewModel = new DownloadManagmentViewModel()
                    {
                        DownloadItemProgress = GetDownloadItemsProgress(),
                        DownloadProgressInfo = GetDownloadProgressInfo(),
                        ShowProgress = _urlsViewModel.Count > 0
                    };
                }
                return _manangementViewModel;
            }
        }

        private int GetDownloadItemsProgress()
        {
            if (_urlsViewModel.Count > 0)
            {
                int finished = _urlsViewModel.Count(t => t.DownloadStatus == DownloadStatus.Downloaded || t.DownloadStatus == DownloadStatus.Error);
                // Tasks with status Error count as finished along with downloaded ones. Integer
                // percentage, rounded down: 3 of 8 finished gives 300 / 8 = 37.
                return finished * 100 / _urlsViewModel.Count;
            }

            return 0;
        }
        private string GetDownloadProgressInfo()
        {
            if (_urlsViewModel.Count > 0)
            {

                int finished = _urlsViewModel.Count(t => t.DownloadStatus == DownloadStatus.Downloaded || t.DownloadStatus == DownloadStatus.Error);
                // Same count as a fraction, for example "3/8"; an empty list gives an empty
                // string.
                return string.Format("{0}/{1}", finished, _urlsViewModel.Count);
            }
            return string.Empty;
        }

        /// <summary>
        /// Cleanups the temp files.
        /// Removes the temp files left by interrupted downloads.
        /// </summary>
        public static void CleanupTempFiles()
        {
            if (Directory.Exists(App.DownloadFilePath))
            {
                // Only files with the ptdownload extension directly in the download folder are
                // deleted.
                string[] tempFiles = Directory.GetFiles(App.DownloadFilePath, "*.ptdownload", SearchOption.TopDirectoryOnly);
                if (tempFiles.Count() > 0)
                {
                    foreach (var file in tempFiles)
                    {
                        try
                        {
                            // A file that cannot be deleted is skipped, so the rest are still
                            // removed.
                            File.Delete(file);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }
    }
}
