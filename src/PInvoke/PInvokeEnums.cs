/*
 * Device, media and library kinds. LibraryType uses 0 to 5 for unknown, local and Apple sources,
 * and 100 and up for Android.
 */
namespace DrateVan.PhonTunes.PInvoke
{
    public enum DeviceType
    {
        Computer,
        iOS,
        iPod,
        Android,
        Unknown,
        /// <summary>
        /// iPad comes after Unknown, so its implicit value is 5, not 4.
        /// </summary>
        iPad
    }

    /// <summary>
    /// Kind of media counted by IOSDeviceCountSongOfMediaType.
    /// </summary>
    public enum MediaType
    {
        Music = 1
    }

    public enum LibraryType
    {
        Unknown = 0,
        LocaliTunes = 1,
        LocalFolder = 2,
        LocalFavorite = 3,
        iOSiTunes = 4,
        AppleiPod = 5,
        AndroidStorage = 100,
        AndroidMTP = 101,
        Simulated = 300
    }
}
