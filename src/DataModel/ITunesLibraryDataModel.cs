/*
 * Adds no members to PlayListSourceDataModel; it is a distinct subtype only.
 */
namespace DrateVan.PhonTunes.DataModel
{
    public class ITunesLibraryDataModel : PlayListSourceDataModel
    {
    }
}
