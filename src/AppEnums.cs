/*
 * Result and state enumerations for update checks, downloads, music sync, transfers and error
 * kinds. PhonTunesErrorType numbers its kinds 0 to 2 and puts Unknown at -1.
 */
namespace DrateVan.PhonTunes
{
    public enum CheckUpdateResult
    {
        NoUpdate,
        HasUpdate,
        ConnectionFailed
    }

    public enum DownloadResult
    {
        Undownloaded,
        Downloaded,
        DownloadFailed
    }

    public enum MusicSyncState
    {
        MUSIC_NOTSYNC,
        MUSIC_PARTSYNC,
        MUSIC_FULLSYNC
    }

    public enum PhonTunesErrorType
    {
        DeviceConnection = 0,
        ITunesLibraryInit = 1,
        GetMusicInfo = 2,
        Unknown = -1
    }

    public enum TransferResult
    {
        AllSucceed,
        PartlySucceed,
        Failed
    }
}
