using System.Runtime.InteropServices;

namespace DrateVan.PhonTunes.PInvoke
{
    /// <summary>
    ///   LibraryInfo
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public class LIBRARYINFO
    {
        /// <summary>
        /// Fixed in-line buffer of 260 UTF-16 chars; longer names are cut off when marshalled.
        /// </summary>
        private const int LIB_NAME_MAX_LENGTH = 260;

        /// <summary>
        ///   Library type
        /// </summary>
        public LibraryType iLibType;

        /// <summary>
        ///   Library name
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LIB_NAME_MAX_LENGTH)]
        public string wszName;
    }
}
