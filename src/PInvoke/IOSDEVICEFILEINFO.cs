/*
 * Managed form of a native file-information record for native interop: path length, link count,
 * block size, type and two timestamps.
 */
namespace DrateVan.PhonTunes.PInvoke
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// With sequential layout and Pack = 1 there is no padding, so the fields take 4+4+4+4 bytes
    /// and llCreateTime starts at byte offset 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public class IOSDEVICEFILEINFO
    {
        public UInt32 dwLength;                      // 文件路径用的字节长度（包括字尾的Null字符）
        public Int32 nLinkCount;                     // 文件连接数
        public Int32 nBlockSize;                     // 文件系统每个数据块的大小
        public UInt32 enFileType;                    // 文件属性
        public UInt64 llCreateTime;                  // 创建时间，UTC时间中的秒计数
        public UInt64 llModifyTime;                  // 修改时间，UTC时间中的秒计数
    }
}
