/*
 * View model for the transfer test window. It holds a fixed source device, a list of target
 * devices, and the target device, library and playlist that the user picks. The choices form a
 * chain: setting the device clears the library, clearing the library clears the playlist, and a
 * playlist change works out CanStart. For example, picking a new device when a library and
 * playlist were set leaves both null and CanStart false. SourceStatus is a summary built once in
 * the constructor and never updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.Common;
using System.Windows;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.Test
{
    public class TransferTestViewModel : BindableBase
    {
        //源设备（不可变）
        private DeviceViewModel _sourceDevice;
        //目的设备列表（不可变）
        private ObservableCollection<DeviceViewModel> _targetDevices;
        //当前选中的目的设备
        private DeviceViewModel _targetDevice;
        //目的设备/库（用户选定）
        private PhonTunesLibraryViewModel _selectedLibrary;
        //目的歌单（用户选定）
        private PlayListDataModel _selectedPlaylist;
        //统计信息（每次转移后更新）
        private string _statistic;

        private string _sourceStatus;
        /// <summary>
        /// Starts false, so the start button stays disabled until a valid library and playlist are
        /// both chosen.
        /// </summary>
        private bool _canStart = false;

        public TransferTestViewModel(DeviceViewModel sourceDevice, IEnumerable<DeviceViewModel> targetDevices)
        {
            _sourceDevice = sourceDevice;
            // For example: "Selected source is X,Selected lib is Y, Seleted playlist is None, 3
            // songs selected". The count is taken from the library's song view, not from the
            // playlist.
            SourceStatus = string.Format("Selected source is {0},Selected lib is {1}, Seleted playlist is {2}, {3} songs selected",
                sourceDevice.Name, sourceDevice.SelectedLibrary.Name, sourceDevice.SelectedLibrary.SelectedPlaylist != null ? sourceDevice.SelectedLibrary.SelectedPlaylist.PlayListName : "None",
                (from s in sourceDevice.SelectedLibrary.SongsViewModel where s.IsSelected select s).Count());
            // Copies the given sequence into a new collection, so later changes to the caller's
            // sequence are not reflected here.
            _targetDevices = new ObservableCollection<DeviceViewModel>(targetDevices);
        }

        public DeviceViewModel SourceDevice { get { return _sourceDevice; } }

        public ObservableCollection<DeviceViewModel> TargetDevices
        {
            get { return _targetDevices; }
            set { SetProperty(ref _targetDevices, value, "TargetDevices"); }
        }
        public DeviceViewModel TargetDevice
        {
            get { return _targetDevice; }
            // The change handlers run only when SetProperty reports a change, so setting an
            // unchanged value does not start the chain of resets.
            set { if (SetProperty(ref _targetDevice, value, "TargetDevice")) OnTargetDeviceChanged(); }
        }

        public PhonTunesLibraryViewModel SelectedLibrary
        {
            get { return _selectedLibrary; }
            set { if (SetProperty(ref _selectedLibrary, value, "SelectedLibrary")) OnSelectedLibraryChanged(); }
        }

        public PlayListDataModel SelectedPlaylist
        {
            get { return _selectedPlaylist; }
            set { if (SetProperty(ref _selectedPlaylist, value, "SelectedPlaylist")) OnSelectedPlaylistChanged(); }
        }

        public string Statistic
        {
            get { return _statistic; }
            set { SetProperty(ref _statistic, value, "Statistic"); }
        }

        public bool CanStart
        {
            get { return _canStart; }
            set { SetProperty(ref _canStart, value, "CanStart"); }
        }

        public string SourceStatus
        {
            get { return _sourceStatus; }
            set { SetProperty(ref _sourceStatus, value, "SourceStatus"); }
        }

        private void OnSelectedLibraryChanged()
        {
            SelectedPlaylist = null;
        }

        private void OnTargetDeviceChanged()
        {
            SelectedLibrary = null;

        }

        /// <summary>
        /// Rejects a target playlist equal to the source playlist; otherwise the button is enabled
        /// only while a target library and playlist are chosen.
        /// </summary>
        private void OnSelectedPlaylistChanged()
        {
            // The same-playlist check only runs when the source has a playlist selected; without
            // one, any target playlist is accepted.
            if (SourceDevice.SelectedLibrary.SelectedPlaylist != null)
                if (object.Equals(SelectedPlaylist, SourceDevice.SelectedLibrary.SelectedPlaylist))
                {
                    MessageBox.Show("Invalid target playlist, target playlist must be different from source playlist");
                    CanStart = false;
                    return;
                }
            // Clearing the playlist through the library or device cascade also lands here and
            // disables the button until a playlist is chosen again.
            CanStart = SelectedLibrary != null && SelectedPlaylist != null;
        }
    }
}
