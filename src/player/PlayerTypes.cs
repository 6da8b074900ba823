/*
 * Player contracts: an interface that a window implements to handle style selection, volume and
 * per-song actions keyed by library ID and song ID, plus callback kinds and play-order styles.
 */
namespace DrateVan.PhonTunes.player
{
    public interface IPlayerStyleSelectImp
    {
        void WndPlayderStyleSelect( PlayerStyle style );
        void WndAdjustVolume( double dPer );
        void WndPlaySong( uint iLibID, ulong iSongID );
        void WndRemoveSong( uint iLibID, ulong iSongID );
        void WndAdd2Favorite( uint iLibID, ulong iSongID, bool bAdded );
        void WndShowSongProperty( uint iLibID, ulong iSongID );
    }

    public enum PlayerCBFun
    {
        /// <summary>
        /// Callback kinds are numbered from 1 to 6.
        /// </summary>
        PlayerCBState = 1,
        Stop = 2,
        Pause = 3,
        AddSong = 4,
        RemoveSong = 5,
        CBErr = 6
    }

    /// <summary>
    /// PlayerStyle starts at 1, so a zero value matches no named style.
    /// </summary>
    public enum PlayerStyle
    {
        PlayTypeListCircle = 1,
        PlayTypeRand = 2,
        PlayTypeOrder = 3,
        PlayTypeSingleCircle = 4
    }
}
