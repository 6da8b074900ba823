using System;

namespace DrateVan.PhonTunes.Common
{
    /// <summary>
    /// A native call that failed: its result code, what was being done, and the kind of error.
    /// </summary>
    public class PhonTunesCommonException : Exception
    {
        public PhonTunesCommonException(uint errorCode, string message, PhonTunesCommonErrorType errorType)
            : base(message)
        {
            ErrorCode = errorCode;
            ErrorType = errorType;
        }

        public uint ErrorCode { get; private set; }

        public PhonTunesCommonErrorType ErrorType { get; private set; }
    }
}
