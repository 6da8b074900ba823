/*
 * Models one device and loads its libraries off the UI thread. StartLoadDevice runs
 * LoadDeviceAsync on one reused BackgroundWorker. That method can first clean up the controller's
 * cache for this device, then fetches the libraries, fills Libraries through the dispatcher and
 * starts each library's music load. Errors from the load reach OnLoadingDeviceDone, which shows
 * them to the user. ActivateDevice and DeactivateDevice only set the view's prepared flag, and
 * only for devices that IsMobileDevice counts as mobile.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;

using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.PInvoke;

using TagLib;
using System.Security.Principal;

namespace DrateVan.PhonTunes.DataModel
{
    public class PhonTunesDeviceDataModel
    {
        private PhonTunesMusicTransferController _controller; 
        private BackgroundWorker _loadBackgroundWorker;

        private string _deviceId;
        private string _name;
        private System.Collections.ObjectModel.ObservableCollection<LibraryDataModel> _libraries;

        public string DeviceId
        {
            get { return _deviceId; }
            private set { this._deviceId = value; }
        }

        public string Name
        {
            get { return _name; }
            private set { this._name = value; }
        }

        public System.Collections.ObjectModel.ObservableCollection<LibraryDataModel> Libraries
        {
            get { return _libraries; }
            private set { this._libraries = value; }
        }

        public PhonTunesDeviceDataModel(string deviceId, string name)
        {
            this.DeviceId = deviceId;
            this.Name = name;
            // The controller is fetched once, at construction, and every later load of this device
            // goes through it.
            _controller = PhonTunesMusicTransferController.GetController();
        }

        public LibraryDataModel GetLibrary(LibraryType libType)
        {
            if (this.Libraries != null)
            {
                // Gives the first library of the requested type. It is null if there is no match
                // or if no load has filled Libraries yet.
                return this.Libraries.FirstOrDefault(l => l.LibraryType == libType);
            }

            return null;
        }

        #region Load Device
        public void StartLoadDevice(bool isRefresh)
        {
            // A call made while a load is running is dropped, not queued, so its isRefresh value
            // is lost.
            if (_loadBackgroundWorker != null && _loadBackgroundWorker.IsBusy)
            {
                return;
            }

            if (_loadBackgroundWorker == null)
            {
                // The worker is made only on the first call. Its handlers are attached here alone,
                // so later runs do not subscribe them twice.
                _loadBackgroundWorker = new BackgroundWorker();

                _loadBackgroundWorker.DoWork += new DoWorkEventHandler(LoadDeviceAsync);
                _loadBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnLoadingDeviceDone);
            }

            // isRefresh travels as the worker argument, and LoadDeviceAsync unboxes it as a bool.
            _loadBackgroundWorker.RunWorkerAsync(isRefresh);
        }

        private void OnLoadingDeviceDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // A load that failed is told, not left as a device without its libraries.
            if (e.Error != null)
            {
                (Application.Current as App).NotifyUserWithErrorMessage(e.Error.Message);
            }
        }

        private void LoadDeviceAsync(object sender, DoWorkEventArgs e)
        {
            // On a refresh, the cache for this device is cleaned up before the libraries are
            // fetched.
            if ((bool)e.Argument)
            {
                _controller.CleanUpCache(this.DeviceId);
            }

            var libs = _controller.GetLibraries(this.DeviceId);
            // An existing collection is cleared rather than replaced, so anything holding the
            // Libraries instance keeps the same object. It is changed on the UI thread, which
            // reads and binds it.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.Libraries == null)
                {
                    this.Libraries = new System.Collections.ObjectModel.ObservableCollection<LibraryDataModel>();
                }
                else
                {
                    this.Libraries.Clear();
                }

                foreach (var library in libs)
                {
                    this.Libraries.Add(library);
                }
            }));

            // Dispatcher.Invoke blocks until the UI thread has filled Libraries, so this loop on
            // the worker thread sees the full set.
            for (int i = 0; i < this.Libraries.Count; i++)
            {
                this.Libraries[i].LibraryLoaded += new EventHandler<LibrarySongsLoadedEventArgs>(PhonTunesDeviceDataModel_LibraryLoadDone);
                this.Libraries[i].StartLoadLibraryMusic();
            }
        }

        private void PhonTunesDeviceDataModel_LibraryLoadDone(object sender, LibrarySongsLoadedEventArgs e)
        {
        }
        #endregion

        #region Device View
        public DeviceType DeviceType { get; set; }
        public DeviceModelType DeviceModelType { get; set; }
        public DeviceViewModel View { get; set; }
        /// <summary>
        /// Nothing changes when there is no View or when the device is not mobile.
        /// </summary>
        public void DeactivateDevice()
        {
            if (this.View != null)
            {
                if (this.IsMobileDevice)
                {
                    this.View.IsDevicePrepared = false;
                }
            }
        }

        public void ActivateDevice()
        {
            if (this.View != null)
            {
                if (this.IsMobileDevice)
                {
                    this.View.IsDevicePrepared = true;
                }
            }
        }
        #endregion

        #region Device Types
        public bool IsMobileDevice
        {
            // Every type except iPad and Unknown counts as mobile. An iPad gives false here, so
            // ActivateDevice and DeactivateDevice leave its view unchanged.
            get { return this.DeviceType != DrateVan.PhonTunes.PInvoke.DeviceType.iPad && this.DeviceType != DrateVan.PhonTunes.PInvoke.DeviceType.Unknown; }
        }
        #endregion
    }
}
