/*
 * Reads transfer result songs out of a native transfer context by index, stopping at the first
 * nonzero return, and keeps one entry per database ID.
 */
using System;
using System.Collections.Generic;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.Common;
using System.Runtime.InteropServices;

namespace DrateVan.PhonTunes.ViewModel
{
    public class ListTransferResult : List<MEDIASONG>
    {
        public ListTransferResult():base()
        {

        }
        public bool IsItemExist(ulong id)
        {
            bool bExist = false;
            foreach (var item in this)
            {
                // Linear scan, so adding n songs through InitData costs on the order of n squared
                // comparisons.
                if (item.dbID == id)
                {
                    bExist = true;
                    break;
                }
            }
            return bExist;
        }
        public void InitData(IntPtr pTransferCtx)
        {
            Clear();
            uint index = 0;
            UInt32 result = 0;
            do
            {
                MEDIASONG song = new MEDIASONG();
                // Each pass allocates unmanaged memory the size of MEDIASONG, copies a fresh
                // struct into it as the output buffer, reads it back on success and frees it on
                // every path.
                IntPtr pSong = Marshal.AllocHGlobal(Marshal.SizeOf(song));
                Marshal.StructureToPtr(song, pSong, false);
                UInt32 transferResult = 0;
                // The index rises by one per call. Any nonzero result ends the loop, and that is
                // also how the end of the list is found.
                result = UILogicFunctionsMapping.IOSDeviceImportGetResultSong(pTransferCtx, index++, pSong, ref transferResult);
                if (result == 0)
                {
                    Marshal.PtrToStructure(pSong, song);
                    song.iTransferResult = transferResult;
                    // The transfer result comes back through the ref argument, separate from the
                    // song buffer, and is stored on the song. A later entry with an already-seen
                    // dbID is dropped.
                    if(!IsItemExist(song.dbID))
                        Add(song);
                }
                Marshal.FreeHGlobal(pSong);
            } while (result == 0);
        }
    }
}
