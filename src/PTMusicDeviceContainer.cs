/*
 * Keeps a table from device id strings to PhonTunesDeviceInfo and serializes every method's access
 * to it through one AutoResetEvent used as a lock: each method waits on the event, reads or
 * changes the dictionary, then sets the event so one other waiting caller may enter. Lookups for
 * an unknown id return null, IntPtr.Zero, false or an empty string instead of throwing. Library
 * and cached-song queries go through the device entry to its per-library info.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes
{
    public class PTMusicDeviceContainer
    {
        public PTMusicDeviceContainer()
        {
            // Created signalled so the first WaitOne passes at once; each Set then admits exactly
            // one waiter. Unlike Monitor this is not re-entrant, so a method here that called
            // another method of this class while holding the event would block on itself.
            _lock = new AutoResetEvent(true);
            _devicesInfo = new Dictionary<string,PhonTunesDeviceInfo>();
        }

        public void Add(String id, PhonTunesDeviceInfo devInfo)
        {
            // Dictionary.Add throws on a duplicate id; the event is set again all the same, so
            // later calls on this container still get through.
            _lock.WaitOne();
            try
            {
                _devicesInfo.Add(id, devInfo);
            }
            finally
            {
                _lock.Set();
            }
        }

        public PhonTunesDeviceInfo GetDeviceInfo(String id)
        {
            _lock.WaitOne();

            // Stays null when the id is absent, so callers can't tell a missing id from a stored
            // null entry.
            PhonTunesDeviceInfo info = null;
            if (_devicesInfo.ContainsKey(id))
                info = _devicesInfo[id];

            _lock.Set();
            return info;
        }

        public bool TryGetValue(String id, out PhonTunesDeviceInfo devInfo)
        {
            _lock.WaitOne();

            bool ret = _devicesInfo.TryGetValue(id, out devInfo);

            _lock.Set();
            return ret;
        }

        public IntPtr GetLibraryPtr(String id, LibraryType libType)
        {
            // Stays IntPtr.Zero when the id is absent or its entry is null.
            IntPtr libraryPtr = IntPtr.Zero;
            _lock.WaitOne();

            if (_devicesInfo.ContainsKey(id))
            {
                PhonTunesDeviceInfo info = _devicesInfo[id];

                if (info != null)
                    libraryPtr = info.GetLibraryPtr(libType);
            }

            _lock.Set();

            return libraryPtr;
        }

        public PhonTunesLibraryInfo GetLibraryInfo(string id, LibraryType libType)
        {
            // Null when the id is absent, the entry is null, or whatever GetLibraryInfoByType
            // yields for that type.
            PhonTunesLibraryInfo libraryInfo = null;
            _lock.WaitOne();
            if (_devicesInfo.ContainsKey(id))
            {
                PhonTunesDeviceInfo info = _devicesInfo[id];

                if (info != null)
                {
                    libraryInfo = info.GetLibraryInfoByType(libType); 
                }
            }

            _lock.Set();
            
            return libraryInfo;
        }

        public void Remove(String id)
        {
            _lock.WaitOne();

            if (_devicesInfo.ContainsKey(id))
                _devicesInfo.Remove(id);

            _lock.Set();
        }

        public String GetDeviceIDByPtr(IntPtr devicePtr)
        {
            // Empty string means no device matched the pointer.
            string DeviceID = "";
            _lock.WaitOne();
            // Scans every entry without stopping, so if two devices share a pointer the last one
            // enumerated wins; the result comes from the entry's DeviceId, not its key.
            foreach (KeyValuePair<string, PhonTunesDeviceInfo> keyPairs in _devicesInfo)
            {
                if (keyPairs.Value.DevicePtr == devicePtr)
                {
                    DeviceID = keyPairs.Value.DeviceId;
                }
            }

            _lock.Set();

            return DeviceID;
        }

        public bool SourceMusicCached(String id, IntPtr libPtr, ulong musicID)
        {
            _lock.WaitOne();

            bool cached = false;
            try
            {
                if (_devicesInfo.ContainsKey(id))
                {
                    PhonTunesDeviceInfo devInfo = _devicesInfo[id];
                    if (devInfo != null)
                    {
                        // The indexer throws for an unknown library pointer; the event is set
                        // again all the same.
                        PhonTunesLibraryInfo lib = devInfo.LibrariesInfo[libPtr];
                        // True only when the library's cache lookup yields a non-null song; an
                        // unknown id or a null entry leaves it false.
                        cached = (lib.GetCachedMediaSong(musicID) != null);
                    }
                }
            }
            finally
            {
                _lock.Set();
            }

            return cached;
        }

        public MEDIASONG GetCachedMediaSong(String id, IntPtr libPtr, ulong musicID)
        {
            // Stays null when the id is absent, the entry is null, or the song is not cached.
            MEDIASONG mediaMusic = null;
            _lock.WaitOne();
            try
            {
                if (_devicesInfo.ContainsKey(id))
                {
                    PhonTunesDeviceInfo devInfo = _devicesInfo[id];
                    if (devInfo != null)
                    {
                        // The same rule applies here: an unknown library pointer throws, and the
                        // event is set again all the same.
                        PhonTunesLibraryInfo lib = devInfo.LibrariesInfo[libPtr];
                        mediaMusic = lib.GetCachedMediaSong(musicID);
                    }
                }
            }
            finally
            {
                _lock.Set();
            }

            return mediaMusic;
        }

        private AutoResetEvent _lock;
        /// <summary>
        /// Keyed by device id; entries may be null, which the library lookups skip.
        /// </summary>
        private Dictionary<string, PhonTunesDeviceInfo> _devicesInfo;
    }
}
