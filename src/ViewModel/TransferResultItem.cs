/*
 * Wraps one MEDIASONG transfer result for a bindable result list. Displayed values come from the
 * song, and IsSuccess and Status are derived from its transfer result code. Failed items start
 * checked. Only Name and IsCheck accept changes; the other setters are empty.
 */
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.ViewModel
{
    public class TransferResultItem: BindableBase
    {
        MEDIASONG _song;
        private bool _IsCheck=false;
        public TransferResultItem(MEDIASONG song)
        {
            _song = song;
            // Failed songs start checked, so by default a selection of checked items picks up the
            // failures.
            if(!IsSuccess)
                IsCheck = true;
        }
        public ulong id
        {
            get
            {
                return _song.dbID;
            }
            set
            {

            }
        }
        public string Name
        {
            get
            {
                return _song.strName;
            }
            set
            {
                // Writes directly into the wrapped song's strName field through ref.
                SetProperty(ref _song.strName, value, "Name");
            }
        }
        public string FileSize
        {
            get
            {
                return UtilityHelper.CalculateFileSize(_song.iFileSize);
            }
            set
            {

            }
        }
        public string FilePath
        {
            get
            {
                return _song.strFile;
            }
            set
            {

            }
        }
        public string Tartget
        {
            get
            {
                return "";
            }
            set
            {

            }
        }
        public static bool IsResultSuccesss(uint iRet)
        {
            // Zero counts as success, and so does any code whose low 16 bits equal 0x16, whatever
            // the high bits hold: 0x00010016 passes and 0x00010017 does not.
            if ((iRet == 0) || ((iRet & 0x0000ffff) == 0x00000016))
                return true;
            else
                return false;
        }
        public bool IsCheck
        {
            get
            {
                return _IsCheck;
            }
            set
            {
                SetProperty(ref _IsCheck, value, "IsCheck");
            }
        }
        public bool IsSuccess
        {
            get
            {
                return IsResultSuccesss(_song.iTransferResult);
            }
            set
            {

            }
        }
        public string Status
        {
            get
            {
                string status = "";
                if (this.IsSuccess)
                {
                    status = App.GetResourceForKey("pterr_success");
                }
                else
                {
                    string failureText = App.GetResourceForKey("pterr_failure");
                    // The low 16 bits pick the resource key in lowercase hex without padding, so a
                    // result of 0x0002001A looks up "pterr_1a".
                    string strPtErr = string.Format("pterr_{0:x}", _song.iTransferResult & 0x0000ffff);
                    strPtErr = App.GetResourceForKey(strPtErr);
                    status = string.Format("{0}:{1}",failureText, strPtErr);
                }
                return status;
            }
            set
            {

            }
        }
    }
}
