namespace DrateVan.PhonTunes.DataModel
{
    /// <summary>
    /// The song property a list is sorted by, and the direction.
    /// </summary>
    public class SortingCondition
    {
        public string SortBy { get; set; }

        public bool Ascending { get; set; }
    }
}
