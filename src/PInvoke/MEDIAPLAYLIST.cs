/*
 * Mirrors a native playlist record for marshaling: sequential fields with Pack = 1 and no padding,
 * 233 bytes in total.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DrateVan.PhonTunes.PInvoke
{
#region Message body struct
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public class MEDIAPLAYLIST
    {
        public UInt32 iFileIndex;
        public byte IsMaster;
        public UInt32 iTimeStamp;
        public UInt64 id;
        public UInt32 iStringObjCount;
        public UInt16 iIsPodCast;
        public UInt32 iSortField;
        public byte iListType;
        /// <summary>
        /// Holds 100 UTF-16 characters inline (200 bytes); longer names are cut to 99 characters
        /// plus a null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string strName;
        public UInt32 iDistinguished_kind;
        public byte IsSmart;
    };
#endregion

}
