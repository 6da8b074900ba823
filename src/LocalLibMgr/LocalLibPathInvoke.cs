using System;
using System.Runtime.InteropServices;

namespace DrateVan.PhonTunes.LocalLibMgr
{
    /// <summary>
    /// The native list of the folders whose music forms the computer's local folder library.
    /// </summary>
    public class LocalLibPathInvoke
    {
        /// <summary>
        /// Fills item with the folder at the index; nonzero past the last one.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibGetPath(UInt32 index, [In, Out] LocalLibPathItem item);

        /// <summary>
        /// Adds the folder; its id is written back into item.
        /// </summary>
        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibAddPathIn(ref LocalLibPathItem item);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibDeletePath(UInt64 id);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibRenamePath(UInt64 id, [MarshalAs(UnmanagedType.LPWStr)] string name);

        [DllImport("UILogic.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 LocalLibModifyPath(UInt64 id, [MarshalAs(UnmanagedType.LPWStr)] string path);
    }
}
