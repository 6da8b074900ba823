/*
 * Maps a FilterViewType value to the icon for the album, artist or playlist view. Convert chooses
 * one of three properties, and each property loads its packed image from the Images folder on
 * first use and keeps it in its field. The same image object is then returned to every binding
 * that uses this converter instance. Values other than ByAlbums and ByArtists fall back to the
 * playlist icon, so unlike the device converter this one never returns null for a valid enum
 * value. ConvertBack is not supported.
 */
namespace DrateVan.PhonTunes.Common
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    public class FilterViewTypeToIconImageConverter : IValueConverter
    {
        #region Fields

        /// <summary>
        /// Same pack URI pattern as the device icon converter; {0} takes the image file name.
        /// </summary>
        const string APP_RESOURCE_PATH_BASE = "pack://application:,,,/Images/{0}";

        /// <summary>
        /// Cached images, created lazily by the properties below and reused afterwards.
        /// </summary>
        BitmapImage _playlistViewIconImage;
        BitmapImage _artistViewIconImage;
        BitmapImage _albumIconImage;

        #endregion

        #region Public Properties

        public BitmapImage PlaylistViewIconImage
        {
            get
            {
                // The first access loads the image and later accesses reuse it, so repeated
                // conversions do not reload the file.
                if (_playlistViewIconImage == null)
                {
                    _playlistViewIconImage = new BitmapImage();
                    _playlistViewIconImage.BeginInit();
                    _playlistViewIconImage.UriSource = new Uri(String.Format(APP_RESOURCE_PATH_BASE, "list_list_normal.png"));
                    _playlistViewIconImage.EndInit();
                }
                return _playlistViewIconImage;
            }
        }

        public BitmapImage ArtistViewImage
        {
            get
            {
                if (_artistViewIconImage == null)
                {
                    _artistViewIconImage = new BitmapImage();
                    _artistViewIconImage.BeginInit();
                    _artistViewIconImage.UriSource = new Uri(String.Format(APP_RESOURCE_PATH_BASE, "people_normal.png"));
                    _artistViewIconImage.EndInit();
                }
                return _artistViewIconImage;
            }
        }

        public BitmapImage AlbumIconImage
        {
            get
            {
                if (_albumIconImage == null)
                {
                    _albumIconImage = new BitmapImage();
                    _albumIconImage.BeginInit();
                    _albumIconImage.UriSource = new Uri(String.Format(APP_RESOURCE_PATH_BASE, "list_album_normal.png"));
                    _albumIconImage.EndInit();
                }
                return _albumIconImage;
            }
        }

        #endregion

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing to FilterViewType throws if the bound value is null or of another type.
            switch ((FilterViewType)value) { 
                case FilterViewType.ByAlbums:
                    return AlbumIconImage;
                case FilterViewType.ByArtists:
                    return ArtistViewImage;
                // None and any unlisted value both fall through to the playlist icon.
                case FilterViewType.None:
                default:
                    return PlaylistViewIconImage;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
