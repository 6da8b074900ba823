using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.player;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// The player's song list as the native player's reports, read through PlayerInvoke, keep it.
    /// PTPlayer is a WPF control and can't load here, so OnPlayerCallback below does what its
    /// callback handling does with PlayerSongInfo.
    /// </summary>
    public class PlayerTests : IDisposable
    {
        private const uint LibraryId = (uint)LibraryType.LocalFolder;

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "PhonTunesPlayer-" + Guid.NewGuid().ToString("N"));
        private readonly PlayerSongInfo _songs = new PlayerSongInfo();
        private readonly PlayerInvoke.PTPlayerCallback _callback;
        private readonly IntPtr _player;
        private PlayerCBFun _state;

        public PlayerTests()
        {
            Directory.CreateDirectory(_folder);
            _callback = OnPlayerCallback;
            _player = PlayerInvoke.PTPlayer_Init(_callback, IntPtr.Zero);
        }

        private void OnPlayerCallback(IntPtr context, int type, IntPtr pars)
        {
            PlayerProgressCB info = new PlayerProgressCB();
            Marshal.PtrToStructure(pars, info);
            switch ((PlayerCBFun)type)
            {
                case PlayerCBFun.AddSong:
                    _songs.Add(new PlayerSongInfoItem(info));
                    break;
                case PlayerCBFun.RemoveSong:
                    _songs.RemoveSong(info.iLibID, info.iLibDBID);
                    break;
                case PlayerCBFun.CBErr:
                    _songs.SetFileErr(info.iLibID, info.iLibDBID, info.iErr, true);
                    break;
                case PlayerCBFun.PlayerCBState:
                    _songs.Playing(info.iLibID, info.iLibDBID);
                    break;
            }
            if (type <= (int)PlayerCBFun.Pause)
            {
                _state = (PlayerCBFun)type;
            }
        }

        private string Current
        {
            get { return _songs.Where(s => s.IsPlaying).Select(s => s.Name).SingleOrDefault(); }
        }

        /// <summary>
        /// Adds the songs, ids from 1 in order, each with its file unless its name starts with "-".
        /// </summary>
        private void Add(params string[] names)
        {
            foreach (string name in names)
            {
                MEDIASONG song = new MEDIASONG
                {
                    dbID = (ulong)Array.IndexOf(names, name) + 1,
                    strName = name,
                    iDuration = 125,
                    strFile = Path.Combine(_folder, name + ".mp3"),
                };
                if (!name.StartsWith("-"))
                {
                    File.WriteAllText(song.strFile, name);
                }
                IntPtr songPtr = Marshal.AllocHGlobal(Marshal.SizeOf(song));
                Marshal.StructureToPtr(song, songPtr, false);
                PlayerInvoke.PTPlayer_add_song(_player, LibraryId, songPtr);
                Marshal.FreeHGlobal(songPtr);
            }
        }

        [Fact]
        public void SongAddedThenPlayedBecomesCurrent()
        {
            Add("One", "Two");
            Add("One");

            Assert.Equal(0u, PlayerInvoke.PTPlayer_play_song(_player, LibraryId, 2));

            Assert.Equal(new[] { "One", "Two" }, _songs.Select(s => s.Name).ToArray());
            Assert.Equal("Two", Current);
            Assert.Equal("02:05", _songs.GetSong(LibraryId, 2).StrTime);
            Assert.NotEqual(0u, PlayerInvoke.PTPlayer_play_song(_player, LibraryId, 3));

            PlayerInvoke.PTPlayer_pause(_player);
            Assert.Equal(PlayerCBFun.Pause, _state);
            PlayerInvoke.PTPlayer_play(_player);
            Assert.Equal(PlayerCBFun.PlayerCBState, _state);
        }

        [Fact]
        public void SongWhoseFileIsGoneIsMarkedAndStops()
        {
            Add("One", "-Gone");

            Assert.NotEqual(0u, PlayerInvoke.PTPlayer_play_song(_player, LibraryId, 2));

            Assert.True(_songs.IsFileErr(LibraryId, 2));
            Assert.False(_songs.IsFileErr(LibraryId, 1));
            Assert.Equal(PlayerCBFun.Stop, _state);
        }

        [Fact]
        public void NextAndPreviousFollowThePlayMode()
        {
            Add("One", "Two", "Three");
            PlayerInvoke.PTPlayer_play_song(_player, LibraryId, 1);

            PlayerInvoke.PTPlayer_prev_song(_player);
            Assert.Equal("Three", Current);
            PlayerInvoke.PTPlayer_next_song(_player, true);
            Assert.Equal("One", Current);

            PlayerInvoke.PTPlayer_set_play_type(_player, PlayerStyle.PlayTypeSingleCircle);
            PlayerInvoke.PTPlayer_next_song(_player, false);
            Assert.Equal("One", Current);
            PlayerInvoke.PTPlayer_next_song(_player, true);
            Assert.Equal("Two", Current);

            PlayerInvoke.PTPlayer_set_play_type(_player, PlayerStyle.PlayTypeOrder);
            PlayerInvoke.PTPlayer_next_song(_player, true);
            Assert.Equal("Three", Current);
            PlayerInvoke.PTPlayer_next_song(_player, true);
            Assert.Equal(PlayerCBFun.Stop, _state);
            PlayerInvoke.PTPlayer_play_song(_player, LibraryId, 1);
            PlayerInvoke.PTPlayer_prev_song(_player);
            Assert.Equal("One", Current);

            PlayerInvoke.PTPlayer_set_play_type(_player, PlayerStyle.PlayTypeRand);
            PlayerInvoke.PTPlayer_next_song(_player, true);
            Assert.NotEqual("One", Current);
        }

        [Fact]
        public void RemovingTheCurrentSongMovesOn()
        {
            Add("One", "Two", "Three", "Four");
            PlayerInvoke.PTPlayer_play_song(_player, LibraryId, 3);

            PlayerInvoke.PTPlayer_remove_song(_player, LibraryId, 1);
            Assert.Equal("Three", Current);
            PlayerInvoke.PTPlayer_remove_song(_player, LibraryId, 3);
            Assert.Equal("Four", Current);
            PlayerInvoke.PTPlayer_remove_song(_player, LibraryId, 4);
            Assert.Equal("Two", Current);

            PlayerInvoke.PTPlayer_remove_song(_player, LibraryId, 2);
            Assert.Empty(_songs);
            Assert.Equal(PlayerCBFun.Stop, _state);
        }

        public void Dispose()
        {
            PlayerInvoke.PTPlayer_uninit(_player);
            Directory.Delete(_folder, true);
        }
    }
}
