using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes.ViewModel
{
    /// <summary>
    /// One transfer run of the transfer dialog: the songs selected in a library, or music files
    /// from the disk, copied into a library, a folder or the iTunes library. The trial limits are
    /// checked before a run starts and counted when it ends. The run itself goes on a
    /// BackgroundWorker, so TransferCompleted arrives on the thread that started it.
    /// </summary>
    public class TransferDialogViewModel : BindableBase
    {
        private enum PreparationError
        {
            None,
            NoSource,
            NoTarget,
            BatchLimit,
            DailyLimit
        }

        /// <summary>
        /// The per-song results of the last run, read by the result page and its retry.
        /// </summary>
        public TransferResultSongs _transferSongsState;

        private PhonTunesMusicTransferController _controller;
        private LibraryDataModel _sourceLibrary;
        private LibraryDataModel _targetLibrary;
        private List<MEDIASONG> _sourceSongs;
        private bool _isLocalFolderSource;
        private CurrentAction _currentAction;
        private BackgroundWorker _transferWorker;
        private bool _cancelRequested;
        private bool _isBatchTransfer;
        // Native code calls it while a run copies, so it is kept referenced here.
        private UILogicFunctionsMapping.IOSCopyFileProgress _progressCallback;

        private string _windowTitle;
        private TransferOrientation _orientation;
        private ulong _destinationPlaylistId;
        private DeviceViewModel _targetMobileDevice;
        private bool _canChooseTarget = true;
        private bool _canChoosePlaylist;
        private bool _isTransferring;
        private int _transferPercentage;
        private string _transferringMusicName;
        private string _transferProgressHint;
        private PreparationError _preparationError;
        private bool _showTrialIntroduction;
        private string _transferResultDescription;

        public event EventHandler<TransferCompletedEventArgs> TransferCompleted;

        /// <summary>
        /// The source is a library whose selected songs are transferred, or null for music files
        /// from the disk (PrepareLocalFolderSourceTransfer).
        /// </summary>
        public TransferDialogViewModel(LibraryDataModel sourceLibrary)
        {
            _sourceLibrary = sourceLibrary;
            _controller = PhonTunesMusicTransferController.GetController();
            _sourceSongs = new List<MEDIASONG>();
            _transferSongsState = new TransferResultSongs();
            _currentAction = new CurrentAction { ActionType = ActionType.Start, ActionName = "Start" };
            _progressCallback = OnTransferProgress;
        }

        #region Transfer settings

        public string WindowTitle
        {
            get { return _windowTitle; }
            set { SetProperty(ref _windowTitle, value, "WindowTitle"); }
        }

        public TransferOrientation Orientation
        {
            get { return _orientation; }
            set { SetProperty(ref _orientation, value, "Orientation"); }
        }

        public LibraryDataModel SourceLibrary
        {
            get { return _sourceLibrary; }
        }

        /// <summary>
        /// The library the songs go to; TargetLibrary and DestinationLibrary read the same value.
        /// </summary>
        public LibraryDataModel TargetDevice
        {
            get { return _targetLibrary; }
            set
            {
                if (SetProperty(ref _targetLibrary, value, "TargetDevice"))
                {
                    OnPropertyChanged("TargetLibrary");
                    OnPropertyChanged("TargetAvailableStorage");
                }
            }
        }

        public LibraryDataModel TargetLibrary
        {
            get { return _targetLibrary; }
        }

        public LibraryDataModel DestinationLibrary
        {
            get { return _targetLibrary; }
        }

        /// <summary>
        /// The playlist of the target the songs are added to; 0 for none.
        /// </summary>
        public ulong DestinationPlaylistId
        {
            get { return _destinationPlaylistId; }
            set { SetProperty(ref _destinationPlaylistId, value, "DestinationPlaylistId"); }
        }

        public List<DeviceViewModel> TargetMobileDevices { get; set; }

        /// <summary>
        /// Choosing another phone makes its first library the target.
        /// </summary>
        public DeviceViewModel TargetMobileDevice
        {
            get { return _targetMobileDevice; }
            set
            {
                if (SetProperty(ref _targetMobileDevice, value, "TargetMobileDevice") && value != null && value.LibrariesViewModel.Count > 0)
                {
                    TargetDevice = value.LibrariesViewModel.First().LibraryData;
                    DestinationPlaylistId = 0;
                }
            }
        }

        public bool IsTransferBetweenMobileDevices { get; set; }

        public bool CanChooseTarget
        {
            get { return _canChooseTarget; }
            set { SetProperty(ref _canChooseTarget, value, "CanChooseTarget"); }
        }

        public bool CanChoosePlaylist
        {
            get { return _canChoosePlaylist; }
            set { SetProperty(ref _canChoosePlaylist, value, "CanChoosePlaylist"); }
        }

        /// <summary>
        /// The folder the music files come from, when the source is files from the disk.
        /// </summary>
        public string LocalFolderSourcePath { get; set; }

        public string SourceName
        {
            get { return _sourceLibrary != null ? _sourceLibrary.Name : LocalFolderSourcePath; }
        }

        /// <summary>
        /// Free space of the target, in bytes.
        /// </summary>
        public ulong TargetAvailableStorage
        {
            get
            {
                if (_targetLibrary == null || _targetLibrary.LibraryType == LibraryType.Simulated)
                {
                    return 0;
                }
                ulong usedSpace;
                ulong totalSpace = _controller.GetDeviceAvailableStorage(_targetLibrary.DeviceId, _targetLibrary.LibraryType, out usedSpace);
                return totalSpace - usedSpace;
            }
        }

        #endregion

        #region Preparation

        /// <summary>
        /// Takes the songs selected in the source library, in the library's or any of its
        /// playlists' selections.
        /// </summary>
        public void PrepareTransfer()
        {
            _isLocalFolderSource = false;
            _sourceSongs.Clear();
            if (_sourceLibrary != null)
            {
                IEnumerable<ulong> selectedIds = _sourceLibrary.SelectedMusicId
                    .Concat(_sourceLibrary.Playlists.SelectMany(p => p.SelectedMusicIdList)).Distinct();
                foreach (ulong id in selectedIds)
                {
                    MEDIASONG song = _controller.GetCachedMediaSong(_sourceLibrary.DeviceId, _sourceLibrary.LibraryType, id);
                    if (song != null)
                    {
                        _sourceSongs.Add(song);
                    }
                }
            }
            OnSourcePrepared();
        }

        /// <summary>
        /// Takes music files from the disk as the source.
        /// </summary>
        public void PrepareLocalFolderSourceTransfer(List<string> files)
        {
            Orientation = TransferOrientation.FromLocal;
            _isLocalFolderSource = true;
            _sourceSongs.Clear();
            foreach (string file in files)
            {
                _sourceSongs.Add(new MEDIASONG
                {
                    strName = Path.GetFileNameWithoutExtension(file),
                    strFile = file,
                    iFileSize = File.Exists(file) ? (ulong)new FileInfo(file).Length : 0
                });
            }
            OnSourcePrepared();
        }

        /// <summary>
        /// Makes the folder the target of an export; false when it can't be used.
        /// </summary>
        public bool PrepareTransferToComputer(string folder)
        {
            IntPtr folderLibrary = UILogicFunctionsMapping.IOSDeviceNewLibraryOfPath(folder);
            if (folderLibrary == IntPtr.Zero)
            {
                return false;
            }
            UILogicFunctionsMapping.IOSDeviceDeleteLibrary(folderLibrary);

            TargetDevice = new LibraryDataModel(folder, LibraryType.Simulated) { Id = folder, Name = folder };
            DestinationPlaylistId = 0;
            return true;
        }

        /// <summary>
        /// Checks that there is something to transfer, somewhere to put it, and that the trial
        /// allows it; the Start action is allowed only then.
        /// </summary>
        public void ValidateTransferRequest()
        {
            PreparationError error = PreparationError.None;
            if (_sourceSongs.Count == 0)
            {
                error = PreparationError.NoSource;
            }
            else if (_targetLibrary == null)
            {
                error = PreparationError.NoTarget;
            }
            else if (!VersionFunctionController.IsPurchasedVersion)
            {
                VersionFunctionController versionController = VersionFunctionController.GetController();
                // While the trial's batch allowance can still take a song, a transfer may take less
                // than what is left of it; after that, a few songs at a time and a few times a day.
                _isBatchTransfer = VersionFunctionController.BatchOperationAllowed(1);
                if (_isBatchTransfer && !VersionFunctionController.BatchOperationAllowed(_sourceSongs.Count))
                {
                    error = PreparationError.BatchLimit;
                }
                else if (!_isBatchTransfer && (!VersionFunctionController.SingleFileOperationAllowed()
                    || _sourceSongs.Count > versionController.MaxFileCountPerTime))
                {
                    error = PreparationError.DailyLimit;
                }
            }

            _preparationError = error;
            _currentAction.ActionAllowed = error == PreparationError.None;
            OnPropertyChanged("HasPreparationError");
            OnPropertyChanged("PreparationErrorMessage");
            OnPropertyChanged("IsBatchLimitReached");
            OnPropertyChanged("IsDailyLimitReached");
        }

        public bool HasPreparationError
        {
            get { return _preparationError != PreparationError.None; }
        }

        public string PreparationErrorMessage
        {
            get
            {
                VersionFunctionController versionController = VersionFunctionController.GetController();
                switch (_preparationError)
                {
                    case PreparationError.NoSource:
                        return App.GetResourceForKey("Error_Invalid_Transfer_Source");
                    case PreparationError.NoTarget:
                        return App.GetResourceForKey("Error_Invalid_Transfer_Target");
                    case PreparationError.BatchLimit:
                        return string.Format(App.GetResourceForKey("ProFunction_Batch_Limitation"), versionController.MaxBatchTransferCount);
                    case PreparationError.DailyLimit:
                        return string.Format(App.GetResourceForKey("ProFunction_File_Limitation"), versionController.MaxFileCountPerTime);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The trial's batch allowance is not more than the songs chosen.
        /// </summary>
        public bool IsBatchLimitReached
        {
            get { return _preparationError == PreparationError.BatchLimit; }
        }

        /// <summary>
        /// The trial allows no more transfers today, or fewer songs at a time than chosen.
        /// </summary>
        public bool IsDailyLimitReached
        {
            get { return _preparationError == PreparationError.DailyLimit; }
        }

        /// <summary>
        /// A trial copy's first transfer of the day shows what the trial allows.
        /// </summary>
        public bool ShowTrialIntroduction
        {
            get { return _showTrialIntroduction; }
            private set { SetProperty(ref _showTrialIntroduction, value, "ShowTrialIntroduction"); }
        }

        /// <summary>
        /// How many songs are chosen, and their size.
        /// </summary>
        public string Statistic
        {
            get
            {
                string sizeUnit = string.Empty;
                decimal totalSize = _sourceSongs.Sum(s => (decimal)s.iFileSize);
                double size = UtilityHelper.CalculateFileSizeAndUnit((ulong)totalSize, ref sizeUnit);
                return string.Format(App.GetResourceForKey("Library_Selection_Statistic"), _sourceSongs.Count, size.ToString("N2"), sizeUnit);
            }
        }

        private void OnSourcePrepared()
        {
            OnPropertyChanged("Statistic");
            if (!VersionFunctionController.IsPurchasedVersion)
            {
                // Reading IsFirstClickOfDay uses up the day's first action, so it is read once.
                ShowTrialIntroduction = VersionFunctionController.IsFirstClickOfDay;
            }
            ValidateTransferRequest();
        }

        #endregion

        #region Transfer

        public CurrentAction CurrentAction
        {
            get { return _currentAction; }
        }

        public bool IsTransferring
        {
            get { return _isTransferring; }
            private set { SetProperty(ref _isTransferring, value, "IsTransferring"); }
        }

        public int TransferPercentage
        {
            get { return _transferPercentage; }
            set { SetProperty(ref _transferPercentage, value, "TransferPercentage"); }
        }

        /// <summary>
        /// The song being copied.
        /// </summary>
        public string TransferringMusicName
        {
            get { return _transferringMusicName; }
            private set { SetProperty(ref _transferringMusicName, value, "TransferringMusicName"); }
        }

        /// <summary>
        /// How far the run is, as "copied of total".
        /// </summary>
        public string TransferProgressHint
        {
            get { return _transferProgressHint; }
            private set { SetProperty(ref _transferProgressHint, value, "TransferProgressHint"); }
        }

        /// <summary>
        /// The songs transferred by every run of this dialog.
        /// </summary>
        public int TransferredMusicCount { get; private set; }

        public string TransferResultDescription
        {
            get { return _transferResultDescription; }
            private set { SetProperty(ref _transferResultDescription, value, "TransferResultDescription"); }
        }

        /// <summary>
        /// Starts a run of the chosen songs. Nothing starts while the request is not valid.
        /// </summary>
        public void StartTransfering()
        {
            ValidateTransferRequest();
            if (!_currentAction.ActionAllowed || IsTransferring)
            {
                return;
            }

            _cancelRequested = false;
            IsTransferring = true;
            TransferPercentage = 0;
            _currentAction.ActionType = ActionType.Cancel;
            _currentAction.ActionName = "Cancel";
            _transferSongsState._listData.Clear();

            _transferWorker = new BackgroundWorker();
            _transferWorker.DoWork += (s, e) => e.Result = _targetLibrary.LibraryType == LibraryType.LocaliTunes ? TransferToITunes() : ImportIntoTarget();
            _transferWorker.RunWorkerCompleted += OnTransferWorkerCompleted;
            _transferWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The songs not copied yet are left; the run then ends as usual.
        /// </summary>
        public void CancelTransferProgress()
        {
            _cancelRequested = true;
        }

        /// <summary>
        /// Keeps only the songs checked on the result page, for a retry.
        /// </summary>
        public void ClearNotCheckItem(TransferResultSongs checkedSongs)
        {
            _sourceSongs.RemoveAll(s => _isLocalFolderSource ? !checkedSongs.IsFileExist(s.strFile) : !checkedSongs.IsItemExist(s.dbID));
        }

        /// <summary>
        /// The native import: each song queued, copied by the flush, and its result read back.
        /// </summary>
        private uint ImportIntoTarget()
        {
            bool isFolderTarget = _targetLibrary.LibraryType == LibraryType.Simulated;
            IntPtr target = isFolderTarget
                ? UILogicFunctionsMapping.IOSDeviceNewLibraryOfPath(_targetLibrary.DeviceId)
                : _controller.GetLibraryPtr(_targetLibrary.DeviceId, _targetLibrary.LibraryType);
            IntPtr source = _sourceLibrary == null ? IntPtr.Zero : _controller.GetLibraryPtr(_sourceLibrary.DeviceId, _sourceLibrary.LibraryType);

            UILogicFunctionsMapping.IOSDeviceImportBegin(target, _progressCallback, IntPtr.Zero, _destinationPlaylistId);
            foreach (MEDIASONG song in _sourceSongs)
            {
                if (_isLocalFolderSource)
                {
                    UILogicFunctionsMapping.IOSDeviceImportAddSongPath(target, song.strFile);
                }
                else
                {
                    IntPtr songPtr = Marshal.AllocHGlobal(Marshal.SizeOf(song));
                    Marshal.StructureToPtr(song, songPtr, false);
                    UILogicFunctionsMapping.IOSDeviceImportSong(target, source, _destinationPlaylistId, songPtr);
                    Marshal.FreeHGlobal(songPtr);
                }
            }
            uint result = UILogicFunctionsMapping.IOSDeviceImportFlush(target);
            _transferSongsState.InitData(target);
            UILogicFunctionsMapping.IOSDeviceImportEnd(target);

            if (isFolderTarget)
            {
                UILogicFunctionsMapping.IOSDeviceDeleteLibrary(target);
            }
            return result;
        }

        /// <summary>
        /// The iTunes library takes the songs one by one; a song it already holds counts as
        /// transferred.
        /// </summary>
        private uint TransferToITunes()
        {
            const uint alreadyInLibrary = 0x16;
            IntPtr iTunes = IntPtr.Zero;
            uint result = UILogicFunctionsMapping.InitItunesLibrary(ref iTunes);
            if (result != 0)
            {
                return result;
            }
            UILogicFunctionsMapping.ItunesLoad(iTunes);

            for (int i = 0; i < _sourceSongs.Count; i++)
            {
                MEDIASONG song = _sourceSongs[i];
                IntPtr songPtr = Marshal.AllocHGlobal(Marshal.SizeOf(song));
                Marshal.StructureToPtr(song, songPtr, false);
                uint songResult;
                if (_cancelRequested)
                {
                    songResult = (uint)MediaTransferStatus.Cancelled;
                }
                else if (_isLocalFolderSource && UILogicFunctionsMapping.MusicFileGetInfo(song.strFile, songPtr) != 0)
                {
                    songResult = (uint)MediaTransferStatus.NotFound;
                }
                else
                {
                    UInt32 trackId = 0, isAllMatch = 0;
                    songResult = UILogicFunctionsMapping.ItunesFindTrack(iTunes, songPtr, ref trackId, ref isAllMatch)
                        ? alreadyInLibrary
                        : UILogicFunctionsMapping.ItunesAddTrack(iTunes, songPtr, ref trackId);
                    if (TransferResultItem.IsResultSuccesss(songResult) && _destinationPlaylistId != 0)
                    {
                        UILogicFunctionsMapping.ItunesAddPlayListItem(iTunes, _destinationPlaylistId, trackId);
                    }
                }
                Marshal.FreeHGlobal(songPtr);

                song.iTransferResult = songResult;
                _transferSongsState._listData.Add(song);
                if (!TransferResultItem.IsResultSuccesss(songResult))
                {
                    result = songResult;
                }
                ReportProgress((uint)((i + 1) * 100 / _sourceSongs.Count), (uint)(i + 1), song.strName);
            }
            UILogicFunctionsMapping.ItunesFlushChange(iTunes);
            return result;
        }

        private uint OnTransferProgress(IntPtr progress, IntPtr userContext)
        {
            TransferMusicProgressChangedEventArgs args = new TransferMusicProgressChangedEventArgs(0, progress);
            ReportProgress(args.Percentage, args.CurrentFileIndex, args.MusicName);
            return _cancelRequested ? 1u : 0u;
        }

        private void ReportProgress(uint percentage, uint copiedFiles, string musicName)
        {
            TransferPercentage = (int)percentage;
            TransferringMusicName = musicName;
            TransferProgressHint = string.Format("{0} / {1}", copiedFiles, _sourceSongs.Count);
        }

        /// <summary>
        /// Counts the run against the trial, and raises TransferCompleted.
        /// </summary>
        private void OnTransferWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            uint resultCode = e.Error == null ? (uint)e.Result : uint.MaxValue;
            int totalCount = _sourceSongs.Count;
            int succeededCount = _transferSongsState._listData.Count(s => TransferResultItem.IsResultSuccesss(s.iTransferResult));
            TransferredMusicCount += succeededCount;

            if (!VersionFunctionController.IsPurchasedVersion && succeededCount > 0)
            {
                VersionFunctionController versionController = VersionFunctionController.GetController();
                if (_isBatchTransfer)
                {
                    versionController.SubstractBatchOperationFileCount(succeededCount);
                }
                else
                {
                    versionController.SubStractOperationPerDay(1);
                }
            }

            TransferResult result = succeededCount == totalCount && resultCode == 0 ? TransferResult.AllSucceed
                : succeededCount > 0 ? TransferResult.PartlySucceed : TransferResult.Failed;
            TransferResultDescription = string.Format("{0} of {1} songs transferred.", succeededCount, totalCount);
            TransferPercentage = 100;
            IsTransferring = false;
            _currentAction.ActionType = ActionType.Ok;
            _currentAction.ActionName = "OK";

            if (TransferCompleted != null)
            {
                TransferCompleted(this, new TransferCompletedEventArgs(result, resultCode, succeededCount, totalCount));
            }
        }

        #endregion
    }
}
