/*
 * Holds the settings for one music transfer between two devices. The source and destination device
 * ids and library types are fixed by the constructor, while the playlist ids and music id lists
 * are filled in by callers afterwards.
 */
using System;
using System.Collections.Generic;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes
{
    class MusicTransferDataModel
    {
        public string SourceDeviceId { get; private set; }

        public string DestinationDeviceId { get; private set; }

        public LibraryType SourceLibraryType { get; private set; }

        public LibraryType DestinationLibraryType { get; private set; }

        public MusicTransferDataModel(string sourceDeviceId, LibraryType sourceLibType, string destinationDeviceId, LibraryType destLibType)
        {
            this.SourceDeviceId = sourceDeviceId;
            this.SourceLibraryType = sourceLibType;
            this.DestinationDeviceId = destinationDeviceId;
            this.DestinationLibraryType = destLibType;
            this.SourceMuiscIdList = new List<ulong>();
        }

        public ulong SourcePlaylistId { get; set; }

        public ulong DestinationPlaylistId { get; set; }

        public List<ulong> SourceMuiscIdList { get; set; }

        /// <summary>
        /// Unlike SourceMuiscIdList, the constructor leaves this null, so callers must assign it
        /// before using it.
        /// </summary>
        public  Dictionary<UInt64, List<UInt64>> TransferMusicLists { get; set; }
    }
}
