/*
 * Runs the controller against a shared fixture in which phones are folders under PhonesFolder and
 * deleting a folder makes its phone leave. The tests check that devices and their libraries
 * appear, that a removed phone is forgotten, and that playlists follow the library after a
 * refresh. They also check the rules for renaming and removing playlists, and that the device
 * container stays usable after calls that throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// The shared collection name keeps these tests from running in parallel with the duplicates
    /// tests, which use the same fixture and devices.
    /// </summary>
    [Collection("Device layer")]
    public class DeviceLayerTests
    {
        private readonly DeviceRootFixture _devices;
        private readonly PhonTunesMusicTransferController _controller;

        public DeviceLayerTests(DeviceRootFixture devices)
        {
            _devices = devices;
            _controller = devices.Controller;
        }

        [Fact]
        public void ComputerAndPhoneAppearWithTheirLibraries()
        {
            // The computer appears on its own, with its three local libraries in this order.
            _devices.WaitForChange("Computer", true);
            Assert.Equal(DeviceType.Computer, _controller.GetPhonTunesDeviceDataModel("Computer").DeviceType);
            Assert.Equal(new[] { LibraryType.LocaliTunes, LibraryType.LocalFolder, LibraryType.LocalFavorite },
                _controller.GetLibraries("Computer").Select(l => l.LibraryType).ToArray());

            // The asserts that follow rely on the phone being known as soon as AddPhone returns.
            _devices.AddPhone("Ann iPad", "Artist/Album/Song.mp3");

            PhonTunesDeviceDataModel phone = _controller.GetPhonTunesDeviceDataModel("Ann iPad");
            Assert.Equal("Ann iPad", phone.Name);
            Assert.Equal(DeviceType.iPad, phone.DeviceType);
            Assert.Equal(DeviceModelType.iPad, phone.DeviceModelType);
            LibraryDataModel library = Assert.Single(_controller.GetLibraries("Ann iPad"));
            Assert.Equal(LibraryType.iOSiTunes, library.LibraryType);
            Assert.Equal("Ann iPad", library.DeviceId);
        }

        [Fact]
        public void PhoneThatGoesAwayIsReportedAndForgotten()
        {
            _devices.AddPhone("Bob iPhone", "Song.mp3");

            // Deleting the phone's folder disconnects it; the wait then blocks until the departure
            // event for that id.
            Directory.Delete(Path.Combine(_devices.PhonesFolder, "Bob iPhone"), true);

            _devices.WaitForChange("Bob iPhone", false);
            // After departure the id gives an Unknown model, no libraries and a zero pointer.
            Assert.Equal(DeviceType.Unknown, _controller.GetPhonTunesDeviceDataModel("Bob iPhone").DeviceType);
            Assert.Null(_controller.GetLibraries("Bob iPhone"));
            Assert.Equal(System.IntPtr.Zero, _controller.GetDevicePtrById("Bob iPhone"));
        }

        [Fact]
        public void PlaylistListsTheSongsStillInTheLibraryAfterRefresh()
        {
            _devices.AddPhone("Cat iPhone", "A/X/one.mp3", "A/X/two.mp3", "A/X/cover.txt",
                ".playlists");
            string phone = Path.Combine(_devices.PhonesFolder, "Cat iPhone");
            // Playlist 5 lists two songs and a text file; only the two songs count once the
            // library is refreshed.
            File.WriteAllText(Path.Combine(phone, ".playlists"), "5\tRoad\tA/X/two.mp3\tA/X/one.mp3\tA/X/cover.txt\n");
            Assert.Equal(0u, _controller.RefreshLibrary("Cat iPhone", LibraryType.iOSiTunes));

            Assert.Equal(2, _controller.GetLibraryPlaylistMediaSongs("Cat iPhone", LibraryType.iOSiTunes, 5, 0).Count);

            // With one song file gone, a refresh leaves playlist 5 with only the other song.
            File.Delete(Path.Combine(phone, "A", "X", "two.mp3"));
            Assert.Equal(0u, _controller.RefreshLibrary("Cat iPhone", LibraryType.iOSiTunes));

            Assert.Single(_controller.GetLibraryPlaylistMediaSongs("Cat iPhone", LibraryType.iOSiTunes, 5, 0));
        }
    
        [Fact]
        public void PlaylistIsRenamedOnlyToAFreeNameAndRemovedOnce()
        {
            _devices.AddPhone("Dan iPhone", "Song.mp3");
            File.WriteAllText(Path.Combine(_devices.PhonesFolder, "Dan iPhone", ".playlists"), "1\tRoad\n2\tHome\n3\tWork\n");
            _controller.RefreshLibrary("Dan iPhone", LibraryType.iOSiTunes);

            // A name already taken, or one of only blanks, is refused; a free name is accepted and
            // is then taken for the other playlists.
            Assert.NotEqual(0u, _controller.RenamePlayListInLibrary("Dan iPhone", LibraryType.iOSiTunes, 1, "Home"));
            Assert.NotEqual(0u, _controller.RenamePlayListInLibrary("Dan iPhone", LibraryType.iOSiTunes, 1, "  "));
            Assert.Equal(0u, _controller.RenamePlayListInLibrary("Dan iPhone", LibraryType.iOSiTunes, 1, "Trip"));
            Assert.NotEqual(0u, _controller.RenamePlayListInLibrary("Dan iPhone", LibraryType.iOSiTunes, 3, "Trip"));

            // A playlist can be removed only once; its name becomes free, so playlist 3 may then
            // take Home.
            Assert.Equal(0u, _controller.RemovePlayListFromLibrary("Dan iPhone", LibraryType.iOSiTunes, 2));
            Assert.NotEqual(0u, _controller.RemovePlayListFromLibrary("Dan iPhone", LibraryType.iOSiTunes, 2));
            Assert.Equal(0u, _controller.RenamePlayListInLibrary("Dan iPhone", LibraryType.iOSiTunes, 3, "Home"));
        }

        [Fact]
        public void DeviceListStaysUsableAfterACallThatFails()
        {
            var devices = new PTMusicDeviceContainer();
            var device = new PhonTunesDeviceInfo(new IntPtr(1));
            devices.Add("Eve iPhone", device);

            // Each of these calls is expected to throw.
            Action[] failing =
            {
                () => devices.Add("Eve iPhone", device),
                () => devices.SourceMusicCached("Eve iPhone", new IntPtr(2), 1),
                () => devices.GetCachedMediaSong("Eve iPhone", new IntPtr(2), 1),
            };
            foreach (Action call in failing)
            {
                // Runs on another thread with a timeout: a thrown exception comes back wrapped in
                // AggregateException, while a call that hung would make Wait return false and the
                // assertion fail.
                Assert.Throws<AggregateException>(() => Task.Run(call).Wait(TimeSpan.FromSeconds(5)));
            }
            // A lookup afterwards must finish within 5 s and return the same object, so no failed
            // call left the container blocked or changed.
            Task<PhonTunesDeviceInfo> found = Task.Run(() => devices.GetDeviceInfo("Eve iPhone"));
            Assert.True(found.Wait(TimeSpan.FromSeconds(5)));
            Assert.Same(device, found.Result);
        }
    }
}
