/*
 * Callback contracts for changes to song-list grouping and for showing transfer details, plus the
 * grouping kinds.
 */
namespace DrateVan.PhonTunes.UserControls
{
    public interface ISonglistGroupSelChangeImp
    {
        void UserChangeSonglistGroupType( SonglistGroupType eType );
    }

    public interface ITransferUIEvent
    {
        void TransferUIEvent_show_detail();
    }

    public enum SonglistGroupType
    {
        Album,
        Artist,
        Song
    }
}
