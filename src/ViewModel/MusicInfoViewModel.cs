/*
 * Exposes a track's file details as WPF dependency properties so a window can bind to them. The
 * constructor that takes a MusicDataModel chains to another constructor, passing the owner's
 * device id, the library type, 0 and the track. It then stores the track and fills the display
 * strings once; nothing here refreshes them later.
 */
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows;
using DrateVan.PhonTunes.DataModel;
using System.Drawing;
using System.Windows.Threading;

namespace DrateVan.PhonTunes.ViewModel
{
    public partial class MusicInfoViewModel : DependencyObject
    {
        /// <summary>
        /// Registered without metadata, so each property starts at its type's default: false for
        /// the bool, and null for the strings and the image. Each wrapper's name matches its
        /// registered name, which bindings rely on.
        /// </summary>
        public static readonly DependencyProperty HasCoverPropertyProperty = DependencyProperty.Register("HasCoverProperty", typeof(bool), typeof(MusicInfoViewModel));
        public static readonly DependencyProperty FileSizePropertyProperty = DependencyProperty.Register("FileSizeProperty", typeof(string), typeof(MusicInfoViewModel));
        public static readonly DependencyProperty FileNamePropertyProperty =  DependencyProperty.Register("FileNameProperty", typeof(string), typeof(MusicInfoViewModel));
        public static readonly DependencyProperty TagModifiedPropertyProperty = DependencyProperty.Register("TagModifiedProperty", typeof(string), typeof(MusicInfoViewModel));
        public static readonly DependencyProperty FileFormatPropertyProperty = DependencyProperty.Register("FileFormatProperty", typeof(string), typeof(MusicInfoViewModel));
        /// <summary>
        /// Despite its name, CoverUri holds a BitmapImage, not a URI.
        /// </summary>
        public static readonly DependencyProperty CoverUriProperty = DependencyProperty.Register("CoverUri", typeof(BitmapImage), typeof(MusicInfoViewModel));
        public static readonly DependencyProperty BitRateProperty = DependencyProperty.Register("BitRate", typeof(string), typeof(MusicInfoViewModel));
        MusicDataModel _music;

        public BitmapImage CoverUri
        {
            get
            {
                return (BitmapImage)GetValue(CoverUriProperty);
            }
            set
            {
                SetValue(CoverUriProperty, value);
            }
        }

        public string FileSizeProperty
        {
            get
            {
                return (string)GetValue(FileSizePropertyProperty);
            }
            set
            {
                SetValue(FileSizePropertyProperty, value);
            }
        }

        public string FileNameProperty
        {
            get
            {
                return (string)GetValue(FileNamePropertyProperty);
            }
            set
            {
                SetValue(FileNamePropertyProperty, value);
            }
        }

        public string TagModifiedProperty
        {
            get
            {
                return (string)GetValue(TagModifiedPropertyProperty);
            }
            set
            {
                SetValue(TagModifiedPropertyProperty, value);
            }
        }

        public string FileFormatProperty
        {
            get
            {
                return (string)GetValue(FileFormatPropertyProperty);
            }
            set
            {
                SetValue(FileFormatPropertyProperty, value);
            }
        }

        public string BitRate
        {
            get { return (string)GetValue(BitRateProperty); }
            set { SetValue(BitRateProperty, value); }
        }
       
        public bool HasCoverProperty
        {
            get
            {
                return (bool)GetValue(HasCoverPropertyProperty);
            }
            set
            {
                SetValue(HasCoverPropertyProperty, value);
            }
        }

        /// <summary>
        /// Leaves _music null and every property at its default.
        /// </summary>
        public MusicInfoViewModel()
        {
           
        }

        public MusicInfoViewModel(MusicDataModel music)
            : this(music.Owner.LibraryData.DeviceId, music.Owner.LibraryType, 0, music)
        {
            // _music must be assigned before InitProperty, which reads it.
            _music = music;
            InitProperty();
        }

        private void InitProperty()
        {
            // Example: Name "Song" and File "C:\music\a.mp3" give "Song.mp3" here, and ".mp3",
            // with its dot, as the format.
            FileNameProperty = _music.Name + Path.GetExtension(_music.File);
            FileFormatProperty = Path.GetExtension(_music.File);

            // In a custom format string "/" is the current culture's date separator, so the output
            // can differ by culture.
            TagModifiedProperty = _music.DateLastModified.ToString(@"dd/MM/yyyy");

            BitRate = _music.BitRate == null ? string.Empty : _music.BitRate;
            // If Size is an integer type, the division truncates, so 5,000,000 becomes "4882 KB".
            FileSizeProperty = _music.Size / 1024 + " KB";
        }
    }
}
