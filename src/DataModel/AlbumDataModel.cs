/*
 * Declares an album model class that has only an empty constructor.
 */
namespace DrateVan.PhonTunes.DataModel
{
    public class AlbumDataModel
    {
        public AlbumDataModel()
        {
        }
    }
}
