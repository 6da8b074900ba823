/*
 * Holds the active grouping mode and exposes it as three booleans for binding; at most one of them
 * is true. Setting eType raises change notifications for all three booleans but not for eType
 * itself. Their setters ignore the assigned value, so in practice bindings can only read them.
 */
using System.ComponentModel;

namespace DrateVan.PhonTunes.UserControls
{
    public class SonglistGroupButtonShow : INotifyPropertyChanged
    {
        private SonglistGroupType _eType;
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void Notify(string PropName)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
        #endregion

        public SonglistGroupButtonShow()
        {
            // Starts in song mode, so IsSong is true before anything is set.
            _eType = SonglistGroupType.Song;
        }
        public SonglistGroupType eType
        {
            set
            {
                _eType = value;
                Notify("IsSong");
                Notify("IsArtist");
                Notify("IsAlbum");
            }
            get
            {
                return _eType;
            }
        }
        public bool IsSong
        {
            // Assigned values are discarded; the result always comes from eType.
            set
            {
              
            }
            get
            {
                if (SonglistGroupType.Song == _eType)
                    return true;
                return false;
            }
        }
        public bool IsArtist
        {
            set
            {
               
            }
            get
            {
                if (SonglistGroupType.Artist == _eType)
                    return true;
                return false;
            }
        }
        public bool IsAlbum
        {
            set
            {
               
            }
            get
            {
                if (SonglistGroupType.Album == _eType)
                    return true;
                return false;
            }
        }
    }
}
