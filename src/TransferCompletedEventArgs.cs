using System;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// The end of a transfer run: its result, the native result code, and how many of its songs
    /// were transferred.
    /// </summary>
    public class TransferCompletedEventArgs : EventArgs
    {
        public TransferCompletedEventArgs(TransferResult result, uint resultCode, int succeededCount, int totalCount)
        {
            Result = result;
            ResultCode = resultCode;
            SucceededCount = succeededCount;
            TotalCount = totalCount;
        }

        public TransferResult Result { get; private set; }

        public uint ResultCode { get; private set; }

        public int SucceededCount { get; private set; }

        public int TotalCount { get; private set; }
    }
}
