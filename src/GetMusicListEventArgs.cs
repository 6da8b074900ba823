/*
 * Carries the result of a music-list request for one device: its id and whether the request was
 * cancelled. Both values are fixed at construction and are read-only afterwards.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;

using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.UserControls;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes
{
    public class GetMusicListEventArgs : EventArgs
    {
        private string _deviceId;
        private bool _cancelled;

        public bool Cancelled
        {
            get
            {
                return _cancelled;
            }
        }

        public string DeviceId
        {
            get
            {
                return _deviceId;
            }
        }

        /// <summary>
        /// No validation is done here, so a null deviceId is stored and returned as it is.
        /// </summary>
        public GetMusicListEventArgs(string deviceId, bool cancelled)
        {
            _deviceId = deviceId;
            _cancelled = cancelled;
        }
    }
}
