namespace DrateVan.PhonTunes.DataModel
{
    /// <summary>
    /// Which songs a playlist shows: those whose name, genre, artist or album hold a text, and
    /// those in a sync state. Two conditions with the same values are equal.
    /// </summary>
    public class MusicFilterCondition
    {
        public bool IsNameFilteringRequired { get; set; }

        public string NameFilterCondition { get; set; }

        public bool IsStatusFilteringRequired { get; set; }

        public MusicSyncState StatusFilterCondition { get; set; }

        public override bool Equals(object obj)
        {
            MusicFilterCondition other = obj as MusicFilterCondition;
            return other != null
                && IsNameFilteringRequired == other.IsNameFilteringRequired
                && NameFilterCondition == other.NameFilterCondition
                && IsStatusFilteringRequired == other.IsStatusFilteringRequired
                && StatusFilterCondition == other.StatusFilterCondition;
        }

        public override int GetHashCode()
        {
            return (NameFilterCondition ?? string.Empty).GetHashCode() ^ (int)StatusFilterCondition;
        }
    }
}
