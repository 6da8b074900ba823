/*
 * Record laid out for marshalling with no padding (Pack = 1). Its names and paths are inline
 * UTF-16 arrays of 100 and 260 characters, each keeping one character for the terminator.
 */
using System;
using System.Runtime.InteropServices;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes;

namespace DrateVan.PhonTunes.LocalLibMgr
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public class LocalLibPathItem
    {
        public UInt64 id;
        public UInt32 iType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strName;


        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string strPath;

        public UInt32 iSong;

        public UInt64 iSpace;



    }
}
