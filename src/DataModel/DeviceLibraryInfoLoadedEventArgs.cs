/*
 * Carries the device id and library type of a device library whose info has loaded, both fixed by
 * the constructor.
 */
using System;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes.DataModel
{
    public class DeviceLibraryInfoLoadedEventArgs : EventArgs
    {
        public string DeviceId { get; private set; }
        public LibraryType LibraryType { get; private set; }

        public DeviceLibraryInfoLoadedEventArgs(string deviceId, LibraryType libType)
        {
            this.LibraryType = libType;
            this.DeviceId = deviceId;
        }
    }
}
