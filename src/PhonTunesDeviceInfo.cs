/*
 * Wraps a native device handle and uses UILogicFunctionsMapping calls to load the device's info
 * and its list of libraries. Each library is stored under the native handle returned for it.
 * GetDeviceInfo and GetLibraries pass structures through unmanaged buffers that they allocate and
 * free themselves. The lookup and caching methods find a library by its LibraryType and use the
 * first match, so GetLibraries must have run before any of them finds something.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes
{
    public class PhonTunesDeviceInfo
    {
        /// <summary>
        /// Set only by the constructor and passed to every native device call in this class.
        /// </summary>
        private IntPtr _devicePtr;

        /// <summary>
        /// Publicly settable, but GetDeviceInfo overwrites it with the id reported by the native
        /// side.
        /// </summary>
        public string DeviceId { get; set; }

        public IntPtr DevicePtr
        {
            get { return _devicePtr; }
        }

        public IOSDEVICE_INFO DeviceInfo { get; private set; }
        /// <summary>
        /// Keyed by the native library handle. GetLibraryPtr returns this key for use in further
        /// native calls.
        /// </summary>
        public Dictionary<IntPtr, PhonTunesLibraryInfo> LibrariesInfo { get; private set; }

        public PhonTunesDeviceInfo(IntPtr devicePtr)
        {
            _devicePtr = devicePtr;
            LibrariesInfo = new Dictionary<IntPtr, PhonTunesLibraryInfo>();
        }

        /// <summary>
        /// Copies an empty IOSDEVICE_INFO into an unmanaged buffer of its size and lets the native
        /// call fill it. On success it reads the buffer back into the same object. A non-zero
        /// result frees the buffer and throws PhonTunesCommonException carrying that code. DeviceId
        /// and DeviceInfo then keep their previous values.
        /// </summary>
        public void GetDeviceInfo()
        {
            IOSDEVICE_INFO device = new IOSDEVICE_INFO();
            IntPtr ptrDeviceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(device));
            Marshal.StructureToPtr(device, ptrDeviceInfo, true);
            //获取设备信息
            uint result = UILogicFunctionsMapping.IOSDeviceGetDeviceInfo(_devicePtr, ptrDeviceInfo);
            if (result == 0) //成功
            {
                Marshal.PtrToStructure(ptrDeviceInfo, device);
                this.DeviceId = device.wzDeviceId;
                this.DeviceInfo = device;
            }
            else
            {
                Marshal.FreeHGlobal(ptrDeviceInfo);
                throw new PhonTunesCommonException(result, "Failed to load device info.", PhonTunesCommonErrorType.PTE_Common);
            }

            //释放实例
            Marshal.FreeHGlobal(ptrDeviceInfo);
        }

        /// <summary>
        /// Replaces the dictionary with a new one, so songs and playlists cached in earlier
        /// PhonTunesLibraryInfo objects are dropped. The loop runs until IOSDeviceGetLibrary
        /// returns non-zero. For example, if indices 0 and 1 succeed and 2 fails, there are three
        /// calls and at most two entries.
        /// </summary>
        public void GetLibraries()
        {
            this.LibrariesInfo=new Dictionary<IntPtr, PhonTunesLibraryInfo>();
             //遍历所有的曲库信息
            uint index = 0;
            uint result = 0;
            do
            {
                IntPtr tempLibPtr = IntPtr.Zero;
                //获取库
                // The index advances with every call, so a zero handle or a library whose info
                // fails is skipped and the loop still moves on.
                result = UILogicFunctionsMapping.IOSDeviceGetLibrary(_devicePtr, index++, out tempLibPtr);
                if (result == 0 && tempLibPtr != IntPtr.Zero)
                {
                    //获取库信息
                    uint libInfoResult = 0;
                    PhonTunes.PInvoke.LIBRARYINFO libInfo = new PhonTunes.PInvoke.LIBRARYINFO();
                    IntPtr libInfoIntPtr = Marshal.AllocHGlobal(Marshal.SizeOf(libInfo));
                    Marshal.StructureToPtr(libInfo, libInfoIntPtr, true);
                    libInfoResult = UILogicFunctionsMapping.IOSDeviceGetLibraryInfo(tempLibPtr, libInfoIntPtr);

                    if (libInfoResult == 0)
                    {
                        Marshal.PtrToStructure(libInfoIntPtr, libInfo);
                        // If the native side returns the same handle at two indices, the later
                        // library info replaces the earlier one.
                        if (this.LibrariesInfo.ContainsKey(tempLibPtr))
                        {
                            this.LibrariesInfo.Remove(tempLibPtr);
                        }
                        this.LibrariesInfo.Add(tempLibPtr, new PhonTunesLibraryInfo(libInfo));
                    }

                    // Freed whether or not the info call succeeded. A library whose info failed is
                    // simply not added.
                    Marshal.FreeHGlobal(libInfoIntPtr);
                }
            } while (result == 0);
        }

        /// <summary>
        /// Returns the first library of the given type that the dictionary enumeration yields.
        /// Returns null when none is loaded, so callers must check.
        /// </summary>
        public PhonTunesLibraryInfo GetLibraryInfoByType(LibraryType libType)
        {
            foreach (KeyValuePair<IntPtr, PhonTunesLibraryInfo> pair in this.LibrariesInfo)
            {
                if (pair.Value.LibraryInfo.iLibType == libType)
                {
                    return pair.Value;
                }
            }

            return null;
            
        }

        /// <summary>
        /// Same search as GetLibraryInfoByType but returns the native handle, or IntPtr.Zero when
        /// no library of that type is loaded.
        /// </summary>
        public IntPtr GetLibraryPtr(LibraryType libType)
        {
            if (this.LibrariesInfo != null)
            {
                foreach (KeyValuePair<IntPtr, PhonTunesLibraryInfo> pair in this.LibrariesInfo)
                {
                    if (pair.Value.LibraryInfo.iLibType == libType)
                    {
                        return pair.Key;
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// This and the next two methods do nothing when no library of the requested type is
        /// loaded, so nothing is cached and no error is raised.
        /// </summary>
        public void CacheMediaSong(LibraryType libType, MEDIASONG song)
        {
            var libraryInfo = this.LibrariesInfo.Values.FirstOrDefault(l => l.LibraryInfo.iLibType == libType);
            if (libraryInfo != null)
            {
                libraryInfo.CacheMediaSong(song);
            }
        }

        public void CacheMediaPlaylist(LibraryType libType, MEDIAPLAYLIST playlist)
        {
             var libraryInfo = this.LibrariesInfo.Values.FirstOrDefault(l => l.LibraryInfo.iLibType == libType);
             if (libraryInfo != null)
             {
                 libraryInfo.CacheMediaPlaylist(playlist);
             }
        }

        /// <summary>
        /// Records that a song belongs to a playlist in the first library of the given type. The
        /// library's own caching method skips duplicates.
        /// </summary>
        public void CacheMediaSongForPlaylist(LibraryType libType, ulong playlistId, ulong songId)
        {
            var libraryInfo = this.LibrariesInfo.Values.FirstOrDefault(l => l.LibraryInfo.iLibType == libType);
            if (libraryInfo != null)
            {
                libraryInfo.CacheMediaSongForPlaylist(playlistId, songId);
            }
        }      
    }
}
