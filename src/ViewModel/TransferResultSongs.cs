/*
 * Holds transfer results in two layers. _listData keeps the raw MEDIASONG entries read from the
 * native context, and the collection itself holds TransferResultItem wrappers for binding.
 * InitData fills only the raw layer, so BuildUIData must follow to rebuild the wrappers. Total and
 * failure counts read the raw layer, while check counts and checked selection read the wrappers.
 */
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DrateVan.PhonTunes.ViewModel
{
    public class TransferResultSongs : ObservableCollection<TransferResultItem>
    {
        public ListTransferResult _listData;
        public TransferResultSongs():base()
        {
            _listData = new ListTransferResult();
        }
        public bool IsItemExist(ulong id)
        {
            bool bExist = false;
            foreach (var item in this)
            {
                if (item.id == id)
                {
                    bExist = true;
                    break;
                }
            }
            return bExist;
        }
        public bool IsFileExist(string strFile)
        {
            bool bExist = false;
            foreach (var item in this)
            {
                if (item.FilePath == strFile)
                {
                    bExist = true;
                    break;
                }
            }
            return bExist;
        }
        public int CountCheck()
        {
            int nCount = 0;
            foreach (TransferResultItem song in this)
            {
                if(song.IsCheck)
                {
                    nCount++;
                }
            }
            return nCount;
        }
        /// <summary>
        /// Adds the same item objects to res, so check state stays shared between both collections;
        /// nothing is removed from this one.
        /// </summary>
        public void GetAllCheck(TransferResultSongs res)
        {
            foreach (TransferResultItem song in this)
            {
                if (song.IsCheck)
                {
                    res.Add(song);
                }
            }
        }
        public int CountResultTotal()
        {
            return _listData.Count();
        }
        /// <summary>
        /// Uses the items' own success rule, so codes that count as success there are never counted
        /// as failures here.
        /// </summary>
        public UInt32 CountFailNum()
        {
            UInt32 iCount = 0;
            foreach (MEDIASONG item in _listData)
            {
                if (!TransferResultItem.IsResultSuccesss(item.iTransferResult)) iCount++;
            }
            return iCount;
        }
        /// <summary>
        /// Rebuilds every wrapper, so any check a user changed returns to the default, with failed
        /// items checked.
        /// </summary>
        public void BuildUIData()
        {
            Clear();
            for (int index = 0; index < _listData.Count(); index++)
            {
                Add(new TransferResultItem(_listData[index]));
            }
        }
        /// <summary>
        /// The argument is passed on as the transfer context for the raw list, which clears and
        /// refills itself.
        /// </summary>
        public void InitData(IntPtr pDevice)
        {
            _listData.InitData(pDevice);
        }
    }
}
