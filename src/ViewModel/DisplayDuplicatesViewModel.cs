using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes.ViewModel
{
    /// <summary>
    /// Finds the duplicate songs of one library and deletes the ones left checked. Both run on a
    /// background worker; the completion events are raised on the thread that started the work,
    /// which is the UI thread when the start came from the UI.
    /// </summary>
    public class DisplayDuplicatesViewModel : BindableBase
    {
        private string _deviceId;
        private LibraryType _libType;
        private PhonTunesMusicTransferController _controller;
        private BackgroundWorker _checkWorker;
        private BackgroundWorker _deleteWorker;
        private bool _checkingDuplicates;
        private bool _deletingDuplicates;
        private bool _processFinished;
        private bool _processEnded;
        private bool _cancelCheckingRequested;
        private int _duplcateDeletedCount;
        private List<TransferResultItem> _duplicates = new List<TransferResultItem>();

        public event EventHandler<CheckDuplicatesCompletedEventArgs> CheckDuplicatesCompleted;
        public event EventHandler<DeleteDuplicatesCompletedEventArgs> DeleteDuplicatesCompleted;

        public DisplayDuplicatesViewModel(string deviceId, LibraryType libType)
        {
            _deviceId = deviceId;
            _libType = libType;
            _controller = PhonTunesMusicTransferController.GetController();

            _checkWorker = new BackgroundWorker();
            _checkWorker.WorkerSupportsCancellation = true;
            _checkWorker.DoWork += new DoWorkEventHandler(CheckDuplicates);
            _checkWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnCheckingDuplicatesDone);

            _deleteWorker = new BackgroundWorker();
            _deleteWorker.WorkerSupportsCancellation = true;
            _deleteWorker.DoWork += new DoWorkEventHandler(DeleteDuplicates);
            _deleteWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnDeletingDuplicatesDone);
        }

        public bool CheckingDuplicates
        {
            get { return _checkingDuplicates; }
            private set { SetProperty(ref _checkingDuplicates, value, "CheckingDuplicates"); }
        }

        public bool DeletingDuplicates
        {
            get { return _deletingDuplicates; }
            private set { SetProperty(ref _deletingDuplicates, value, "DeletingDuplicates"); }
        }

        /// <summary>
        /// True once there is nothing more to do: nothing to delete, or the deletion is over.
        /// </summary>
        public bool ProcessFinished
        {
            get { return _processFinished; }
            set { SetProperty(ref _processFinished, value, "ProcessFinished"); }
        }

        /// <summary>
        /// Every song of each group of duplicates, group after group. Each copy after the first
        /// of its group starts checked, so a plain delete keeps one of each.
        /// </summary>
        public List<TransferResultItem> Duplicates
        {
            get { return _duplicates; }
            private set { SetProperty(ref _duplicates, value, "Duplicates"); }
        }

        public int DuplcateDeletedCount
        {
            get { return _duplcateDeletedCount; }
            private set { SetProperty(ref _duplcateDeletedCount, value, "DuplcateDeletedCount"); }
        }

        public void StartCheckingDuplicates()
        {
            CheckingDuplicates = true;
            _cancelCheckingRequested = false;
            _checkWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Does nothing while a check or deletion runs, or once the process is finished.
        /// </summary>
        public void StartDeletingDuplicates()
        {
            if (CheckingDuplicates || DeletingDuplicates || ProcessFinished)
            {
                return;
            }

            DeletingDuplicates = true;
            _deleteWorker.RunWorkerAsync(Duplicates.Where(d => d.IsCheck).Select(d => d.id).ToArray());
        }

        /// <summary>
        /// A cancel requested before the completion is reported counts, even if the check had
        /// already ended.
        /// </summary>
        public void RequestCancelChecking()
        {
            if (CheckingDuplicates)
            {
                _cancelCheckingRequested = true;
                _checkWorker.CancelAsync();
            }
        }

        /// <summary>
        /// The deletion stops before the next song; the songs already deleted stay deleted.
        /// </summary>
        public void RequestCancelDeleting()
        {
            if (DeletingDuplicates)
            {
                _deleteWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Stops the work still running and lets the device layer forget the duplicates. No
        /// completion is reported after this.
        /// </summary>
        public void EndProcessingDuplicates()
        {
            _processEnded = true;
            RequestCancelChecking();
            RequestCancelDeleting();
            _controller.EndDuplicates(_deviceId, _libType);
        }

        private void CheckDuplicates(object sender, DoWorkEventArgs e)
        {
            if (_controller.BeginDuplicates(_deviceId, _libType) != 0)
            {
                return;
            }

            List<TransferResultItem> duplicates = new List<TransferResultItem>();
            MEDIASONG previous = null;
            for (uint index = 0; ; index++)
            {
                if (_checkWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                MEDIASONG song = _controller.GetDuplicateSong(_deviceId, _libType, index);
                if (song == null)
                {
                    break;
                }

                TransferResultItem item = new TransferResultItem(song);
                item.IsCheck = previous != null && previous.strName == song.strName
                    && previous.strSinger == song.strSinger && previous.iFileSize == song.iFileSize;
                duplicates.Add(item);
                previous = song;
            }
            e.Result = duplicates;
        }

        private void OnCheckingDuplicatesDone(object sender, RunWorkerCompletedEventArgs e)
        {
            bool cancelled = e.Cancelled || _cancelCheckingRequested;
            bool succeed = !cancelled && e.Error == null && e.Result != null;
            if (succeed)
            {
                Duplicates = (List<TransferResultItem>)e.Result;
            }
            CheckingDuplicates = false;

            if (!_processEnded && CheckDuplicatesCompleted != null)
            {
                CheckDuplicatesCompleted(this, new CheckDuplicatesCompletedEventArgs(cancelled, succeed, Duplicates.Count > 0));
            }
        }

        /// <summary>
        /// Deletes one song at a time, so a cancel stops between songs and the count stays true.
        /// </summary>
        private void DeleteDuplicates(object sender, DoWorkEventArgs e)
        {
            e.Result = true;
            foreach (ulong songId in (ulong[])e.Argument)
            {
                if (_deleteWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                if (_controller.DeleteDuplicates(_deviceId, _libType, new[] { songId }) == 0)
                {
                    DuplcateDeletedCount++;
                }
                else
                {
                    e.Result = false;
                }
            }
        }

        /// <summary>
        /// A cancelled deletion is no failure.
        /// </summary>
        private void OnDeletingDuplicatesDone(object sender, RunWorkerCompletedEventArgs e)
        {
            bool succeed = e.Error == null && (e.Cancelled || (bool)e.Result);
            DeletingDuplicates = false;
            ProcessFinished = true;

            if (!_processEnded && DeleteDuplicatesCompleted != null)
            {
                DeleteDuplicatesCompleted(this, new DeleteDuplicatesCompletedEventArgs(succeed));
            }
        }
    }

    public class CheckDuplicatesCompletedEventArgs : EventArgs
    {
        public CheckDuplicatesCompletedEventArgs(bool userCancelled, bool succeed, bool hasDuplicates)
        {
            UserCancelled = userCancelled;
            Succeed = succeed;
            HasDuplicates = hasDuplicates;
        }

        public bool UserCancelled { get; private set; }

        public bool Succeed { get; private set; }

        public bool HasDuplicates { get; private set; }
    }

    public class DeleteDuplicatesCompletedEventArgs : EventArgs
    {
        public DeleteDuplicatesCompletedEventArgs(bool succeed)
        {
            Succeed = succeed;
        }

        public bool Succeed { get; private set; }
    }
}
