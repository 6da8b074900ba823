/*
 * Small popup window for choosing how the song list is grouped: by album, artist or song. ShowType
 * places it at a point and displays the given type through the bound SonglistGroupButtonShow. A
 * button click records the new type and reports it to the ISonglistGroupSelChangeImp, and losing
 * activation hides the window. It is hidden rather than closed between uses and closes only when
 * the main window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DrateVan.PhonTunes.UIControls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for SelectSonglistGroupTypeWindow.xaml
    /// </summary>
    public partial class SelectSonglistGroupTypeWindow : Window
    {
        SonglistGroupButtonShow _songlistGroup;
        private SonglistGroupType _selGroupType = SonglistGroupType.Song;
        /// <summary>
        /// May be null; the click handler then only records the type and hides.
        /// </summary>
        ISonglistGroupSelChangeImp _imp = null;
        public SelectSonglistGroupTypeWindow(ISonglistGroupSelChangeImp imp)
        {
            InitializeComponent();
            _imp = imp;

            _songlistGroup = new SonglistGroupButtonShow(); 
            _songlistGroup.eType = _selGroupType;

            this.DataContext = _songlistGroup;

            (Application.Current as App).ApplicationMainWindow.Closed += (d, e) =>
            {
                this.Close();
            };
        }

        public void ShowType(Point pt, SonglistGroupType eType)
        {
            this.Left = pt.X;
            this.Top = pt.Y;
            // Updates only the displayed type; _selGroupType keeps its value until a button is
            // clicked.
            _songlistGroup.eType = eType;

            this.Show();
        }

        public SonglistGroupType CurGroupType
        {
            get { return _selGroupType; }
            set { _selGroupType = value; }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.Hide();
        }
        private void btnGroupByAlbum_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            string szName = btn.Name;

            // Buttons are told apart by their XAML names; an unknown name keeps the previous type
            // but still notifies and hides.
            switch (szName)
            {
                case "btnGroupByAlbum":
                    _selGroupType = SonglistGroupType.Album;
                    break;
                case "btnGroupByArtist":
                    _selGroupType = SonglistGroupType.Artist;
                    break;
                case "btnGroupBySong":
                    _selGroupType = SonglistGroupType.Song;
                    break;
                default:
                    break;
            }
            if (_imp != null)
                _imp.UserChangeSonglistGroupType(_selGroupType);
            
            this.Hide();
        }
    }
}
