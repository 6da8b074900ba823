/*
 * Base class for commands that run one management operation on a BackgroundWorker and report
 * through bindable properties. StartExecuting starts the worker and then raises
 * CommandExecutingStarted. The subclass's ExecuteManagementCommand runs on the worker and stores
 * its outcome in the event's Result. ExecuteCommandCompleted then raises CommandExecutingFinished.
 * Subclasses override the two virtual steps to set Executing, the messages and ExecuteResult, and
 * then call the base.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace DrateVan.PhonTunes.ViewModel
{
    public abstract class MusicManagementViewModel : INotifyPropertyChanged
    {
        public event EventHandler CommandExecutingStarted;
        public event EventHandler CommandExecutingFinished;
        protected BackgroundWorker ExecuteBackgroundWorker;
        public MusicManagementViewModel()
        {
            ExecuteBackgroundWorker = new BackgroundWorker();
            ExecuteBackgroundWorker.DoWork += new DoWorkEventHandler(ExecuteManagementCommand);
            ExecuteBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExecuteCommandCompleted);
        }

        /// <summary>
        /// Calling this again while the worker is still busy makes RunWorkerAsync throw
        /// InvalidOperationException.
        /// </summary>
        public void StartExecuting()
        {
            StartExecutingCore();
        }

        protected virtual void StartExecutingCore()
        {
            ExecuteBackgroundWorker.RunWorkerAsync();
            // The started event fires after RunWorkerAsync returns, so the work may already be
            // running on the worker thread.
            if (CommandExecutingStarted != null)
            {
                CommandExecutingStarted(this, new EventArgs());
            }
        }

        protected virtual void ExecuteCommandCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (CommandExecutingFinished != null)
            {
                CommandExecutingFinished(this, new EventArgs());
            }
        }

        protected abstract void ExecuteManagementCommand(object sender, DoWorkEventArgs e);

        private bool _executing;
        public bool Executing
        {
            get { return _executing; }
            set { SetProperty(ref _executing, value, "Executing"); }
        }

        private bool _executeResult;
        public bool ExecuteResult
        {
            get { return _executeResult; }
            set { SetProperty(ref _executeResult, value, "ExecuteResult"); }
        }

        private string _executeMessage;
        public string ExecutingMessage
        {
            get { return _executeMessage; }
            set { SetProperty(ref _executeMessage, value, "ExecutingMessage"); }
        }

        private string _resultMessage;
        public string ResultMessage
        {
            get { return _resultMessage; }
            set { SetProperty(ref _resultMessage, value, "ResultMessage"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores the value and notifies only when it differs according to object.Equals, and
        /// returns whether it changed. For example, setting Executing to true twice raises
        /// PropertyChanged once.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, String propertyName)
        {
            if (object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private string _windowTitle;
        public string WindowTitle
        {
            get { return _windowTitle; }
            // Unlike the other properties, WindowTitle raises no change notification.
            set { _windowTitle = value; }
        }
    }
}
