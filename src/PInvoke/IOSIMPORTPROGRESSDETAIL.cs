using System;
using System.Runtime.InteropServices;

namespace DrateVan.PhonTunes.PInvoke
{
    /// <summary>
    /// Progress of an import, handed to the IOSCopyFileProgress callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public class IOSIMPORTPROGRESSDETAIL
    {
        public UInt32 iPos;             // percent of the whole import
        public UInt32 iCopiedFiles;
        public UInt32 iTotalFiles;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string strFileName;
    }
}
