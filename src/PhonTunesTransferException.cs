using System;

namespace DrateVan.PhonTunes
{
	/// <summary>
	/// Represents a recoverable sync error that can't be represent better by the regular exceptions.
	/// </summary>
	public class PhonTunesTransferException : Exception
    {

        UInt32 _errorCode = 0;

        /// <summary>
        /// Without a type or message, FriendlyErrorMessage is empty and ErrorType is Unknown.
        /// </summary>
        public PhonTunesTransferException(UInt32 errorCode)
            : this(errorCode, PhonTunesErrorType.Unknown, String.Empty)
        {
        }

		/// <summary>
		/// Creates an instance of the PhonTunesTransferException class.
		/// </summary>
        public PhonTunesTransferException(UInt32 errorCode, PhonTunesErrorType errorType, string errorMessage)
        {
            _errorCode = errorCode;
			_errorType = errorType;
            _errorMessage = errorMessage;
        }
        public string FriendlyErrorMessage
        {
            get { return _errorMessage; }
        }

        public PhonTunesErrorType ErrorType
		{
			get { return _errorType; }
		}

        /// <summary>
        /// Formatted as uppercase hex with at least two digits, for example 10 gives "0A" and 0x1F4
        /// gives "1F4".
        /// </summary>
        public string ErrorCode
        {
            get { return _errorCode.ToString("X2"); }
        }

		private PhonTunesErrorType _errorType;
		private string _errorMessage;

	}
}
