/*
 * Tests saving song properties through the controller's UpdateMusicProperties on a phone set up by
 * the fixture. Each test then reads the stored song back with IOSDeviceGetSong, and its artwork
 * with IOSDeviceGetSongPic. RefreshLibrary is called before tags or flags are read from the
 * library. The cases are a tag and rating edit, a cover that is added, kept through an Unchanged
 * save and then deleted, and a save that fails once the song's file is gone.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// The save of the song properties window, from the controller down. The view model and
    /// MusicDataModel hold WPF images and can't load here, so the songs are read back through the
    /// native calls the controller makes.
    /// </summary>
    [Collection("Device layer")]
    public class SongPropertiesTests
    {
        private readonly DeviceRootFixture _devices;
        private readonly PhonTunesMusicTransferController _controller;

        public SongPropertiesTests(DeviceRootFixture devices)
        {
            _devices = devices;
            _controller = devices.Controller;
        }

        [Fact]
        public void EditedTagsAndRatingAreSavedAndReadBackFromTheLibrary()
        {
            _devices.AddPhone("Ida iPhone", "Artist/Album/Song.mp3");
            MEDIASONG song = ReadSong("Ida iPhone");
            // DisplayRating 0.8 is stored as iRating 80, as the last assert checks, so the library
            // keeps ratings on a 0 to 100 scale.
            PropertyInfo properties = new PropertyInfo { Name = "Road", Artist = "Ann", Album = "Trips", Genre = "Rock", File = song.strFile, DisplayRating = 0.8f };

            // The controller calls return 0 on success; any other value is a failure.
            Assert.Equal(0u, Save("Ida iPhone", song.dbID, properties, CoverImageProcess.Unchanged, null));
            Assert.Equal(0u, _controller.RefreshLibrary("Ida iPhone", LibraryType.iOSiTunes));

            MEDIASONG saved = ReadSong("Ida iPhone");
            Assert.Equal(new[] { "Road", "Ann", "Trips", "Rock" }, new[] { saved.strName, saved.strSinger, saved.strAlbum, saved.strStyle });
            Assert.Equal(80u, saved.iRating);
        }

        [Fact]
        public void CoverIsAddedKeptThroughATagEditAndDeleted()
        {
            _devices.AddPhone("Jon iPhone", "Album/Song.mp3", "Album/cover.jpg");
            MEDIASONG song = ReadSong("Jon iPhone");
            PropertyInfo properties = new PropertyInfo { Name = "Song", Artist = "", Album = "Album", Genre = "", File = song.strFile };
            byte[] picture = { 1, 2, 3 };

            Assert.Equal(0u, Save("Jon iPhone", song.dbID, properties, CoverImageProcess.Add, picture));
            properties.Name = "Road";
            // A save with Unchanged and a null cover must leave the picture from the previous save
            // in place; the next assert compares its bytes.
            Assert.Equal(0u, Save("Jon iPhone", song.dbID, properties, CoverImageProcess.Unchanged, null));
            Assert.Equal(picture, ReadPicture("Jon iPhone", song.strFile));

            Assert.Equal(0u, Save("Jon iPhone", song.dbID, properties, CoverImageProcess.Delete, null));
            Assert.Null(ReadPicture("Jon iPhone", song.strFile));
            // The artwork flag is read from the library's song record, so the library is refreshed
            // after the delete before it is checked.
            Assert.Equal(0u, _controller.RefreshLibrary("Jon iPhone", LibraryType.iOSiTunes));
            Assert.Equal(0u, ReadSong("Jon iPhone").iHasArtwork);
        }

        [Fact]
        public void SaveOfASongTheDeviceNoLongerHasFails()
        {
            _devices.AddPhone("Kim iPhone", "Song.mp3");
            MEDIASONG song = ReadSong("Kim iPhone");
            // The file is removed from the phone's folder and the library is refreshed, so the
            // save below targets a song the device no longer has.
            File.Delete(Path.Combine(_devices.PhonesFolder, "Kim iPhone", "Song.mp3"));
            Assert.Equal(0u, _controller.RefreshLibrary("Kim iPhone", LibraryType.iOSiTunes));

            PropertyInfo properties = new PropertyInfo { Name = "Road", File = song.strFile };
            Assert.NotEqual(0u, Save("Kim iPhone", song.dbID, properties, CoverImageProcess.Unchanged, null));
        }

        private uint Save(string phone, ulong songId, PropertyInfo properties, CoverImageProcess coverProcess, byte[] cover)
        {
            // Every save goes to the iOS library type, and the 0 argument is passed through as is.
            return _controller.UpdateMusicProperties(phone, LibraryType.iOSiTunes, 0, songId, properties, coverProcess, cover);
        }

        private MEDIASONG ReadSong(string phone)
        {
            // The unmanaged buffer is sized for one MEDIASONG, which the native call fills. It is
            // freed in finally even when the assert throws.
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MEDIASONG)));
            try
            {
                // Reads the song at index 0 of the device.
                Assert.Equal(0u, UILogicFunctionsMapping.IOSDeviceGetSong(_controller.GetDevicePtrById(phone), 0, buffer));
                return (MEDIASONG)Marshal.PtrToStructure(buffer, typeof(MEDIASONG));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private byte[] ReadPicture(string phone, string file)
        {
            IntPtr device = _controller.GetDevicePtrById(phone);
            uint length = 0;
            // The first call passes a null buffer only to learn the size in length, and the second
            // fills an array of that size. Null is returned when length is 0 or the second call
            // returns nonzero, which is how a deleted cover shows.
            UILogicFunctionsMapping.IOSDeviceGetSongPic(device, file, 0, null, ref length);
            byte[] picture = new byte[length];
            return length > 0 && UILogicFunctionsMapping.IOSDeviceGetSongPic(device, file, 0, picture, ref length) == 0 ? picture : null;
        }
    }
}
