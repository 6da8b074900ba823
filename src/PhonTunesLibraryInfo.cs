/*
 * Holds one library's native info and three in-memory caches: songs by dbID, playlists by id, and
 * for each playlist id the ids of its songs. The caches are filled through PhonTunesDeviceInfo's
 * caching methods. Caching an id that is already present replaces the stored entry. The playlist
 * and relation dictionaries are created on first use and stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes
{
    public class PhonTunesLibraryInfo
    {
        /// <summary>
        /// 获取曲库信息
        /// </summary>
        public LIBRARYINFO LibraryInfo { get; private set; }

        /// <summary>
        /// Created in the constructor, unlike the two dictionaries below.
        /// </summary>
        public Dictionary<ulong, MEDIASONG> LibrarySongs { get; private set; }

          /// <summary>
        /// 曲库的播放列表集合
        /// </summary>
        public Dictionary<ulong, MEDIAPLAYLIST> LibraryPlaylists { get; private set; }

        /// <summary>
        /// 曲库播放列表集合与歌曲集合的关系
        /// </summary>
        public Dictionary<ulong, List<ulong>> PlaylistsSongs { get; private set; }
        
        public PhonTunesLibraryInfo(LIBRARYINFO libInfo)
        {
            this.LibraryInfo = libInfo;
            this.LibrarySongs = new Dictionary<ulong, MEDIASONG>();
        }       

        internal void CacheMediaPlaylist(MEDIAPLAYLIST playlist)
        {
            if (LibraryPlaylists == null)
            {
                this.LibraryPlaylists = new Dictionary<ulong, MEDIAPLAYLIST>();
            }
            // The indexer adds or overwrites, so re-caching a playlist with the same id keeps only
            // the latest one.
            LibraryPlaylists[playlist.id] = playlist;
               
            
        }

        /// <summary>
        /// Keeps each song id at most once per playlist, in first-added order. For example, adding
        /// 5, 7, then 5 to playlist 1 leaves [5, 7]. Contains scans the list linearly.
        /// </summary>
        internal void CacheMediaSongForPlaylist(ulong playlistId, ulong mediaSongId)
        {
            if (this.PlaylistsSongs == null)
            {
                this.PlaylistsSongs = new Dictionary<ulong, List<ulong>>();
            }

            if (this.PlaylistsSongs.ContainsKey(playlistId))
            {
                var list = this.PlaylistsSongs[playlistId];
                if (!list.Contains(mediaSongId))
                {
                    list.Add(mediaSongId);
                }
            }
            else
            {
                this.PlaylistsSongs.Add(playlistId, new List<ulong>(new ulong[] { mediaSongId }));
            }
        }

        internal void CacheMediaSong(MEDIASONG song)
        {
            if (LibrarySongs == null)
            {
                this.LibrarySongs = new Dictionary<ulong, MEDIASONG>();
            }
            // Overwrites any song already cached under the same dbID.
            this.LibrarySongs[song.dbID] = song;
            
        }

        /// <summary>
        /// Returns null when the id has not been cached.
        /// </summary>
        internal MEDIASONG GetCachedMediaSong(ulong id)
        {
            if (this.LibrarySongs.ContainsKey(id))
            {
                return this.LibrarySongs[id];
            }
            else
                return null;
        }
    }
}
