/*
 * Event data that carries the device id and playlist id of a playlist whose load has finished;
 * both are set in the constructor and are read-only afterwards.
 */
namespace DrateVan.PhonTunes
{
    using System;

    public class PlayListLoadCompletedEventArgs : EventArgs
    {
        private String _deviceId;
        private UInt64 _playListId;

        public String DeviceId
        {
            get
            {
                return _deviceId;
            }
        }

        public UInt64 PlayListId
        {
            get
            {
                return _playListId;
            }
        }

        /// <summary>
        /// Both values are stored as given, and deviceId may be null.
        /// </summary>
        public PlayListLoadCompletedEventArgs(String deviceId, UInt64 playListId)
        {
            _deviceId = deviceId;
            _playListId = playListId;
        }
    }
}
