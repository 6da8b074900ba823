/*
 * Enumerations shared by view models for dialog buttons and messages, device status, downloads,
 * sorting, transfer direction, update checks and license validation.
 */
namespace DrateVan.PhonTunes.ViewModel
{
    public enum ActionType
    {
        Start,
        Cancel,
        Ok
    }

    public enum CoverImageProcess
    {
        Delete,
        Add,
        Unchanged
    }

    public enum DeviceStatusType
    {
        Ok,
        AndroidMassiveStorage,
        ConnectionFailed,
        DeviceConnecting,
        DeviceScanning
    }

    /// <summary>
    /// Ten states that follow a download from not started through connecting, suspend, resume and
    /// cancel to downloaded, cancelled or error.
    /// </summary>
    public enum DownloadStatus
    {
        NotStarted,
        Await,
        Connecting,
        Downloading,
        Downloaded,
        Suspended,
        Resuming,
        Cancelling,
        Cancelled,
        Error
    }

    public enum MessageDialogButtonType
    {
        OK,
        YesNo
    }

    public enum MessageType
    {
        Failure,
        Warning,
        OK
    }

    public enum MusicViewType
    {
        MusicView,
        AlbumView,
        ArtistView
    }

    public enum SortColumnType
    {
        /// <summary>
        /// Default sits at -1, outside the 0 to 9 range that the named columns take.
        /// </summary>
        Default = -1,
        IsSelected = 0,
        Name = 1,
        DisplayDuration = 2,
        Artist = 3,
        Rating = 4,
        Album = 5,
        Genre = 6,
        Plays = 7,
        Size = 8,
        DateLastModified = 9
    }

    public enum TaskStatus
    {
        Undownloaded,
        Downloaded,
        Failed
    }

    public enum TransferOrientation
    {
        /// <summary>
        /// FromLocal is -1, below the three destinations numbered 0 to 2.
        /// </summary>
        FromLocal = -1,
        ToDevice = 0,
        ToiTunes = 1,
        ToComputer = 2
    }

    public enum UpdateStatus
    {
        LatestVersion,
        UpdateAvailable,
        Checking,
        CheckingFailed
    }

    /// <summary>
    /// Validation outcomes that keep a bad format and a license already in use apart from a general
    /// failure.
    /// </summary>
    public enum ValidateResult
    {
        Succeed,
        FormatInvalid,
        LicenseInUse,
        Failed
    }
}
