/*
 * Keeps the connected devices in one shared container, which the native device-change callback
 * fills and empties, and turns the native song and playlist structures into data models.
 * InitTransferContext must run first so that devices become known. Every other method looks up a
 * device or library pointer by device id and library type and passes it to a native call. Reads go
 * through ReadNative, which marshals one structure per call. Lists are read by index up to a count
 * or until a read fails, and song and playlist reads also fill the library's caches, which
 * CleanUpCache empties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.player;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// The bridge between the native device layer and the data models: it follows the devices
    /// that come and go, and reads and changes their libraries, playlists, songs and favourites.
    /// Native calls return 0 for success; the other codes are handed back to the callers.
    /// </summary>
    public class PhonTunesMusicTransferController
    {
        /// <summary>
        /// Created on first use by GetController and then shared by every caller.
        /// </summary>
        private static PhonTunesMusicTransferController _instance;

        /// <summary>
        /// Maps device id to device info with its libraries; entries are added and removed only in
        /// OnDeviceChanged, while the other methods look up into it and fill or clear the caches of
        /// its libraries.
        /// </summary>
        private PTMusicDeviceContainer _devices;
        /// <summary>
        /// Handle from InitDeviceCommImp; IntPtr.Zero before InitTransferContext and again after
        /// UnloadTransferContext.
        /// </summary>
        private IntPtr _deviceComm;

        // Native code calls these for as long as the transfer context is loaded, so they are
        // kept referenced here.
        private UILogicFunctionsMapping.IOSiTuesRunningCallback _iTunesRunningCallback;
        private UILogicFunctionsMapping.IOSDeviceChangedCallback _deviceChangedCallback;

        /// <summary>
        /// Raised when a device (the computer is one too) connects or goes away, on the thread
        /// the native layer reports it from.
        /// </summary>
        public event EventHandler<IOSDeviceConnectionStateChangedEventArgs> DeviceStateChanged;

        /// <summary>
        /// Private so that instances come only from GetController.
        /// </summary>
        private PhonTunesMusicTransferController()
        {
            _devices = new PTMusicDeviceContainer();
        }

        /// <summary>
        /// Get controller singleton.
        /// </summary>
        public static PhonTunesMusicTransferController GetController()
        {
            if (_instance == null)
            {
                _instance = new PhonTunesMusicTransferController();
            }

            return _instance;
        }

        #region Transfer context

        /// <summary>
        /// Starts the device layer; every device already there, and each one that connects later,
        /// is reported through DeviceStateChanged.
        /// </summary>
        public void InitTransferContext()
        {
            // The handle is made first because the registration below needs it.
            _deviceComm = UILogicFunctionsMapping.InitDeviceCommImp();
            _iTunesRunningCallback = OnITunesRunning;
            _deviceChangedCallback = OnDeviceChanged;
            // Both fields are set before this call, so the delegates handed to native code are the
            // same objects the fields keep alive.
            UILogicFunctionsMapping.InitSetDeviceStateCB(_deviceComm, _iTunesRunningCallback, _deviceChangedCallback, IntPtr.Zero);
        }

        public void UnloadTransferContext()
        {
            // Resetting the handle makes a second unload, or one with no prior init, do nothing.
            if (_deviceComm != IntPtr.Zero)
            {
                UILogicFunctionsMapping.UninitDeviceCommImp(_deviceComm);
                _deviceComm = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Registered because the native setup takes this callback; nothing happens when it fires.
        /// </summary>
        private void OnITunesRunning(IntPtr userContext)
        {
        }

        /// <summary>
        /// isNew is nonzero for a device that arrived and zero for one that left; pDevice is the
        /// native device handle in both cases.
        /// </summary>
        private void OnDeviceChanged(IntPtr pDevice, int isNew, IntPtr userContext)
        {
            string deviceId;
            if (isNew != 0)
            {
                PhonTunesDeviceInfo device = new PhonTunesDeviceInfo(pDevice);
                try
                {
                    // Details are read before anything is stored; if this throws
                    // PhonTunesCommonException the device is neither kept nor reported.
                    device.GetDeviceInfo();
                }
                catch (PhonTunesCommonException)
                {
                    // A device that can't be read is not shown.
                    return;
                }
                device.GetLibraries();
                deviceId = device.DeviceId;
                // Any entry under this id is dropped first, so a device that reconnects replaces
                // its old info, since Add on an id already present throws.
                _devices.Remove(deviceId);
                _devices.Add(deviceId, device);
            }
            else
            {
                // The leaving device is found by its native pointer, because its id is known only
                // from the stored info.
                deviceId = _devices.GetDeviceIDByPtr(pDevice);
                _devices.Remove(deviceId);
            }

            // Raised for both arrival and departure, after the container is updated, so handlers
            // already see the new state.
            if (DeviceStateChanged != null)
            {
                DeviceStateChanged(this, new IOSDeviceConnectionStateChangedEventArgs(isNew != 0, deviceId));
            }
        }

        #endregion

        #region Devices and libraries

        /// <summary>
        /// A device that has gone away gives a model of type Unknown.
        /// </summary>
        public PhonTunesDeviceDataModel GetPhonTunesDeviceDataModel(string deviceId)
        {
            PhonTunesDeviceInfo device = _devices.GetDeviceInfo(deviceId);
            if (device == null)
            {
                return new PhonTunesDeviceDataModel(deviceId, string.Empty) { DeviceType = DeviceType.Unknown };
            }

            // The name comes from the stored native info, and the native type and model numbers
            // are cast straight to the enums.
            PhonTunesDeviceDataModel model = new PhonTunesDeviceDataModel(deviceId, device.DeviceInfo.wzName);
            model.DeviceType = (DeviceType)device.DeviceInfo.iDeviceType;
            model.DeviceModelType = (DeviceModelType)device.DeviceInfo.iModelType;
            return model;
        }

        /// <summary>
        /// The libraries of the device, or null when it has gone away.
        /// </summary>
        public List<LibraryDataModel> GetLibraries(string deviceId)
        {
            PhonTunesDeviceInfo device = _devices.GetDeviceInfo(deviceId);
            if (device == null)
            {
                return null;
            }

            // Builds one model per stored library from its native library type and name, in the
            // order of the device's LibrariesInfo values.
            return device.LibrariesInfo.Values.Select(l => new LibraryDataModel(deviceId, l.LibraryInfo.iLibType)
            {
                Id = deviceId,
                Name = l.LibraryInfo.wszName
            }).ToList();
        }

        public IntPtr GetLibraryPtr(string deviceId, LibraryType libType)
        {
            return _devices.GetLibraryPtr(deviceId, libType);
        }

        /// <summary>
        /// An unknown id gives IntPtr.Zero, which the native calls that use this method receive
        /// unchanged.
        /// </summary>
        public IntPtr GetDevicePtrById(string deviceId)
        {
            PhonTunesDeviceInfo device = _devices.GetDeviceInfo(deviceId);
            return device == null ? IntPtr.Zero : device.DevicePtr;
        }

        /// <summary>
        /// The space of the library: the total is returned, and the space its songs use is given
        /// back in usedSpace.
        /// </summary>
        public ulong GetDeviceAvailableStorage(string deviceId, LibraryType libType, out ulong usedSpace)
        {
            // usedSpace must be set on every path, so it starts at 0 and stays 0 when the library
            // is unknown.
            usedSpace = 0;
            PhonTunesLibraryInfo libraryInfo = _devices.GetLibraryInfo(deviceId, libType);
            if (libraryInfo == null)
            {
                return 0;
            }

            // The native call reports the free space; a negative value counts as 0 below.
            long availableSpace = UILogicFunctionsMapping.GetLibraryAvailableStorage(_devices.GetLibraryPtr(deviceId, libType), 0);
            // Used space is the sum of the cached song sizes, so it is 0 until LoadLibraryMusic
            // has filled the cache; the sizes are summed as decimal and cast back.
            usedSpace = (ulong)libraryInfo.LibrarySongs.Values.Sum(s => (decimal)s.iFileSize);
            // Example: songs of 3 MB and 2 MB with 10 MB free give usedSpace 5 MB and a total of
            // 15 MB; with -1 reported free, the total is 5 MB.
            return usedSpace + (ulong)Math.Max(availableSpace, 0);
        }

        /// <summary>
        /// Reads the library again from the device.
        /// </summary>
        public uint RefreshLibrary(string deviceId, LibraryType libType)
        {
            // Uses the same native refresh as RefreshDevice, but on the library pointer, and
            // returns the native code, 0 for success.
            return UILogicFunctionsMapping.IOSDeviceRefreshDevice(_devices.GetLibraryPtr(deviceId, libType));
        }

        public void RefreshDevice(string deviceId)
        {
            // The native result is discarded here.
            UILogicFunctionsMapping.IOSDeviceRefreshDevice(GetDevicePtrById(deviceId));
        }

        /// <summary>
        /// Forgets the songs and playlists read from the device's libraries.
        /// </summary>
        public void CleanUpCache(string deviceId)
        {
            PhonTunesDeviceInfo device = _devices.GetDeviceInfo(deviceId);
            if (device == null)
            {
                return;
            }

            // Songs are always cleared; playlists and playlist songs are checked for null first
            // because a library may lack those caches.
            foreach (PhonTunesLibraryInfo library in device.LibrariesInfo.Values)
            {
                library.LibrarySongs.Clear();
                if (library.LibraryPlaylists != null)
                {
                    library.LibraryPlaylists.Clear();
                }
                if (library.PlaylistsSongs != null)
                {
                    library.PlaylistsSongs.Clear();
                }
            }
        }

        #endregion

        #region Songs

        /// <summary>
        /// Reads every song of the library, rebuilding the library's song cache and returning one
        /// model per song read; an unknown library gives an empty list.
        /// </summary>
        public List<MusicDataModel> LoadLibraryMusic(string deviceId, LibraryType libType)
        {
            List<MusicDataModel> songs = new List<MusicDataModel>();
            PhonTunesLibraryInfo libraryInfo = _devices.GetLibraryInfo(deviceId, libType);
            if (libraryInfo == null)
            {
                return songs;
            }

            IntPtr library = _devices.GetLibraryPtr(deviceId, libType);
            // The cache is emptied before reading so that songs gone from the device do not
            // linger.
            libraryInfo.LibrarySongs.Clear();
            // ReadSongs is lazy, so each song is read, cached and converted in turn; songs whose
            // read fails are skipped.
            foreach (MEDIASONG song in ReadSongs(library))
            {
                libraryInfo.CacheMediaSong(song);
                songs.Add(CreateMusicDataModel(song));
            }
            return songs;
        }

        public uint GetMusicCountOfDevice(string deviceId)
        {
            uint count = 0;
            // The native result code is not checked; count is whatever the call leaves, starting
            // from 0.
            UILogicFunctionsMapping.IOSDeviceCountSongOfMediaType(GetDevicePtrById(deviceId), (uint)MediaType.Music, ref count);
            return count;
        }

        public MusicDataModel GetDeviceMusicInfo(string deviceId, int index)
        {
            IntPtr device = GetDevicePtrById(deviceId);
            // Null when the native read fails, because ReadNative then returns null and
            // CreateMusicDataModel passes it on.
            return CreateMusicDataModel(ReadNative<MEDIASONG>(p => UILogicFunctionsMapping.IOSDeviceGetSong(device, (uint)index, p)));
        }

        public MEDIASONG GetCachedMediaSong(string deviceId, LibraryType libType, ulong musicId)
        {
            IntPtr library = _devices.GetLibraryPtr(deviceId, libType);
            // An unknown device or library gives IntPtr.Zero, and so a null song without asking
            // the container.
            if (library == IntPtr.Zero)
            {
                return null;
            }
            return _devices.GetCachedMediaSong(deviceId, library, musicId);
        }

        /// <summary>
        /// The cover of a song of the library, scaled to the size, or null when it has none.
        /// </summary>
        public BitmapImage GetMusicCoverThumb(string deviceId, LibraryType libType, string file, double width, double height)
        {
            return GetCoverThumb(_devices.GetLibraryPtr(deviceId, libType), file, width, height);
        }

        /// <summary>
        /// The cover of a song of the device's first library.
        /// </summary>
        public BitmapImage GetMusicCoverThumb(string deviceId, string file, double width, double height)
        {
            return GetCoverThumb(GetDevicePtrById(deviceId), file, width, height);
        }

        /// <summary>
        /// The cover of a song file on this computer, read with no device.
        /// </summary>
        public static BitmapImage GetMusicThumbOfLocFile(string file, double width, double height)
        {
            return GetCoverThumb(IntPtr.Zero, file, width, height);
        }

        /// <summary>
        /// Writes the name, artist, album, genre and rating of the song, and adds the cover data
        /// or deletes the cover as the process says (handed on as its number: Delete 0, Add 1,
        /// Unchanged 2). 0 for success.
        /// </summary>
        public uint UpdateMusicProperties(string deviceId, LibraryType libType, ulong playlistId, ulong musicId, PropertyInfo properties,
            CoverImageProcess coverProcess, byte[] coverData)
        {
            // Only these fields are set: dbID names the song to change, and every other field
            // stays at its default.
            MEDIASONG song = new MEDIASONG
            {
                dbID = musicId,
                iMediaType = (uint)MediaType.Music,
                iRating = (uint)properties.Rating,
                strName = properties.Name,
                strSinger = properties.Artist,
                strAlbum = properties.Album,
                strStyle = properties.Genre,
                strFile = properties.File
            };
            // Unmanaged copy of the song for the native call, freed in finally whatever the call
            // returns or throws.
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(song));
            try
            {
                Marshal.StructureToPtr(song, buffer, false);
                // A null coverData is sent with length 0.
                return UILogicFunctionsMapping.IOSDeviceModifySong(_devices.GetLibraryPtr(deviceId, libType), playlistId, buffer,
                    (uint)coverProcess, coverData, coverData == null ? 0u : (uint)coverData.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Makes two native calls: the first, with a null buffer, only asks the size of the
        /// picture, and the second fills a buffer of that size.
        /// </summary>
        private static BitmapImage GetCoverThumb(IntPtr library, string file, double width, double height)
        {
            uint length = 0;
            UILogicFunctionsMapping.IOSDeviceGetSongPic(library, file, 0, null, ref length);
            // A size of 0 gives null without a second call.
            if (length == 0)
            {
                return null;
            }

            byte[] picture = new byte[length];
            // A nonzero code gives null; length can come back smaller than the buffer, so only
            // that many bytes are decoded below.
            if (UILogicFunctionsMapping.IOSDeviceGetSongPic(library, file, 0, picture, ref length) != 0)
            {
                return null;
            }

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(picture, 0, (int)length);
            // Decoding at the wanted size keeps the bitmap small; fractional sizes are truncated,
            // so 48.7 becomes 48.
            image.DecodePixelWidth = (int)width;
            image.DecodePixelHeight = (int)height;
            // OnLoad decodes the whole stream during EndInit, so the image does not read the
            // MemoryStream later.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            // Frozen so the image can be used on another thread, such as the UI thread, after
            // being made on this one.
            image.Freeze();
            return image;
        }

        #endregion

        #region Playlists

        /// <summary>
        /// Reads playlists from index 0 upward until a read fails: with three playlists, indexes 0,
        /// 1 and 2 succeed, index 3 fails, and three models come back, each with its position as
        /// IndexOfDevicePlayList.
        /// </summary>
        public List<PlayListDataModel> LoadLibraryPlaylists(string deviceId, LibraryType libType)
        {
            List<PlayListDataModel> playlists = new List<PlayListDataModel>();
            PhonTunesLibraryInfo libraryInfo = _devices.GetLibraryInfo(deviceId, libType);
            if (libraryInfo == null)
            {
                return playlists;
            }

            IntPtr library = _devices.GetLibraryPtr(deviceId, libType);
            for (uint index = 0; ; index++)
            {
                MEDIAPLAYLIST playlist = ReadNative<MEDIAPLAYLIST>(p => UILogicFunctionsMapping.IOSDeviceGetPlayList(library, index, p));
                if (playlist == null)
                {
                    return playlists;
                }
                // Each playlist read is also added to the library's playlist cache.
                libraryInfo.CacheMediaPlaylist(playlist);
                playlists.Add(CreatePlayListDataModel(playlist, deviceId, libType, index));
            }
        }

        /// <summary>
        /// The ids of the songs in the playlist at the index.
        /// </summary>
        public List<ulong> GetLibraryPlaylistMediaSongs(string deviceId, LibraryType libType, ulong playlistId, uint playlistIndex)
        {
            List<ulong> songIds = new List<ulong>();
            PhonTunesLibraryInfo libraryInfo = _devices.GetLibraryInfo(deviceId, libType);
            if (libraryInfo == null)
            {
                return songIds;
            }

            IntPtr library = _devices.GetLibraryPtr(deviceId, libType);
            uint count = 0;
            // The songs are counted first and then read one by one by their position in the
            // playlist; playlistIndex selects the playlist natively, while playlistId only keys
            // the cache.
            UILogicFunctionsMapping.IOSDeviceCountSongOfPlaylist(library, playlistIndex, ref count);
            for (uint i = 0; i < count; i++)
            {
                // A failed read is skipped, so fewer ids than count may come back.
                MEDIASONG song = ReadNative<MEDIASONG>(p => UILogicFunctionsMapping.IOSDeviceGetPlayListSong(library, playlistIndex, i, p));
                if (song != null)
                {
                    // Each id is cached under the playlistId passed in, not under an id read from
                    // the device.
                    libraryInfo.CacheMediaSongForPlaylist(playlistId, song.dbID);
                    songIds.Add(song.dbID);
                }
            }
            return songIds;
        }

        /// <summary>
        /// The playlist at the index of the device; isLast is set when there is none after it.
        /// </summary>
        public PlayListDataModel GetPlayListInfo(string deviceId, int index, out uint isLast)
        {
            IntPtr device = GetDevicePtrById(deviceId);
            // The next index is read too, only to learn whether this playlist is the last: with
            // two playlists, index 1 gives isLast 1 because reading index 2 fails.
            MEDIAPLAYLIST playlist = ReadNative<MEDIAPLAYLIST>(p => UILogicFunctionsMapping.IOSDeviceGetPlayList(device, (uint)index, p));
            MEDIAPLAYLIST next = ReadNative<MEDIAPLAYLIST>(p => UILogicFunctionsMapping.IOSDeviceGetPlayList(device, (uint)index + 1, p));
            isLast = next == null ? 1u : 0u;
            // No library is known on this device-level path, so LibraryType.Unknown is stored.
            return playlist == null ? null : CreatePlayListDataModel(playlist, deviceId, LibraryType.Unknown, (uint)index);
        }

        public uint GetPlayListSongCount(string deviceId, uint playlistIndex)
        {
            uint count = 0;
            UILogicFunctionsMapping.IOSDeviceCountSongOfPlaylist(GetDevicePtrById(deviceId), playlistIndex, ref count);
            return count;
        }

        public MusicDataModel GetPlayListMusicInfo(string deviceId, ulong playlistId, uint playlistIndex, uint songIndex)
        {
            IntPtr device = GetDevicePtrById(deviceId);
            return CreateMusicDataModel(ReadNative<MEDIASONG>(p => UILogicFunctionsMapping.IOSDeviceGetPlayListSong(device, playlistIndex, songIndex, p)));
        }

        public PlayListDataModel AddPlayList(string deviceId, string playlistName, out uint errorCode)
        {
            // The device pointer goes where AddPlayListForLibrary passes a library pointer, and
            // the model gets LibraryType.Unknown.
            return AddPlayList(GetDevicePtrById(deviceId), deviceId, LibraryType.Unknown, playlistName, out errorCode);
        }

        public PlayListDataModel AddPlayListForLibrary(string deviceId, LibraryType libType, string playlistName, out uint errorCode)
        {
            return AddPlayList(_devices.GetLibraryPtr(deviceId, libType), deviceId, libType, playlistName, out errorCode);
        }

        public uint RenamePlayList(string deviceId, ulong playlistId, string newName)
        {
            return UILogicFunctionsMapping.IOSDeviceRenamePlayList(GetDevicePtrById(deviceId), playlistId, newName);
        }

        public uint RenamePlayListInLibrary(string deviceId, LibraryType libType, ulong playlistId, string newName)
        {
            return UILogicFunctionsMapping.IOSDeviceRenamePlayList(_devices.GetLibraryPtr(deviceId, libType), playlistId, newName);
        }

        public uint RemovePlayListFromLibrary(string deviceId, LibraryType libType, ulong playlistId)
        {
            return UILogicFunctionsMapping.IOSDeviceRemovePlayList(_devices.GetLibraryPtr(deviceId, libType), playlistId);
        }

        public uint AddMusicToPlayListInLibrary(string deviceId, LibraryType libType, ulong playlistId, IEnumerable<MusicDataModel> songs)
        {
            ulong[] songIds = songs.Select(s => s.Id).ToArray();
            // The ids are copied to an array because the native call takes an array and its
            // length.
            return UILogicFunctionsMapping.IOSDeviceAddMusicToPlayList(_devices.GetLibraryPtr(deviceId, libType), playlistId, songIds, (uint)songIds.Length);
        }

        public uint RemoveMusicFromPlayList(string deviceId, ulong playlistId, IEnumerable<MusicDataModel> songs, bool deleteFile)
        {
            return RemoveMusic(GetDevicePtrById(deviceId), playlistId, songs, deleteFile);
        }

        /// <summary>
        /// Playlist id 0 stands for the library itself: the songs leave the library.
        /// </summary>
        public uint RemoveMusicFromPlayListInLibrary(string deviceId, LibraryType libType, ulong playlistId, IEnumerable<MusicDataModel> songs, bool deleteFile)
        {
            return RemoveMusic(_devices.GetLibraryPtr(deviceId, libType), playlistId, songs, deleteFile);
        }

        /// <summary>
        /// errorCode is the native result on every path, 0 on success; a model is built only when
        /// the result is 0, and its index is always 0 whatever position the new playlist has.
        /// </summary>
        private PlayListDataModel AddPlayList(IntPtr library, string deviceId, LibraryType libType, string playlistName, out uint errorCode)
        {
            uint result = 0;
            // The lambda keeps the native code in result, because ReadNative reports success only
            // by returning non-null.
            MEDIAPLAYLIST playlist = ReadNative<MEDIAPLAYLIST>(p => result = UILogicFunctionsMapping.IOSDeviceAddPlayList(library, playlistName, p));
            errorCode = result;
            return playlist == null ? null : CreatePlayListDataModel(playlist, deviceId, libType, 0);
        }

        private static uint RemoveMusic(IntPtr library, ulong playlistId, IEnumerable<MusicDataModel> songs, bool deleteFile)
        {
            ulong[] songIds = songs.Select(s => s.Id).ToArray();
            // The flag goes over as a byte: 1 deletes the files as well, 0 keeps them.
            return UILogicFunctionsMapping.IOSDeviceRemoveMusicFromPlayList(library, playlistId, songIds, (uint)songIds.Length, (byte)(deleteFile ? 1 : 0));
        }

        #endregion

        #region Favorites

        public bool CheckIfMusicIsFavorite(LibraryType libType, ulong musicId)
        {
            // Favourites are looked up by library type and song id only, with no device.
            return PlayerInvoke.IsSongInFavorite((uint)libType, musicId);
        }

        public bool AddMusicToFavorite(string deviceId, LibraryType libType, MusicDataModel music)
        {
            // Sends one id as a one-element array; true only when the native code is 0.
            return PlayerInvoke.LocalFavoriteAdd((uint)libType, new[] { music.Id }, 1) == 0;
        }

        public bool RemoveMusicFromFavorite(string deviceId, LibraryType libType, MusicDataModel[] songs)
        {
            ulong[] songIds = songs.Select(s => s.Id).ToArray();
            // The ids go over as an array with its length; true only for code 0.
            return UILogicFunctionsMapping.LocalFavoriteDelete((uint)libType, songIds, (uint)songIds.Length) == 0;
        }

        #endregion

        #region Duplicates

        /// <summary>
        /// Finds the duplicate songs of the library. They are then read by index, and kept until
        /// EndDuplicates.
        /// </summary>
        public uint BeginDuplicates(string deviceId, LibraryType libType)
        {
            return UILogicFunctionsMapping.IOSDeviceDuplicateBegin(_devices.GetLibraryPtr(deviceId, libType));
        }

        /// <summary>
        /// The duplicate song at the index, or null past the last one.
        /// </summary>
        public MEDIASONG GetDuplicateSong(string deviceId, LibraryType libType, uint index)
        {
            IntPtr library = _devices.GetLibraryPtr(deviceId, libType);
            return ReadNative<MEDIASONG>(p => UILogicFunctionsMapping.IOSDeviceDuplicateGetSong(library, index, p));
        }

        /// <summary>
        /// Deletes the songs with their files from the library and its playlists.
        /// </summary>
        public uint DeleteDuplicates(string deviceId, LibraryType libType, ulong[] songIds)
        {
            return UILogicFunctionsMapping.IOSDeviceDuplicateDelete(_devices.GetLibraryPtr(deviceId, libType), (uint)songIds.Length, songIds);
        }

        /// <summary>
        /// Closes the run that BeginDuplicates opened on the same library, after its songs have
        /// been read or deleted.
        /// </summary>
        public uint EndDuplicates(string deviceId, LibraryType libType)
        {
            return UILogicFunctionsMapping.IOSDeviceDuplicateEnd(_devices.GetLibraryPtr(deviceId, libType));
        }

        #endregion

        #region Native structures

        /// <summary>
        /// Every song of the library, read by index.
        /// </summary>
        private static IEnumerable<MEDIASONG> ReadSongs(IntPtr library)
        {
            // Count of music songs in the library; if the call leaves it at 0, nothing is read.
            uint count = 0;
            UILogicFunctionsMapping.IOSDeviceCountSongOfMediaType(library, (uint)MediaType.Music, ref count);
            // The loop stops at the count rather than at the first failure, unlike
            // LoadLibraryPlaylists.
            for (uint i = 0; i < count; i++)
            {
                MEDIASONG song = ReadNative<MEDIASONG>(p => UILogicFunctionsMapping.IOSDeviceGetSong(library, i, p));
                if (song != null)
                {
                    yield return song;
                }
            }
        }

        /// <summary>
        /// Lets the native call fill a structure; null when the call fails.
        /// </summary>
        private static T ReadNative<T>(Func<IntPtr, uint> nativeCall) where T : class, new()
        {
            // A fresh T gives the buffer its initial contents, so the native call starts from
            // default field values.
            T value = new T();
            // The buffer is sized to the marshalled size of T, which may differ from its managed
            // size.
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(value));
            try
            {
                Marshal.StructureToPtr(value, buffer, false);
                // Only code 0 counts as success; any other value leaves the buffer unread and
                // returns null.
                if (nativeCall(buffer) != 0)
                {
                    return null;
                }
                // Copies the filled buffer back into the same object that seeded it.
                Marshal.PtrToStructure(buffer, value);
                return value;
            }
            finally
            {
                // Freed on every path, including when the native call throws.
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static MusicDataModel CreateMusicDataModel(MEDIASONG song)
        {
            // Null passes through, so failed reads give a null model.
            if (song == null)
            {
                return null;
            }

            // Year 0 becomes an empty string; duration is in seconds, so 215 gives 3:35; bit rate
            // 320 becomes "320 kbps"; modify time is seconds from the Unix epoch in UTC, shown in
            // local time; format is the file extension without its dot in upper case, so Song.mp3
            // gives MP3; any nonzero artwork flag counts as true.
            return new MusicDataModel
            {
                Id = song.dbID,
                Name = song.strName,
                Artist = song.strSinger,
                Album = song.strAlbum,
                Genre = song.strStyle,
                File = song.strFile,
                Year = song.iYear == 0 ? string.Empty : song.iYear.ToString(),
                Duration = TimeSpan.FromSeconds(song.iDuration),
                BitRate = string.Format("{0} kbps", song.iBitRate),
                Rating = (byte)song.iRating,
                Plays = song.iPlayCount,
                Size = song.iFileSize,
                DisplaySize = UtilityHelper.CalculateFileSize(song.iFileSize),
                DateLastModified = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(song.iModifyTime).ToLocalTime(),
                Format = Path.GetExtension(song.strFile).TrimStart('.').ToUpperInvariant(),
                HasArtwork = song.iHasArtwork != 0
            };
        }

        private static PlayListDataModel CreatePlayListDataModel(MEDIAPLAYLIST playlist, string deviceId, LibraryType libType, uint index)
        {
            // A nonzero IsSmart makes the type Smart whatever iListType holds, otherwise iListType
            // is cast to PlayListType; index is whatever the caller passes, the read position or 0
            // for a new playlist.
            return new PlayListDataModel
            {
                Id = playlist.id,
                PlayListName = playlist.strName,
                ListType = playlist.IsSmart != 0 ? PlayListType.Smart : (PlayListType)playlist.iListType,
                IsMasterPlayList = playlist.IsMaster != 0,
                DeviceId = deviceId,
                LibraryType = libType,
                IndexOfDevicePlayList = index
            };
        }

        #endregion
    }
}
