/*
 * Builds progress event data from a native import callback. It copies the unmanaged structure at
 * pProgress into a managed IOSIMPORTPROGRESSDETAIL and then picks fields according to the numeric
 * progress type.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes
{
    public class TransferMusicProgressChangedEventArgs : EventArgs
    {
        private const int ProgressingImportType = 0;
        private const int CountingImportType = 3;

        private string _strFileName;
        private uint _percentage = 0;

        private uint _currentIndex = 0;
        private uint _filesCount = 0;

        private int _processType;

        public IOSIMPORTPROGRESSDETAIL _detail;

        public TransferMusicProgressChangedEventArgs(int iType, IntPtr pProgress)
        {
            _detail = new IOSIMPORTPROGRESSDETAIL();
            // This PtrToStructure overload fills an existing object, so IOSIMPORTPROGRESSDETAIL
            // must be a class with sequential or explicit layout. pProgress must also point at
            // memory valid for that layout.
            Marshal.PtrToStructure(pProgress, _detail);

            _processType = iType;

            // Type 0 fills the percentage, both file counters and the current file name, while
            // type 3 fills only the counters. Any other type leaves the numbers at zero and
            // MusicName null, though the raw values stay readable through the public _detail
            // field.
            if (ProgressingImportType == iType)
            {
                _percentage = _detail.iPos;
                _currentIndex = _detail.iCopiedFiles;
                _filesCount = _detail.iTotalFiles;
                _strFileName = _detail.strFileName;
            }
            else if (CountingImportType == iType)
            {
                _currentIndex = _detail.iCopiedFiles;
                _filesCount = _detail.iTotalFiles;
            }
        }

        public string MusicName { get { return _strFileName; } }

        public uint Percentage { get { return _percentage; } }

        public uint CurrentFileIndex { get { return _currentIndex; } }

        public uint FileCount { get { return _filesCount; } }

        public int ProcessType { get { return _processType; } }
    }
}
