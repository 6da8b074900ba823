/*
 * Backs a song's info and edit view. The constructor copies the song's data model into an editable
 * PropertyInfo, display strings read straight from the original model, and Save sends edits to the
 * transfer controller only when something differs. On result 0 the edits are written back into the
 * original model and IsPropertiesSaved becomes true; any other result raises IsEditFailed. The
 * cover thumbnail is fetched on a BackgroundWorker and frozen there, so the completion handler can
 * hand it to bindings. MusicInfoViewModelRaw gives a read-only view of a native MEDIASONG and
 * takes its thumbnail from a local file.
 */
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace DrateVan.PhonTunes.ViewModel
{
    public partial class MusicInfoViewModel : INotifyPropertyChanged
    {
        #region  Member
        private const string MUSIC_NAME_KEY = "Music_Info_Name";
        private const string MUSIC_SIZE_KEY = "Music_Info_Size";
        private const string MUSIC_BR_KEY = "Music_Info_Bit_Rate";
        private const string MUSIC_FORMAT_KEY = "Music_Info_Format";
        private const string MUSIC_DM_KEY = "Music_Info_Date_Modified";
        private const string MUSIC_TYPE_KEY = "Music_Info_FileType";

        /// <summary>
        /// The unedited model. Display properties read from it, and Save overwrites it only after
        /// the controller returns 0.
        /// </summary>
        private MusicDataModel _originalMusicDataModel;
        private string _deviceId;
        private LibraryType _libraryType;
        private ulong _playlistId;
        private BitmapImage _thumbnailImageSource;
        private bool _isRatingAllowed;

        public List<string> _genreList;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Property
        #region Cover Thumbnail

        /// <summary>
        /// Thumbnail of cover image
        /// </summary>
        public BitmapImage CoverThumbnailImage
        {
            get { return _thumbnailImageSource; }
            set { SetProperty(ref _thumbnailImageSource, value, "CoverThumbnailImage"); }
        }

        /// <summary>
        /// Get thumbnail of specified music synchronously
        /// </summary>
        /// <returns></returns>
        public BitmapImage GetThumbnailCover()
        {
            var controller = PhonTunesMusicTransferController.GetController();

            // Runs on the calling thread and uses the overload without a library type, unlike the
            // background fetch below.
            return controller.GetMusicCoverThumb(_deviceId, _originalMusicDataModel.File, 120d, 120d);
        }

        /// <summary>
        /// Get thumbnail of specified music asynchronously
        /// </summary>
        public void BeginGetCoverThumbnail()
        {
            // The worker is not kept in a field. When it is started from the UI thread,
            // RunWorkerCompleted is raised back on that thread, where bound properties can be set.
            var bwGettingCoverThumbnail = new System.ComponentModel.BackgroundWorker();
            bwGettingCoverThumbnail.DoWork += new System.ComponentModel.DoWorkEventHandler(StartGettingThumbnailCoverImageSource);
            bwGettingCoverThumbnail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(EndGettingThumbnailCoverImageSource);
            bwGettingCoverThumbnail.RunWorkerAsync();
        }

        private void StartGettingThumbnailCoverImageSource(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var controller = PhonTunesMusicTransferController.GetController();

            // Uses the library type of the model's owner, not the _libraryType passed to the
            // constructor.
            var thumbnailCover = controller.GetMusicCoverThumb(_deviceId, _originalMusicDataModel.Owner.LibraryType, _originalMusicDataModel.File, 120d, 120d);
            if (thumbnailCover != null)
            {
                // Freezing lets the bitmap created on the worker thread be used from the UI
                // thread; a frozen bitmap cannot be modified afterwards.
                thumbnailCover.Freeze();
            }
            e.Result = thumbnailCover;
        }

        private void EndGettingThumbnailCoverImageSource(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // The Error check comes first because reading e.Result after a worker exception
            // rethrows it. On an error or a null result the current cover stays as it is.
            if (e.Error == null && e.Result != null)
            {
                var bitmapImage = e.Result as BitmapImage;
                if (bitmapImage != null)
                {
                    this.CoverThumbnailImage = bitmapImage;
                    // The same bitmap goes to both CoverThumbnailImage and CoverUri.
                    this.CoverUri = bitmapImage;
                }
            }
        }
        #endregion

        #region Editable

        /// <summary>
        /// Defaults the library type to iOSiTunes for callers that don't pass one.
        /// </summary>
        public MusicInfoViewModel(string deviceId, ulong playlistId, MusicDataModel dataModel, bool isRatingAllowed = true)
            : this(deviceId, LibraryType.iOSiTunes, playlistId, dataModel, isRatingAllowed)
        {
        }

        public MusicInfoViewModel(string deviceId, LibraryType libraryType, ulong playlistId, MusicDataModel dataModel, bool isRatingAllowed = true)
        {
            _deviceId = deviceId;
            _libraryType = libraryType;
            _originalMusicDataModel = dataModel;
            _playlistId = playlistId;
            _isRatingAllowed = isRatingAllowed;

            // The copy keeps the original model intact until a successful Save. Starting the cover
            // as Unchanged makes a fresh view report HasPropertyChanged as false.
            this.PropertyInfo = new PropertyInfo();
            this.PropertyInfo.CopyModel(dataModel);
            this.CoverImageProcess = CoverImageProcess.Unchanged;
        }

        public string FilePathInfo
        {
            get
            {
                return _originalMusicDataModel.File;
            }
        }

        public string OriginalName
        {
            get
            {
                return _originalMusicDataModel.Name;
            }
        }

        public string NameInfo
        {
            get
            {
                return string.Format(App.GetResourceForKey(MUSIC_NAME_KEY), _originalMusicDataModel.Name);
            }
        }

        public string SizeInfo
        {
            get
            {
                return _originalMusicDataModel.DisplaySize;
            }
        }

        public string BitRateInfo
        {
            get
            {
                return _originalMusicDataModel.BitRate;
            }
        }

        public string FormatInfo
        {
            get
            {
                return _originalMusicDataModel.Format;
            }
        }

        public string DateLastModifiedInfo
        {
            get
            {
                DateTime lastModified = _originalMusicDataModel.DateLastModified;
                // The Unix epoch marks an unknown date. DateTime.Equals compares ticks only, so
                // the stored value's Kind doesn't affect the match.
                DateTime unknownDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                if (lastModified.Equals(unknownDate))
                {
                    return string.Format(App.GetResourceForKey(MUSIC_DM_KEY), "----/--/-- --:--:--");
                }
     
                // Known dates are converted to local time and shown on a 24-hour clock.
                return string.Format(App.GetResourceForKey(MUSIC_DM_KEY), _originalMusicDataModel.DateLastModified.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"));
            }
        }

        public string FileType
        {
            get
            {
                // Strips every dot from the extension and uppercases it, so "song.mp3" gives "MP3"
                // and a path without an extension gives an empty string.
                return System.IO.Path.GetExtension(_originalMusicDataModel.File).Replace(".", "").ToUpper();
            }
        }

        public bool IsRatingAllowed
        {
            get
            {
                return _isRatingAllowed;
            }
            set
            {
                SetProperty(ref _isRatingAllowed, value, "IsRatingAllowed");
            }
        }

        public PropertyInfo PropertyInfo { get; set; }

        public bool HasPropertyChanged
        {
            get
            {
                // True when name, genre, album, artist or rating differs from the original, or
                // when CoverImageProcess is anything but Unchanged. string.Equals treats two nulls
                // as equal.
                return !(string.Equals(_originalMusicDataModel.Name, this.PropertyInfo.Name)
                    && string.Equals(_originalMusicDataModel.Genre, this.PropertyInfo.Genre)
                    && string.Equals(_originalMusicDataModel.Album, this.PropertyInfo.Album)
                    && string.Equals(_originalMusicDataModel.Artist, this.PropertyInfo.Artist)
                    && (this.PropertyInfo.Rating == _originalMusicDataModel.Rating))

                    || !(this.CoverImageProcess == CoverImageProcess.Unchanged);
            }
        }

        /// <summary>
        /// Holds 0xFFFF until Save reaches the controller call; a Save with nothing changed leaves
        /// it as it is.
        /// </summary>
        private uint _editResult = 0xFFFF;
        public uint EditResult
        {
            get
            {
                return _editResult;
            }
        }

        private bool _isEditFailed = false;
        public bool IsEditFailed
        {
            get
            {
                return _isEditFailed;
            }
            set
            {
                SetProperty(ref _isEditFailed, value, "IsEditFailed");
            }
        }

        /// <summary>
        /// Set only by a Save that returns 0, and never reset.
        /// </summary>
        private bool _isPropertiesSaved = false;
        public bool IsPropertiesSaved
        {
            get
            {
                return _isPropertiesSaved;
            }
        }

        public List<string> GenreList
        {
            get
            {
                if (_genreList == null)
                {
                    // Built once from the values of the standard genre dictionary; later reads
                    // return the same list object.
                    _genreList = new List<string>(UtilityHelper.GetStandardGenreDictionary().Values);
                }

                return _genreList;
            }
        }

        public CoverImageProcess CoverImageProcess { get; set; }
        public string LocalCoverImageFilePath { get; set; }
        #endregion
        #endregion

        #region Method

        /// <summary>
        /// Raises PropertyChanged only when object.Equals reports a change, as BindableBase does;
        /// the class derives from DependencyObject for the dependency properties of the info
        /// window.
        /// </summary>
        private bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            if (object.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            return true;
        }

        /// <summary>
        /// Save the updated property info synchronously
        /// </summary>
        public void Save()
        {
            // With nothing changed, no call is made and EditResult, IsEditFailed and
            // IsPropertiesSaved keep their current values.
            if (this.HasPropertyChanged)
            {
                // Cleared first so a failure from an earlier attempt doesn't linger through this
                // one.
                this.IsEditFailed = false;

                byte[] coverImageData = null;
                if (this.CoverImageProcess == CoverImageProcess.Add)
                {
                    // Only the Add state sends image bytes, read from the chosen local file and
                    // encoded as JPEG; every other state passes null data.
                    coverImageData = UtilityHelper.GetImageData(new BitmapImage(new Uri(this.LocalCoverImageFilePath)), ".jpg");
                }

                uint result = PhonTunesMusicTransferController.GetController()
                    .UpdateMusicProperties(_deviceId, _libraryType, _playlistId, _originalMusicDataModel.Id, this.PropertyInfo,
                        this.CoverImageProcess, coverImageData);
                _editResult = result;

                if (result == 0)
                {
                    // After this, the text fields and rating match the original again, but
                    // CoverImageProcess is not reset, so HasPropertyChanged stays true whenever
                    // the cover state was changed.
                    this.PropertyInfo.UpdateModel(_originalMusicDataModel);
                    _isPropertiesSaved = true;
                }
                else
                {
                    this.IsEditFailed = true;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Read-only counterpart built from a native MEDIASONG rather than a data model. IsEditFailed
    /// always reads false and its setter discards the value.
    /// </summary>
    public class MusicInfoViewModelRaw : BindableBase
    {
        #region Member
        public List<string> _genreList;
        private string _strFileSize;
        private string _strBitRate;

        private BitmapImage _thumbnailImageSource;
        #endregion

        #region property
        public PropertyInfo PropertyInfo { get; set; }

        public bool IsEditFailed
        {
            get
            {
                return false;
            }
            set
            {

            }
        }
        public List<string> GenreList
        {
            get
            {
                if (_genreList == null)
                {
                    _genreList = new List<string>(UtilityHelper.GetStandardGenreDictionary().Values);
                }

                return _genreList;
            }
        }
        #endregion

        #region method
        public MusicInfoViewModelRaw(MEDIASONG song)
        {
            this.PropertyInfo = new PropertyInfo();
            this.PropertyInfo.CopySongData(song);

            // Size and bit rate are formatted once at construction; a bit rate of 320 shows as
            // "320 kbps".
            _strFileSize = UtilityHelper.CalculateFileSize(song.iFileSize);
            _strBitRate = string.Format("{0} kbps", song.iBitRate);
        }

        /// <summary>
        /// Get thumbnail of specified music asynchronously for raw
        /// </summary>
        public void BeginGetCoverThumbnail()
        {
            var bwGettingCoverThumbnail = new System.ComponentModel.BackgroundWorker();
            bwGettingCoverThumbnail.DoWork += new System.ComponentModel.DoWorkEventHandler(StartGettingThumbnailCoverImageSource);
            bwGettingCoverThumbnail.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(EndGettingThumbnailCoverImageSource);
            bwGettingCoverThumbnail.RunWorkerAsync();
        }

        private void StartGettingThumbnailCoverImageSource(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The thumbnail comes from the song's local file path through a static call, not from
            // a device.
            var thumbnailCover = PhonTunesMusicTransferController.GetMusicThumbOfLocFile(this.PropertyInfo.File, 120d, 120d);
            if (thumbnailCover != null)
            {
                thumbnailCover.Freeze();
            }
            e.Result = thumbnailCover;
        }

        private void EndGettingThumbnailCoverImageSource(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A failed worker leaves the current cover in place.
            if (e.Error == null && e.Result != null)
            {
                var bitmapImage = e.Result as BitmapImage;
                if (bitmapImage != null)
                {
                    this.CoverThumbnailImage = bitmapImage;
                }
            }
        }
        #endregion

        #region Display Property
        /// <summary>
        /// File size of song
        /// </summary>
        public string SizeInfo
        {
            get
            {
                return _strFileSize;
            }

        }
        /// <summary>
        /// Bit rate of song
        /// </summary>
        public string BitRateInfo
        {
            get
            {
                return _strBitRate;
            }
        }

        /// <summary>
        /// Thumbnail of cover image
        /// </summary>
        public BitmapImage CoverThumbnailImage
        {
            get { return _thumbnailImageSource; }
            set { SetProperty(ref _thumbnailImageSource, value, "CoverThumbnailImage"); }
        }
        #endregion
    }
}
