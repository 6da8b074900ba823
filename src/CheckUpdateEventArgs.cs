using System;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Result of an update check, raised by VersionFunctionController.CheckUpdateEnded.
    /// </summary>
    public class CheckUpdateEventArgs : EventArgs
    {
        public CheckUpdateEventArgs(CheckUpdateResult result)
        {
            Result = result;
        }

        public CheckUpdateResult Result { get; private set; }
    }
}
