/*
 * Drives a folder-transfer test window over a selected source library. The constructor binds the
 * window to TestTransferToFolderViewModel, writes a summary of the selection and builds a transfer
 * model oriented toward the computer, preparing it once. Choosing a folder then prepares the
 * transfer to that path and turns on CanStart only when a destination library results. Starting
 * disables the window until the completion event reports the succeeded count and re-enables it.
 * The calls must come in that order: constructor, folder selection, start.
 */
using System;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Forms;

using DrateVan.PhonTunes;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes.Test
{
    /// <summary>
    /// Interaction logic for TransferToFolderTestWindow.xaml
    /// </summary>
    public partial class TransferToFolderTestWindow : Window
    {
        #region Fields
        TestTransferToFolderViewModel _viewModel;
        TransferDialogViewModel _transferViewModel;
        #endregion

        public TransferToFolderTestWindow(TestTransferToFolderViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            this.DataContext = _viewModel;

            // Playlists are counted when they hold at least one selected song, not when the
            // playlist itself is selected; with 3 selected songs spread over 2 playlists in a
            // library named "Home", this reads "Library is Home, 3 Songs and 2 Playlists."
            _viewModel.SourceStatistic =
                string.Format("Library is {0}, {1} Songs and {2} Playlists.",
                _viewModel.SourceLibraryData.Name,
                _viewModel.SourceLibraryData.LibrarySongs.Count(s => s.IsSelected),
                _viewModel.SourceLibraryData.Playlists.Count(p => p.Songs.Any(s => s.IsSelected))
                );

            // Orientation is set before PrepareTransfer runs; the destination folder is only
            // supplied later, when SelectFolderButton_Click calls PrepareTransferToComputer.
            _transferViewModel = new TransferDialogViewModel(_viewModel.SourceLibraryData);
            _transferViewModel.Orientation = TransferOrientation.ToComputer;
            _transferViewModel.PrepareTransfer();
        }

        /// <summary>
        /// Shows a folder picker rooted at the desktop and, for a non-empty chosen path, prepares
        /// the transfer to it and reports whether a destination library came out.
        /// </summary>
        private void SelectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            // Set the root folder.
            fBrowserDialog.RootFolder = Environment.SpecialFolder.DesktopDirectory;

            // Show the folder select dialog
            fBrowserDialog.ShowDialog();

            // User selected some folder.
            if (!string.IsNullOrEmpty(fBrowserDialog.SelectedPath))
            {
                // Success is judged solely from a non-empty SelectedPath; the dialog's return
                // value is not read.
                _transferViewModel.PrepareTransferToComputer(fBrowserDialog.SelectedPath);
                _viewModel.SelectedFolderPath = fBrowserDialog.SelectedPath;
                
                // DestinationLibrary being non-null is the only success signal read here; when it
                // is null, CanStart becomes false and the start step stays unavailable.
                _viewModel.SimulatedDeviceInfo = _transferViewModel.DestinationLibrary!=null ? "Simulate succeed" : "Simulate failed";
                _viewModel.CanStart = _transferViewModel.DestinationLibrary != null;
            }
            fBrowserDialog.Dispose();
        }

        private void StartTransferButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler is removed before it is added, so each transfer shows one completion
            // message.
            _transferViewModel.TransferCompleted -=
                new EventHandler<TransferCompletedEventArgs>(_transferViewModel_TransferCompleted);
            _transferViewModel.TransferCompleted +=
                new EventHandler<TransferCompletedEventArgs>(_transferViewModel_TransferCompleted);

            // Only _transferViewModel_TransferCompleted re-enables the window, so the window stays
            // disabled until that event fires.
            this.IsEnabled = false;
            // CanStart is set true only in SelectFolderButton_Click, so another run needs a new
            // folder selection first.
            _viewModel.CanStart = false;
            _transferViewModel.StartTransfering();
        }

        /// <summary>
        /// Shows how many files succeeded and re-enables the window; CanStart is left false here.
        /// </summary>
        void _transferViewModel_TransferCompleted(object sender, TransferCompletedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                string.Format("Transfer finished, {0} files Transferred.", e.SucceededCount));
            this.IsEnabled = true;
        }
    }

    /// <summary>
    /// Holds the texts and flags the test window binds to, and reads the library data from the
    /// source library view model it is given.
    /// </summary>
    public class TestTransferToFolderViewModel : BindableBase
    {
        #region Fields
        string _sourceStatistic;
        string _selectedFolderPath;
        string _simulatedDeviceInfo;
        /// <summary>
        /// Starts false so nothing can be started before a folder yields a destination library.
        /// </summary>
        bool _canStart = false;

        /// <summary>
        /// SourceLibraryData reads LibraryData from this object on every access rather than caching
        /// it.
        /// </summary>
        PhonTunesLibraryViewModel _sourceLib;
        #endregion

        public TestTransferToFolderViewModel(PhonTunesLibraryViewModel sourceLibrary)
        {
            _sourceLib = sourceLibrary;
        }

        #region Public Props
        public string SourceStatistic
        {
            get { return _sourceStatistic; }
            set
            {
                // The property name is passed as a string, so renaming a property means updating
                // this literal or bindings stop being notified.
                SetProperty(ref _sourceStatistic, value, "SourceStatistic");
            }
        }

        public bool CanStart
        {
            get{return _canStart;}
            set
            {
                SetProperty(ref _canStart, value, "CanStart");
            }
        }

        public LibraryDataModel SourceLibraryData { get { return _sourceLib.LibraryData; } }

        public string SelectedFolderPath
        {
            get { return _selectedFolderPath; }
            set
            {
                // SetProperty's result gates the hook, so assigning the same path again does not
                // call OnSelectedFolderChanged.
                if (SetProperty(ref _selectedFolderPath, value, "SelectedFolderPath"))
                {
                    OnSelectedFolderChanged();
                }
            }
        }

        public string SimulatedDeviceInfo
        {
            get { return _simulatedDeviceInfo; }
            set
            {
                SetProperty(ref _simulatedDeviceInfo, value, "SimulatedDeviceInfo");
            }
        }
        #endregion

        void OnSelectedFolderChanged()
        {

        }

    }
}
