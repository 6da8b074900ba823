using System;
using System.Runtime.InteropServices;

namespace DrateVan.PhonTunes.PInvoke
{
    /// <summary>
    /// Identity of a connected device (the computer is one too), filled by IOSDeviceGetDeviceInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public class IOSDEVICE_INFO
    {
        public UInt32 iDeviceType;      // DeviceType
        public Int32 iModelType;        // DataModel.DeviceModelType
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string wzDeviceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string wzName;
    }
}
