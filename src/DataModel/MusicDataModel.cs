/*
 * Holds one track's metadata for display and data binding, and routes selection and favorite
 * changes through its owning library view model and the shared transfer controller. Most
 * properties carry tag data directly, while computed ones format the duration and rating and read
 * selection state from either the selected playlist's id list or, when no playlist is selected,
 * the library's id list. Selecting or unselecting edits that list, raises a change notification,
 * and then asks the owner to update statistics and react. Almost every member dereferences Owner,
 * so it must be set before use; only IsSelectedByCurrentPlaylist checks it for null.
 */
namespace DrateVan.PhonTunes.DataModel
{
    using DrateVan.PhonTunes.Common;
    using DrateVan.PhonTunes.PInvoke;
    using DrateVan.PhonTunes.ViewModel;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Media;

    public class MusicDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for Rating, read as 0 to 100 by DisplayRating; its setter raises no change
        /// notification.
        /// </summary>
        private byte _rating;
        public event PropertyChangedEventHandler PropertyChanged;

        // Fields
        private bool _isSelected;

        // Properties
        public string Name
        {
            get;
            set;
        }

        public string File
        {
            get;
            set;
        }

        public MusicSyncState ExistedInItunes
        {
            get;
            set;
        }

        public ulong Id
        {
            get;
            set;
        }

        public string DisplaySize
        {
            get;
            set;
        }

        public string Artist
        {
            get;
            set;
        }

        public string Album
        {
            get;
            set;
        }

        public string Year
        {
            get;
            set;
        }

        public TimeSpan Duration
        {
            get;
            set;
        }

        /// <summary>
        /// Formats Duration for display, zero-padding each part to two digits, so 1h 2m 5s gives
        /// "01:02:05" and 3m 7s gives "03:07". Hours are shown only when nonzero, and an exact zero
        /// duration shows "--:--".
        /// </summary>
        public string DisplayDuration
        {
            get
            {
                if (this.Duration != TimeSpan.Zero)
                {
                    if (this.Duration.Hours > 0)
                    {
                        return string.Format("{0}:{1}:{2}", this.Duration.Hours.ToString("D2"), this.Duration.Minutes.ToString("D2"), this.Duration.Seconds.ToString("D2"));
                    }
                    else
                    {
                        return string.Format("{0}:{1}", this.Duration.Minutes.ToString("D2"), this.Duration.Seconds.ToString("D2"));
                    }
                }
                else
                {
                    return "--:--";
                }
            }
        }

        public string Genre
        {
            get;
            set;
        }

        public uint Plays
        {
            get;
            set;
        }

        public byte Rating
        {
            get
            {
                return this._rating;
            }
            set
            {
                this._rating = value;
            }
        }

        /// <summary>
        /// Scales Rating into a fraction, so a Rating of 80 reads as 0.8 and setting 0.5 stores 50;
        /// the byte cast drops any fractional part.
        /// </summary>
        public float DisplayRating
        {
            get
            {
                return this.Rating / 100.0f;
            }
            set
            {
                this.Rating = (byte)(value * 100.0f);
            }
        }

        public ImageSource AlbumImage
        {
            get;
            set;
        }

        /// <summary>
        /// Only a real change raises PropertyChanged, so setting the same value again causes no
        /// rebinding.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    this.NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public string BitRate
        {
            get;
            set;
        }

        public DateTime DateLastModified
        {
            get;
            set;
        }

        /// <summary>
        /// Recomputed from Genre on every read through UtilityHelper, so it follows Genre changes
        /// without being stored.
        /// </summary>
        public string GenreKey
        {
            get
            {
                return UtilityHelper.GetGenreKeyByValue(this.Genre);
            }
        }

        public string Format
        {
            get;
            set;
        }

        /// <summary>
        /// Determine if the music is selected in current playlist
        /// </summary>
        public bool IsSelectedByCurrentPlaylist
        {
            get
            {
                // A model without an owner has no selection context, so it reports unselected
                // rather than throwing.
                if ( this.Owner == null )
                {
                    return false;
                }

                // With no playlist selected, selection is tracked in the library-wide id set
                // rather than in a playlist list.
                if ( this.Owner.SelectedPlaylist == null )
                {
                    return this.Owner.LibraryData.SelectedMusicId.Contains(this.Id);
                }

                return this.Owner.SelectedPlaylist.SelectedMusicIdList.Contains(this.Id);
            }
        }

        /// <summary>
        /// Get or set owner of music data model
        /// </summary>
        public PhonTunesLibraryViewModel Owner
        {
            get;
            set;
        }

        /// <summary>
        /// Used for notify other objects when the property of music data model is changing
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Select the music in the current playlist.
        /// </summary>
        internal void SelectMusicInCurrentPlaylist()
        {
            // Owner must be set. The Contains check makes a repeated select a no-op, so statistics
            // are not counted twice for the same id.
            if ( this.Owner.SelectedPlaylist != null )
            {
                if ( !this.Owner.SelectedPlaylist.SelectedMusicIdList.Contains(this.Id) )
                {
                    this.Owner.SelectedPlaylist.SelectedMusicIdList.Add(this.Id);
                    // Notification comes before the owner callbacks, so bindings on this item are
                    // updated before the owner recomputes its totals with the flag true for an
                    // added item.
                    this.NotifyPropertyChanged("IsSelectedByCurrentPlaylist");
                    this.Owner.UpdateSelectionStatistics(this, true);
                    this.Owner.OnPlaylistSelectedMusicChanged();
                }
            }
            else
            {
                if ( !this.Owner.LibraryData.SelectedMusicId.Contains(this.Id) )
                {
                    this.Owner.LibraryData.SelectedMusicId.Add(this.Id);
                    this.NotifyPropertyChanged("IsSelectedByCurrentPlaylist");
                    this.Owner.UpdateSelectionStatistics(this, true);
                    this.Owner.OnPlaylistSelectedMusicChanged();
                }
            }
        }

        /// <summary>
        /// Unselect the music in the current playlist.
        /// </summary>
        internal void UnselectMusicInCurrentPlaylist()
        {
            // Mirrors SelectMusicInCurrentPlaylist. Removing an id that is not in the active list
            // does nothing, so statistics are only decremented for ids actually removed.
            if ( this.Owner.SelectedPlaylist != null )
            {
                if ( this.Owner.SelectedPlaylist.SelectedMusicIdList.Contains(this.Id) )
                {
                    this.Owner.SelectedPlaylist.SelectedMusicIdList.Remove(this.Id);
                    this.NotifyPropertyChanged("IsSelectedByCurrentPlaylist");
                    this.Owner.UpdateSelectionStatistics(this, false);
                    this.Owner.OnPlaylistSelectedMusicChanged();
                }
            }
            else
            {
                if ( this.Owner.LibraryData.SelectedMusicId.Contains(this.Id) )
                {
                    this.Owner.LibraryData.SelectedMusicId.Remove(this.Id);
                    this.NotifyPropertyChanged("IsSelectedByCurrentPlaylist");
                    this.Owner.UpdateSelectionStatistics(this, false);
                    this.Owner.OnPlaylistSelectedMusicChanged();
                }
            }
        }

        /// <summary>
        /// Lists the user playlists this track could be moved to, excluding the currently selected
        /// playlist. When no playlist is selected, all user playlists are returned.
        /// </summary>
        public System.Collections.Generic.List<PlayListDataModel> MoveTargets
        {
            get
            {
                if ( this.Owner.SelectedPlaylist != null )
                {
                    var targets = from p in this.Owner.PlaylistsViewModel
                                  where !object.Equals(this.Owner.SelectedPlaylist, p) && p.ListType == PlayListType.User
                                  select p;

                    if ( targets != null )
                    {
                        return targets.ToList();
                    }

                    return null;
                }

                var userPlaylists = from p in this.Owner.PlaylistsViewModel
                                    where p.ListType == PlayListType.User
                                    select p;

                if ( userPlaylists != null )
                {
                    return userPlaylists.ToList();
                }

                return null;
            }
        }

        /// <summary>
        /// Agrees with MoveTargets on whether any destination exists. When the selected playlist is
        /// itself a user playlist, it is excluded as a target, so more than one user playlist is
        /// needed; with exactly one user playlist that is selected, the result is false.
        /// </summary>
        public bool HasMovingTarget
        {
            get
            {
                // An empty playlist collection means no destinations, so the query is skipped.
                if ( this.Owner.PlaylistsViewModel.Count == 0 )
                {
                    return false;
                }

                var userPlaylists = from p in this.Owner.PlaylistsViewModel
                                    where p.ListType == PlayListType.User
                                    select p;

                if ( userPlaylists != null )
                {
                    if ( this.Owner.SelectedPlaylist != null )
                    {
                        if ( this.Owner.SelectedPlaylist.ListType == PlayListType.User )
                        {
                            return userPlaylists.Count() > 1;
                        }

                        return userPlaylists.Count() > 0;
                    }

                    return userPlaylists.Count() > 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Asks the transfer controller on every read using the owner's library type and this Id,
        /// so the value reflects the controller's current favorites rather than a cached flag.
        /// </summary>
        public bool IsFavorited
        {
            get
            {
                return PhonTunesMusicTransferController.GetController().CheckIfMusicIsFavorite(this.Owner.LibraryType, this.Id);
            }
        }

        /// <summary>
        /// Moving is disabled for the AndroidMTP and AndroidStorage library types and allowed for
        /// every other type.
        /// </summary>
        public bool MoveAllowed
        {
            get
            {
                return this.Owner.LibraryType != LibraryType.AndroidMTP && this.Owner.LibraryType != LibraryType.AndroidStorage;
            }
        }

        public ulong Size
        {
            get;
            set;
        }

        /// <summary>
        /// Looks up the controller's cached song record keyed by the owner's device id, library
        /// type and this Id.
        /// </summary>
        public MEDIASONG GetMediaSongFromDataModel()
        {
            return PhonTunesMusicTransferController.GetController().GetCachedMediaSong(this.Owner.LibraryData.DeviceId, this.Owner.LibraryType, this.Id);
        }

        /// <summary>
        /// Passes this model to the controller and, only on success, raises IsFavorited so bound
        /// views re-query the controller.
        /// </summary>
        public bool AddToFavorite()
        {
            if ( PhonTunesMusicTransferController.GetController().AddMusicToFavorite(
                this.Owner.LibraryData.DeviceId,
                this.Owner.LibraryType,
                this) )
            {
                this.NotifyPropertyChanged("IsFavorited");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The controller's removal call takes an array, so this single model is wrapped in a
        /// one-element array; IsFavorited is raised only when the removal reports success.
        /// </summary>
        internal bool RemoveFromFavorite()
        {
            if ( PhonTunesMusicTransferController.GetController().RemoveMusicFromFavorite(
                this.Owner.LibraryData.DeviceId,
                this.Owner.LibraryType,
                new MusicDataModel[] { this } ) )
            {
                this.NotifyPropertyChanged("IsFavorited");
                return true;
            }
            return false;
        }

        public bool HasArtwork
        {
            get;
            set;
        }
    }
}
