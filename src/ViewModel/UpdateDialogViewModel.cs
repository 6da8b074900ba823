/*
 * Drives the update dialog's bindable state. CheckForUpdate subscribes to the version controller's
 * CheckUpdateEnded event, starts the check and switches the dialog into a checking state. The
 * handler then maps the reported result onto Status, the description texts, Action and CanUpdate.
 * Each setter raises PropertyChanged only when the value really changes, and all display strings
 * come from App.GetResourceForKey.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace DrateVan.PhonTunes.ViewModel
{
    /// <summary>
    /// the UpdateDialog viewmodel
    /// </summary>
    public class UpdateDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// controller
        /// </summary>
        private VersionFunctionController _controller;

        //UI related
        #region UI Related

        private string _action;
        private UpdateStatus _status;
        private bool _canUpdate;
        private string _statusDescription;
        private bool _checking;
        private string _actionDescription;

        public UpdateStatus Status
        {
            get
            { return this._status; }
            set
            {
                if (this._status != value)
                {
                    this._status = value;
                    NotifyPropertyChange("Status");
                }
            }
        }

        public string Action
        {
            get { return this._action; }
            set
            {
                // The comparison ignores case, so a value that differs only in letter case is
                // neither stored nor notified; for example, setting "ok" while the field holds
                // "OK" keeps "OK".
                if (!String.Equals(this._action, value, StringComparison.OrdinalIgnoreCase))
                {
                    this._action = value;
                    NotifyPropertyChange("Action");
                }
            }
        }

        public string StatusDescription
        {
            get { return this._statusDescription; }
            set
            {
                if (!String.Equals(this._statusDescription, value, StringComparison.OrdinalIgnoreCase))
                {
                    this._statusDescription = value;
                    NotifyPropertyChange("StatusDescription");
                }
            }
        }

        public string ActionDescription
        {
            get { return this._actionDescription; }
            set
            {
                if (!String.Equals(this._actionDescription, value, StringComparison.OrdinalIgnoreCase))
                {
                    this._actionDescription = value;
                    NotifyPropertyChange("ActionDescription");
                }
            }
        }

        public bool CanUpdate
        {
            get { return this._canUpdate; }
            set
            {
                if (this._canUpdate != value)
                {
                    this._canUpdate = value;
                    NotifyPropertyChange("CanUpdate");
                }
            }
        }

        public bool Checking
        {
            get { return this._checking; }
            set
            {
                if (this._checking != value)
                {
                    this._checking = value;
                    NotifyPropertyChange("Checking");
                    // CheckFinished has no field of its own and is derived from _checking, so it
                    // must be notified here or bindings to it would keep the old value.
                    NotifyPropertyChange("CheckFinished");
                }
            }
        }

        public bool CheckFinished
        {
            get { return !this._checking; }
        }

        #endregion
        //UI related end

        #region INotifyPropertyChanged Members

        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Custom accessors replace the compiler-generated event so that subscribing and
        /// unsubscribing work without a lock.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Takes a snapshot of the delegate and builds the combined list from it.
                // CompareExchange publishes that list only if the field still holds the snapshot;
                // otherwise the loop retries with the newer value, so concurrent subscribers are
                // not lost.
                PropertyChangedEventHandler current = this._propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref this._propertyChanged, updated, previous);
                }
                while (current != previous);
            }
            remove
            {
                PropertyChangedEventHandler current = this._propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    // Removing a handler that was never added yields the same list, so the
                    // exchange succeeds and the loop ends after one pass.
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref this._propertyChanged, updated, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// notify property has been changed to binding
        /// </summary>
        /// <param name="propertyName">property name</param>
        void NotifyPropertyChange(string propertyName)
        {
            // Raises the event only when at least one handler is subscribed.
            if (_propertyChanged != null)
                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region commands
        /// <summary>
        /// cancel the update check
        /// </summary>
        public void CancelChecking()
        {
            // Only clears the flag, which also flips CheckFinished. The controller is not told and
            // the handler stays subscribed, so a later CheckUpdateEnded still runs
            // _controller_CheckUpdateEnded and overwrites this state.
            this.Checking = false;
        }


        /// <summary>
        /// begin check for update
        /// </summary>
        public void CheckForUpdate()
        {
            // Removing before adding keeps exactly one subscription however often the check is
            // started; removing a handler that is not attached has no effect.
            this._controller.CheckUpdateEnded -= this._controller_CheckUpdateEnded;
            this._controller.CheckUpdateEnded += this._controller_CheckUpdateEnded;
            // The handler is attached before the check begins so the end event can reach it.
            this._controller.BeginCheckForUpdate();
            // Setting Checking also raises CheckFinished, which becomes false.
            this.Checking = true;
            this.Status = UpdateStatus.Checking;
            this.StatusDescription = App.GetResourceForKey("NewVersion_Checking");
            this.CanUpdate = false;
            //while checking, the action button works as cancel
            this.Action = App.GetResourceForKey("ActionButton_Cancel");
        }

        /// <summary>
        /// ask the controller for the latest version
        /// </summary>
        public void GetLatestVersion()
        {
            // Passes straight through to the controller and changes none of the dialog's
            // properties.
            this._controller.GetLatestVersion();
        }

        #endregion
        /// <summary>
        /// construct viewmodel for the updatedialog
        /// </summary>
        public UpdateDialogViewModel()
        {
            // Every command uses this controller, so it must be set before CheckForUpdate or
            // GetLatestVersion runs.
            this._controller = VersionFunctionController.GetController();
        }

        /// <summary>
        /// handler for the CheckUpdateEnded of controller
        /// </summary>
        void _controller_CheckUpdateEnded(object sender, CheckUpdateEventArgs e)
        {
            // Checking is cleared first for every result, so CheckFinished turns true before the
            // texts change.
            this.Checking = false;
            // Three branches: HasUpdate, ConnectionFailed, and any other result, which is shown as
            // the current version.
            if (e.Result == CheckUpdateResult.HasUpdate)
            {
                //has update
                this.Status = UpdateStatus.UpdateAvailable;
                // The controller's LatestVersion is inserted into the placeholder of the localized
                // "available" text.
                this.StatusDescription = String.Format(App.GetResourceForKey("NewVersion_Available"), this._controller.LatestVersion);
                this.ActionDescription = App.GetResourceForKey("NewVersion_NotifyUpdate");
                this.Action = App.GetResourceForKey("ActionButton_Later");
                // Only this branch enables updating; the other two set CanUpdate to false.
                this.CanUpdate = true;
            }
            else if (e.Result == CheckUpdateResult.ConnectionFailed)
            {
                //no internet
                this.Status = UpdateStatus.CheckingFailed;
                this.StatusDescription = App.GetResourceForKey("NewVersion_Failed");
                this.ActionDescription = App.GetResourceForKey("NewVersion_NotifyFailed");
                this.Action = App.GetResourceForKey("ActionButton_Ok");
                // CanUpdate is set to false explicitly so it doesn't stay true from an earlier
                // check that found an update.
                this.CanUpdate = false;
            }
            else
            {
                //current version
                this.Status = UpdateStatus.LatestVersion;
                this.StatusDescription = App.GetResourceForKey("NewVersion_Current");
                // Cleared so the action text from an earlier check that found an update or failed
                // doesn't remain on screen.
                this.ActionDescription = String.Empty;
                this.Action = App.GetResourceForKey("ActionButton_Ok");
                this.CanUpdate = false;
            }
        }
    }
}
