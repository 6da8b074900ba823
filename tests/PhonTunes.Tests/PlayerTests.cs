using DrateVan.PhonTunes.player;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// The player's song list as the player control keeps it from the native player's reports.
    /// Which song plays next, and where removing the current one moves, is the native player's
    /// (stubs/PTPlayer); the control itself is WPF and can't load here.
    /// </summary>
    public class PlayerTests
    {
        [Fact]
        public void SongListFollowsTheReportsForOneSongOfOneLibrary()
        {
            PlayerSongInfo songs = new PlayerSongInfo();
            foreach (var song in new[] { new { Library = 1u, Id = 7ul }, new { Library = 2u, Id = 7ul }, new { Library = 1u, Id = 8ul } })
            {
                songs.Add(new PlayerSongInfoItem(new PlayerProgressCB { iLibID = song.Library, iLibDBID = song.Id, dbAllTime = 125 }));
            }

            songs.Playing(2, 7);
            songs.SetFileErr(1, 8, 3, true);
            songs.FavoriteSong(1, 7, true);
            songs.RemoveSong(1, 7);

            Assert.Equal(2, songs.Count);
            Assert.True(songs.GetSong(2, 7).IsPlaying);
            Assert.False(songs.GetSong(2, 7).IsFavorite);
            Assert.False(songs.GetSong(1, 8).IsPlaying);
            Assert.True(songs.IsFileErr(1, 8));
            Assert.False(songs.IsFileErr(2, 7));
            Assert.Equal("02:05", songs.GetSong(1, 8).StrTime);

            songs.Playing(1, 8);
            Assert.False(songs.GetSong(2, 7).IsPlaying);
        }
    }
}
