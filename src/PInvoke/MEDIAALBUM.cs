using System;
using System.Runtime.InteropServices;

namespace DrateVan.PhonTunes.PInvoke
{
    /// <summary>
    /// The layout is 4+4+8 bytes followed by two 200-byte strings, 416 bytes in all, so field order
    /// must not change. ByValTStr keeps at most 99 characters plus the terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public class MEDIAALBUM
    {
        public UInt32 iFileIndex;       // index to MEDIAFILE structure of the media file linked to the album image
        public UInt32 imageID;         // the ID of the album image, reserved for iTunes
        public UInt64 dbID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strAlbumName;    // the title of the album
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strPlayer;       // the name of the artist
    }

}
