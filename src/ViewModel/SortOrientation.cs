/*
 * Two-value enum that names which direction a sort runs in.
 */
namespace DrateVan.PhonTunes.ViewModel
{
    public enum SortOrientation
    {
        Ascending,
        Descending
    }
}
