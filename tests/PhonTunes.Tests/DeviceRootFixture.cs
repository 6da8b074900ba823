using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// The device root of the UILogic stand-in, in a folder of its own, and the controller
    /// started on it once for all the tests that reach the device layer.
    /// </summary>
    public class DeviceRootFixture : IDisposable
    {
        private readonly List<IOSDeviceConnectionStateChangedEventArgs> _changes = new List<IOSDeviceConnectionStateChangedEventArgs>();

        public DeviceRootFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "PhonTunesTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "Computer", "iTunes"));
            Environment.SetEnvironmentVariable("PHONTUNES_DEVICE_ROOT", Root);
            Controller = PhonTunesMusicTransferController.GetController();
            Controller.DeviceStateChanged += (s, e) => { lock (_changes) { _changes.Add(e); } };
            Controller.InitTransferContext();
        }

        public string Root { get; private set; }

        public PhonTunesMusicTransferController Controller { get; private set; }

        public string PhonesFolder
        {
            get { return Path.Combine(Root, "Phones"); }
        }

        /// <summary>
        /// Plugs in a phone holding the files (paths below the phone, with their text), and
        /// waits until the controller reports it.
        /// </summary>
        public void AddPhone(string name, params string[] files)
        {
            string staging = Path.Combine(Root, "staging-" + name);
            foreach (string file in files)
            {
                WriteFile(Path.Combine(staging, file), file);
            }
            Directory.CreateDirectory(staging);
            Directory.Move(staging, Path.Combine(PhonesFolder, name));
            WaitForChange(name, true);
        }

        public void WaitForChange(string deviceId, bool isNewDevice)
        {
            Assert.True(SpinWait.SpinUntil(() =>
            {
                lock (_changes)
                {
                    return _changes.Any(c => c.DeviceId == deviceId && c.IsNewDevice == isNewDevice);
                }
            }, TimeSpan.FromSeconds(10)), deviceId + " was not reported");
        }

        public static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void Dispose()
        {
            Controller.UnloadTransferContext();
            Directory.Delete(Root, true);
        }
    }

    [CollectionDefinition("Device layer")]
    public class DeviceLayerCollection : ICollectionFixture<DeviceRootFixture>
    {
    }
}
