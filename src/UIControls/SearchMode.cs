/*
 * Sets whether a search runs at once or after a delay.
 */
namespace DrateVan.PhonTunes.UIControls
{
    public enum SearchMode
    {
        Instant,
        Delayed
    }
}
