namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Result codes of the native media calls.
    /// </summary>
    public enum MediaTransferStatus : uint
    {
        Succeeded = 0,
        NotFound = 2,
        Cancelled = 6
    }
}
