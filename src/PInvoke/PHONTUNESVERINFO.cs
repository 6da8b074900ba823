using System.Runtime.InteropServices;

namespace DrateVan.PhonTunes.PInvoke
{
    /// <summary>
    /// Version of this copy (PhoneTunesGetCurrenVerison), or the latest one the update server
    /// knows of (PhoneTunesHasUpdate, which sets iHaveNew when it is newer).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public class PHONTUNESVERINFO
    {
        public int iHaveNew;
        public uint iMajor;
        public uint iMinor;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string wzVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string wzBuild;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string wzUpdateUrl;
    }
}
