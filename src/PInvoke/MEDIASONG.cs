using System;
using System.Runtime.InteropServices;

namespace DrateVan.PhonTunes.PInvoke
{
    /// <summary>
    /// One song of a library, as the native library reads and writes it. Pack = 1, so the field
    /// order and sizes must match the native struct byte for byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public class MEDIASONG
    {
        public UInt64 dbID;
        public UInt32 iMediaType;       // MediaType
        public UInt64 iFileSize;        // bytes
        public UInt32 iDuration;        // seconds
        public UInt32 iBitRate;         // kbps
        public UInt32 iRating;          // 0 to 100
        public UInt32 iPlayCount;
        public UInt32 iYear;
        public UInt64 iModifyTime;      // seconds since 1970-01-01 UTC
        public UInt32 iHasArtwork;
        public UInt32 iTransferResult;  // result of the song in an import, 0 for success
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strSinger;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strAlbum;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strStyle;         // genre
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string strFile;
    }
}
