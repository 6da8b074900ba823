/*
 * Presents one device for binding and decides when it is ready. LoadLibrarys gets the device's
 * libraries from the transfer controller and wraps each one in a library view model. It hooks that
 * model's load events, starts loading its songs, and then queues the add to LibrariesViewModel on
 * the UI dispatcher, leaving out simulated libraries. Playlist-load callbacks mark the device as
 * prepared once every added library has finished, and that change fetches the storage text and
 * raises DeviceViewModelPrepared. Music-load callbacks refresh the empty-folder cover and the
 * storage notifications.
 */
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
namespace DrateVan.PhonTunes.ViewModel
{
    public class DeviceViewModel : BindableBase
    {
        PhonTunesDeviceDataModel _deviceDataModel;

        PhonTunesLibraryViewModel _selectedLibrary;
        public event EventHandler DeviceViewModelPrepared;
        public DeviceViewModel(PhonTunesDeviceDataModel dataModel)
        {
            _deviceDataModel = dataModel;
            dataModel.View = this;
            LibrariesViewModel = new ObservableCollection<PhonTunesLibraryViewModel>();
        }

        bool _isDevicePrepared;
        string _avalableStorage;
        /// <summary>
        /// Filled on the UI dispatcher by LoadLibrarys.
        /// </summary>
        public ObservableCollection<PhonTunesLibraryViewModel> LibrariesViewModel { get; private set; }
        public PhonTunesLibraryViewModel SelectedLibrary
        {

            get
            {
                return _selectedLibrary;
            }
            set
            {
                // The dependent notifications go out only when SetProperty reports a change.
                // ShowNoMusicCover depends on both the selected library's type and its song count.
                if (SetProperty(ref _selectedLibrary, value, "SelectedLibrary"))
                {
                    HasLibrarySelected = _selectedLibrary != null;
                    OnPropertyChanged("ShowNoMusicCover");
                }
            }
        }
        public void LoadLibrarys()
        {
            List<LibraryDataModel> libs = PhonTunesMusicTransferController.GetController().GetLibraries(_deviceDataModel.DeviceId);

            if (libs != null)
            {
                foreach (LibraryDataModel lib in libs)
                {
                    var libVM = new PhonTunesLibraryViewModel(lib);
                    libVM.Owner = _deviceDataModel;
                    // The handlers are attached before LoadLibrarySongs starts, so a load that
                    // reports back right away still reaches this view model.
                    libVM.LibraryMusicLoaded += OnLibraryViewModelMusicLoaded;
                    libVM.LibraryPlaylistsLoaded += OnLibraryViewModelPlaylistsLoaded;
                    libVM.LoadLibrarySongs();
                    // The add is queued on the UI thread, so a library may already be loading
                    // before it appears in LibrariesViewModel. Simulated libraries still load and
                    // raise events but are never added.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                            {
                                if (libVM.LibraryType!=LibraryType.Simulated)
                                {
                                    LibrariesViewModel.Add(libVM);
                                }
                            }));

                }
            }
        }

        void OnLibraryViewModelPlaylistsLoaded(object sender, EventArgs e)
        {
            // Checked against the libraries added so far; with none added yet the device is not
            // prepared.
            if (LibrariesViewModel.Count > 0 && LibrariesViewModel.All(vm => (!vm.LoadingPlaylists && !vm.IsRefrehing)))
            {
                // A later callback that finds the same state raises DeviceViewModelPrepared again.
                IsDevicePrepared = true;
                if (DeviceViewModelPrepared != null)
                {
                    this.DeviceViewModelPrepared(this, new EventArgs());
                }
            }
        }

        void OnLibraryViewModelMusicLoaded(object sender, EventArgs e)
        {
            var viewModel = sender as PhonTunesLibraryViewModel;
            // Only a local folder can show the empty cover, so a finished load there may change
            // ShowNoMusicCover.
            if (viewModel.LibraryType==LibraryType.LocalFolder)
            {
                OnPropertyChanged("ShowNoMusicCover");
            }
            // Only device-side libraries affect storage. This notice makes bindings re-read the
            // stored string, which is rebuilt only when IsDevicePrepared turns true.
            if (viewModel.LibraryType!=LibraryType.LocaliTunes &&
                viewModel.LibraryType!=LibraryType.LocalFolder&&
                viewModel.LibraryType!=LibraryType.LocalFavorite)
            {
                OnPropertyChanged("AvailableStorage");
            }
        }

        public string Name
        {
            get
            {
                return _deviceDataModel.Name;
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return _deviceDataModel.DeviceType;
            }
        }
        public DeviceModelType DeviceModelType
        {
            get
            {
                return _deviceDataModel.DeviceModelType;
            }
        }

        public bool IsDevicePrepared
        {
            get { return _isDevicePrepared; }
            set
            {
                if (SetProperty(ref _isDevicePrepared, value, "IsDevicePrepared"))
                {
                    // Storage is read on the change to true.
                    if (_isDevicePrepared)
                    {
                        AvailableStorage = GetDeviceAvailableStorage();
                    }

                }
            }
        }
        public PhonTunesDeviceDataModel DeviceDataModel
        {
            get
            {
                return _deviceDataModel;
            }
        }

        public string AvailableStorage
        {
            get
            {
                return _avalableStorage;
            }
            set
            {
                SetProperty(ref _avalableStorage, value, "AvailableStorage");
            }
        }

        string GetDeviceAvailableStorage()
        {
            ulong usedSpace = 0;
            // Uses the first library's type when nothing is selected; the device is prepared only
            // once LibrariesViewModel holds a library.
            ulong totalSpace = PhonTunesMusicTransferController.GetController().GetDeviceAvailableStorage(DeviceDataModel.DeviceId,
                SelectedLibrary == null ? LibrariesViewModel.First().LibraryType : SelectedLibrary.LibraryType, out usedSpace);
            string totalSpaceUnit = string.Empty;
            string usedSpaceUnit = string.Empty;
            // The helper scales the byte count and writes its unit through ref. Used and total are
            // scaled separately, so they can end up with different units.
            double convertedTotalSpace = UtilityHelper.CalculateFileSizeAndUnit(totalSpace, ref totalSpaceUnit);
            double convertedUsedSpace = UtilityHelper.CalculateFileSizeAndUnit(usedSpace, ref usedSpaceUnit);
            // The resource format takes the used value, used unit, total value and total unit in
            // that order. N2 gives two decimals with group separators; for example, 1234.5 becomes
            // 1,234.50 under an en-US culture.
            return string.Format(App.GetResourceForKey("Device_Storage_Statistic"), convertedUsedSpace.ToString("N2")
                , usedSpaceUnit, convertedTotalSpace.ToString("N2"), totalSpaceUnit);
        }


        bool _hasLibrarySelected;

        public bool HasLibrarySelected
        {
            get { return _hasLibrarySelected; }
            set
            {
                SetProperty(ref _hasLibrarySelected, value, "HasLibrarySelected");
            }
        }

        public bool ShowNoMusicCover
        {
            get
            {
                // False with no selection, and true only for a selected local-folder library whose
                // song list is empty.
                return SelectedLibrary != null ? SelectedLibrary.LibraryType == LibraryType.LocalFolder &&
                    SelectedLibrary.SongsViewModel.Count == 0 : false;
            }
        }
    }
}
