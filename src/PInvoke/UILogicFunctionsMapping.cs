/*
 * Declares the managed entry points into the native UILogic.dll and uexper.dll libraries: device
 * session setup and callbacks, reading songs, albums, artists and playlists, import and duplicate
 * workflows, library lookups, the Trail and Regist counters, and logging. Most functions take an
 * opaque IntPtr handle from an earlier call, such as the one InitDeviceCommImp returns, and return
 * a UInt32 status. Structured data crosses the boundary through caller-supplied IntPtr buffers,
 * ref or out scalars, or blittable arrays. Three static helpers at the end wrap calls that need a
 * string buffer or a fixed key.
 */
using System;
using System.Runtime.InteropServices;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes.PInvoke
{
    /// <summary>
    /// All members are static externs, nested delegate types or static helpers, so the class holds
    /// no instance state.
    /// </summary>
    public class UILogicFunctionsMapping
    {
        /// <summary>
        /// Callback delegates use Cdecl to match the imports. When one is passed to native code,
        /// the marshaler hands over a thunk that lives only as long as the delegate. If the native
        /// side keeps the pointer after the registering call returns, the caller must hold a
        /// managed reference to the delegate, or garbage collection can free the thunk.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void IOSiTuesRunningCallback(IntPtr userContext);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void IOSDeviceChangedCallback(IntPtr pDevice, int isNew, IntPtr userContext);
        /// <summary>
        /// dwPercent arrives unsigned; this delegate type is the one IOSDeviceBuildSession takes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void IOSDeviceProgressCallback(uint dwPercent, IntPtr userContext);
        /// <summary>
        /// Returns the handle that the session imports below take as pDeviceComm,
        /// UninitDeviceCommImp included.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr InitDeviceCommImp();
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UninitDeviceCommImp(IntPtr pDeviceComm);
        /// <summary>
        /// Takes two callback delegates and one user context pointer in a single call, so both
        /// delegates fall under the lifetime rule above.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 InitSetDeviceStateCB(IntPtr pDeviceComm, IOSiTuesRunningCallback pfnItunesRunning, IOSDeviceChangedCallback pfnStateCB, IntPtr pUserCtx);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceBuildSession(IntPtr pDeviceComm, IOSDeviceProgressCallback pfnBuildCB, IntPtr pUserCtx);
        /// <summary>
        /// pInfo points to caller-allocated unmanaged memory. The caller must size it for what the
        /// native side writes, then read it back, for example with Marshal.PtrToStructure, and free
        /// it.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetDeviceInfo(IntPtr pDevice, IntPtr pInfo);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetDevInfoOfPlayList(IntPtr pDevice, IntPtr pInfo, UInt64 iPlayListID);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceSetCurrentDevice(IntPtr pDeviceComm, IntPtr pDevice);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceRefreshDevice(IntPtr pSrcDevice);
        /// <summary>
        /// The index-based getters each take a UInt32 index plus a pointer to a caller-owned
        /// buffer, following the same allocate, read and free pattern.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetAlbumInfo(IntPtr pDeviceComm, UInt32 index, IntPtr pinfo);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetSong(IntPtr pDeviceComm, UInt32 index, IntPtr pInfo);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibGetMusicInfo(UInt32 iLibType, UInt64 iSondID, IntPtr pInfo);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetPlayList(IntPtr pDeviceComm, UInt32 index, IntPtr pinfo);
        /// <summary>
        /// Takes two indexes, the playlist first and the song within it second.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetPlayListSong(IntPtr pDeviceComm, UInt32 iListIndex, UInt32 iSondIndex, IntPtr pinfo);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetArtist(IntPtr pDeviceComm, UInt32 index, IntPtr pinfo);
        /// <summary>
        /// Takes three pointer and Int32 count pairs; each count must describe the block its own
        /// pointer refers to.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceImportMedia(IntPtr pDeviceComm, IntPtr pArtist, Int32 iArtistNum, IntPtr pTracks, Int32 iTrackNum, IntPtr pAlbum, Int32 iAlbumNum);
        /// <summary>
        /// LPWStr marshals the managed string as a null-terminated UTF-16 copy that is valid only
        /// during the call; a null string goes across as a null pointer.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 MusicFileGetInfo([MarshalAs(UnmanagedType.LPWStr)]string wzFileName, IntPtr song); 
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceCopyFile(IntPtr pDeviceComm, [MarshalAs(UnmanagedType.LPWStr)]string wzSrcFile, [MarshalAs(UnmanagedType.LPWStr)]string wzDstFile, IntPtr copyFileCallbackstruct);
        /// <summary>
        /// lpNum is passed as a pointer to a 4-byte value. As a ref argument it must be assigned
        /// before the call, and the native result is read from it afterwards.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceCountSongOfMediaType(IntPtr pDeviceComm, UInt32 iMediaType, ref UInt32 lpNum);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceCountSongOfPlaylist(IntPtr pDeviceComm, UInt32 iPlaylist, ref UInt32 lpNum);
        /// <summary>
        /// GetLinkUrl passes iLen as a character count against a buffer with twice as many bytes.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LinkGetUrl([MarshalAs(UnmanagedType.LPWStr)]string wzName, IntPtr pWzUrl, Int32 iLen); 
        /// <summary>
        /// This is the only callback delegate that returns a value: a UInt32 handed back to native
        /// code each time it is invoked.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate UInt32 IOSCopyFileProgress(IntPtr pPos, IntPtr pUserCtx);
        /// <summary>
        /// The playlist ID is 64-bit, the same width as the id field of MEDIAPLAYLIST.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceImportBegin(IntPtr pDeviceComm, IOSCopyFileProgress progressCallback, IntPtr pUserCtx, UInt64 uPlayList);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceImportSong(IntPtr pDeviceComm, IntPtr pSrcDevice, UInt64 iPlayListID, IntPtr pSongInfo);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceImportFlush(IntPtr pDeviceComm);
        /// <summary>
        /// Reports each song's result through the ref iResult, separately from the call's own
        /// UInt32 status.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceImportGetResultSong(IntPtr pDeviceComm, UInt32 index, IntPtr pSongInfo, ref UInt32 iResult);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceImportEnd(IntPtr pDeviceComm);
        //-- iTunes Library Related
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 InitItunesLibrary(ref IntPtr pItunesLibrary);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 AppGetItunesState();
        /// <summary>
        /// Takes the handle that InitItunesLibrary writes through its ref IntPtr argument; the
        /// other Itunes functions take that same handle.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 ItunesLoad(IntPtr pItunesLibrary);
        /// <summary>
        /// Default marshaling treats a bool return as a 4-byte Win32 BOOL, so any nonzero value
        /// reads as true. The ID and match flag come back through the ref arguments.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ItunesFindTrack(IntPtr pItunesLibrary, IntPtr pTrack, ref UInt32 pu32ID, ref UInt32 pIsAllMatch); 
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 ItunesFindTrack2(IntPtr pItunesLibrary, IntPtr pTrack, IntPtr pTrackRes);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 ItunesAddTrack(IntPtr pItunesLibrary, IntPtr pTrack, ref UInt32 pu32ID);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 ItunesFindPlayList(IntPtr pItunesLibrary, IntPtr pPlaylist, ref UInt64 pu64ID);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 ItunesAddPlayList(IntPtr pItunesLibrary, IntPtr pPlayList, ref UInt64 pu64ID);
        /// <summary>
        /// Playlist IDs here are UInt64 while track IDs are UInt32, so this call takes one of each,
        /// matching the ref outputs of ItunesFindPlayList and ItunesAddTrack.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 ItunesAddPlayListItem(IntPtr pItunesLibrary, UInt64 u64PLTD, UInt32 u32TrackID);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 ItunesFlushChange(IntPtr pItunesLibrary);
        /// <summary>
        /// Returns a bool with the same BOOL marshaling as ItunesFindTrack.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ItunesFindSongInPlayList(IntPtr pItunesLibrary, IntPtr pPlaylist, IntPtr pTrack, ref UInt32 pIsAllMatch);
        // -- Regist related
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 RegistAddKeys([MarshalAs(UnmanagedType.LPWStr)]string wzKey);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 RegistIsRegist();
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 TrailGetRunTimesOfDay();
        /// <summary>
        /// These Trail functions select a counter by Int32 iType. TrailGetMaxLimit is keyed by a
        /// name instead, which the helpers at the end call with fixed keys.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 TrailBatchLeftTimes(Int32 iType);
        /// <summary>
        /// Returns void, so there is no status to check.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrailBatchSubTimes(Int32 iType, Int32 iSubTimes);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 TrailTodayLeftTimes(Int32 iType);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 TrailGetMaxLimit([MarshalAs(UnmanagedType.LPWStr)]string wzName);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TrailSubTodayLeftTimes(Int32 iType, Int32 iSubTimes);
        //-- About
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PhoneTunesHasUpdate(IntPtr pVersonInfo);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 PhoneTunesGetCurrenVerison(IntPtr pVersionInfo);
        /// <summary>
        /// The byte and file counts are unsigned 64-bit, so totals above 4 GB fit without wrapping.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SpyExport([MarshalAs(UnmanagedType.LPWStr)]string toPath, UInt64 TotalBytes, UInt64 CopiedBytes, UInt64 TotalFile, UInt64 CopiedFiles, UInt64 LastErr);
        // Statistics
        [DllImport("uexper.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void LogCountItem([MarshalAs(UnmanagedType.LPWStr)]string strName, UInt64 iNum);
        /// <summary>
        /// Both uexper.dll imports use StdCall while every UILogic.dll import uses Cdecl. The
        /// convention must match the export, because on 32-bit x86 a mismatch leaves the stack
        /// unbalanced.
        /// </summary>
        [DllImport("uexper.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void LogCountItemOfUser([MarshalAs(UnmanagedType.LPWStr)]string strName, UInt64 iNum);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogCurrentFunction([MarshalAs(UnmanagedType.LPWStr)]string strName);
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogError([MarshalAs(UnmanagedType.LPWStr)]string errDes);
    
        /// <summary>
        /// Returns a handle built from a path; IOSDeviceDeleteLibrary below takes a handle of this
        /// kind as pDevice.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr IOSDeviceNewLibraryOfPath([MarshalAs(UnmanagedType.LPWStr)]string wzPath);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void IOSDeviceDeleteLibrary(IntPtr pDevice);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceImportAddSongPath(IntPtr pDestDevice, [MarshalAs(UnmanagedType.LPWStr)]string wzPath);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceAddPlayList(IntPtr destinationDevicePtr, [MarshalAs(UnmanagedType.LPWStr)]string playListName, IntPtr mediaPlayListPtr);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceRemovePlayList(IntPtr pDstDevice, UInt64 u64PlaylistID);

        /// <summary>
        /// Counts and flags are passed as plain uint values, and nothing is returned.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void logRemoveMusic(IntPtr pDstDevice, uint iFiles, uint eResult, uint bDelFile);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceRenamePlayList(IntPtr destinationDevicePtr, UInt64 playListId, [MarshalAs(UnmanagedType.LPWStr)]string newName);

        /// <summary>
        /// A UInt64[] is blittable, so the marshaler pins it and passes a pointer to its first
        /// element. The native side gets no length, so u32SongIDCounts must not exceed
        /// pu64SongIDs.Length; three IDs go with a count of 3.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceAddMusicToPlayList(IntPtr pDstDevice, UInt64 u64PlaylistID, UInt64[] pu64SongIDs, UInt32 u32SongIDCounts);

        /// <summary>
        /// bDeleteFile is a single byte rather than a bool, so no BOOL conversion takes place.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceRemoveMusicFromPlayList(IntPtr pDstDevice, UInt64 u64PlaylistID, UInt64[] pu64SongIDs, UInt32 u32SongIDCounts, byte bDeleteFile);

        /// <summary>
        /// The duplicate functions all take the same pSrcDevice handle; IOSDeviceDuplicateDelete
        /// puts its count before the ID array.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceDuplicateBegin(IntPtr pSrcDevice);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceDuplicateGetSong(IntPtr pSrcDevice, UInt32 index, IntPtr pSong);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceDuplicateDelete(IntPtr pSrcDevice, UInt32 iTotal, UInt64[] pIDs);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceDuplicateEnd(IntPtr pSrcDevice);

        /// <summary>
        /// The picture bytes go in a pinned byte[] together with its length; a null array is passed
        /// as a null pointer.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceModifySong(IntPtr pDestDevice, UInt64 playlistId, IntPtr mediaSongInfoPtr, UInt32 pictureAction, byte[] buffer, UInt32 bufferLength);

        /// <summary>
        /// The pinned buffer lets native writes land directly in the managed array. bufferLength is
        /// passed by reference, so the caller sets it before the call and reads it again
        /// afterwards.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetSongPic(IntPtr destinationDevicePtr, [MarshalAs(UnmanagedType.LPWStr)]string fileName, Int32 index, byte[] buffer, ref UInt32 bufferLength);

        /// <summary>
        /// With out, the native side writes the library handle without the caller initialising it.
        /// That handle is then passed to IOSDeviceGetLibraryInfo or GetLibraryAvailableStorage.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetLibrary(IntPtr pDeviceComm, UInt32 u32Index, out IntPtr ppLibrary);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IOSDeviceGetLibraryInfo(IntPtr pLibrary, IntPtr pInfo);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibIsFavoriteSong(UInt32 libraryType, UInt64 songId);

        /// <summary>
        /// As with the other array imports, count must not exceed idList.Length.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalFavoriteDelete(UInt32 libraryType, UInt64[] idList, UInt32 count);

        /// <summary>
        /// EntryPoint binds this managed name to the export IOSGetLibraryAvalibleSpace, which must
        /// keep that exact spelling. The result is a signed Int64, unlike the UInt32 statuses.
        /// </summary>
        [DllImport("UILogic.dll", EntryPoint = "IOSGetLibraryAvalibleSpace", CallingConvention = CallingConvention.Cdecl)]
        public static  extern Int64 GetLibraryAvailableStorage(IntPtr library, UInt64 playlistId);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 SetNoiTunesCheck();
        /// <summary>
        /// Returns a UInt32, not a bool, so callers compare it against a number.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 IsNeedCheckiTunes();

        /// <summary>
        /// Fetches the URL for a name into a temporary unmanaged buffer and returns it as a managed
        /// string.
        /// </summary>
        public static string GetLinkUrl(string strName)
        {
            // 260 * 2 = 520 bytes, enough for 260 UTF-16 characters, while LinkGetUrl receives the
            // character count of 260.
            IntPtr pUrl = Marshal.AllocHGlobal(260*2);
            LinkGetUrl(strName, pUrl, 260);
            // On Windows, PtrToStringAuto reads UTF-16 up to the first null and copies it into a
            // new managed string, so the buffer can be freed before returning.
            string strUrl = Marshal.PtrToStringAuto(pUrl);
            Marshal.FreeHGlobal(pUrl);
            return strUrl;
        }
        /// <summary>
        /// Returns the per-day limit stored under the key dayout; TrailGetImportTimesPerDay does
        /// the same with the key dayin.
        /// </summary>
        public static UInt32 TrailGetExportTimesPerDay()
        {
            return TrailGetMaxLimit("dayout");
        }
        public static UInt32 TrailGetImportTimesPerDay()
        {
            return TrailGetMaxLimit("dayin");
        }
    }
}
