/*
 * Carries a device connection change to event handlers: whether the device is new and its id, both
 * fixed once by the constructor and afterwards exposed only through read-only getters.
 */
using System;
using DrateVan.PhonTunes.Common;

namespace DrateVan.PhonTunes
{
    public class IOSDeviceConnectionStateChangedEventArgs : EventArgs
    {
        public IOSDeviceConnectionStateChangedEventArgs(bool isNewDevice, string deviceId)
        {
            _isNewDevice = isNewDevice;
            _deviceId = deviceId;
        }

        private bool _isNewDevice;

        public bool IsNewDevice
        {
            get { return _isNewDevice; }
        }

        private string _deviceId;

        public string DeviceId
        {
            get { return _deviceId; }
        }
    }
}
