using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.player
{
    /// <summary>
    /// The player in the main window's title row, over the native player of PTPlayer.dll. Songs
    /// are addressed by library type plus song ID; the native player reports every change through
    /// its callback, and the song list and the display follow those reports.
    /// </summary>
    public partial class PTPlayer : UserControl, IPlayerStyleSelectImp
    {
        private IntPtr _player;
        private PlayerSongInfo _songs = new PlayerSongInfo();
        private PlayerPlayStyleWindow _playStyleWindow;
        private bool _isPlaying;

        // Native code calls these until Uninit, so they are kept referenced here.
        private PlayerInvoke.PTPlayerCallback _playerCallback;
        private PlayerInvoke.FavoriteDBNotify _favoriteCallback;

        public PTPlayer()
        {
            InitializeComponent();
            SongListBox.ItemsSource = _songs;

            _playerCallback = OnPlayerCallback;
            _favoriteCallback = OnFavoriteChanged;
            _player = PlayerInvoke.PTPlayer_Init(_playerCallback, IntPtr.Zero);
            PlayerInvoke.LocalLibRegistFavoriteChangeCB(_favoriteCallback, IntPtr.Zero);
        }

        /// <summary>
        /// Queues the song; a song the player holds already stays as it is.
        /// </summary>
        public void AddSong(uint iLibID, MEDIASONG song)
        {
            IntPtr songPtr = Marshal.AllocHGlobal(Marshal.SizeOf(song));
            try
            {
                Marshal.StructureToPtr(song, songPtr, false);
                PlayerInvoke.PTPlayer_add_song(_player, iLibID, songPtr);
            }
            finally
            {
                Marshal.FreeHGlobal(songPtr);
            }
        }

        /// <summary>
        /// Plays a song the player holds; AddSong must have queued it first.
        /// </summary>
        public void PlaySong(uint iLibID, ulong iSongID)
        {
            PlayerInvoke.PTPlayer_play_song(_player, iLibID, iSongID);
        }

        public void Uninit()
        {
            PlayerInvoke.LocalLibRemoveFavoriteChangeCB(_favoriteCallback, IntPtr.Zero);
            PlayerInvoke.PTPlayer_uninit(_player);
            _player = IntPtr.Zero;
        }

        #region Native callbacks

        /// <summary>
        /// pPars is valid only during the call, which may come from the player's own thread, so
        /// it is copied here and handled on the UI thread.
        /// </summary>
        private void OnPlayerCallback(IntPtr pContext, int iType, IntPtr pPars)
        {
            PlayerProgressCB info = new PlayerProgressCB();
            Marshal.PtrToStructure(pPars, info);
            Dispatcher.BeginInvoke(new Action(() => OnPlayerStateChanged((PlayerCBFun)iType, info)));
        }

        private void OnPlayerStateChanged(PlayerCBFun fun, PlayerProgressCB info)
        {
            switch (fun)
            {
                case PlayerCBFun.AddSong:
                    PlayerSongInfoItem item = new PlayerSongInfoItem(info);
                    item.IsFavorite = PlayerInvoke.IsSongInFavorite(info.iLibID, info.iLibDBID);
                    _songs.Add(item);
                    break;
                case PlayerCBFun.RemoveSong:
                    _songs.RemoveSong(info.iLibID, info.iLibDBID);
                    break;
                case PlayerCBFun.CBErr:
                    _songs.SetFileErr(info.iLibID, info.iLibDBID, info.iErr, true);
                    break;
                case PlayerCBFun.PlayerCBState:
                    _songs.Playing(info.iLibID, info.iLibDBID);
                    ShowSong(info, true);
                    break;
                case PlayerCBFun.Pause:
                case PlayerCBFun.Stop:
                    ShowSong(info, false);
                    break;
            }
        }

        private void OnFavoriteChanged(IntPtr pContext, uint iLibID, ulong iSongID, bool bAdded)
        {
            Dispatcher.BeginInvoke(new Action(() => _songs.FavoriteSong(iLibID, iSongID, bAdded)));
        }

        /// <summary>
        /// Shows the current song; an empty report (the list has run empty) clears the display.
        /// </summary>
        private void ShowSong(PlayerProgressCB info, bool isPlaying)
        {
            _isPlaying = isPlaying;
            PlayButton.Content = isPlaying ? "\u275A\u275A" : "\u25B6";
            SongNameTextBlock.Text = info.strName;
            TimeTextBlock.Text = String.Format(@"{0:mm\:ss} / {1:mm\:ss}",
                TimeSpan.FromSeconds(info.dbCurTime), TimeSpan.FromSeconds(info.dbAllTime));
            PositionSlider.Maximum = info.dbAllTime;
            PositionSlider.Value = info.dbCurTime;
        }

        #endregion Native callbacks

        #region Controls Events

        private void PlayerButton_Click(object sender, RoutedEventArgs e)
        {
            string name = (sender as FrameworkElement).Name;
            switch (name)
            {
                case "PreviousButton":
                    PlayerInvoke.PTPlayer_prev_song(_player);
                    break;
                case "PlayButton":
                    if (_isPlaying)
                    {
                        PlayerInvoke.PTPlayer_pause(_player);
                    }
                    else
                    {
                        PlayerInvoke.PTPlayer_play(_player);
                    }
                    break;
                case "NextButton":
                    PlayerInvoke.PTPlayer_next_song(_player, true);
                    break;
                case "PlayStyleButton":
                    ShowPlayStyleWindow();
                    break;
            }
        }

        /// <summary>
        /// The pop-up opens under its button, its volume slider at the player's volume.
        /// </summary>
        private void ShowPlayStyleWindow()
        {
            if (_playStyleWindow == null)
            {
                _playStyleWindow = new PlayerPlayStyleWindow(this);
                _playStyleWindow.Owner = Window.GetWindow(this);
            }
            _playStyleWindow.VolumeSlider.Value = PlayerInvoke.PTPlayer_current_volume(_player);

            Point pt = PlayStyleButton.PointToScreen(new Point(0, PlayStyleButton.ActualHeight));
            _playStyleWindow.Left = pt.X;
            _playStyleWindow.Top = pt.Y;
            _playStyleWindow.Show();
            _playStyleWindow.Activate();
        }

        private void PositionSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            PlayerInvoke.PTPlayer_set_position(_player, PositionSlider.Value);
        }

        private void OnSongItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PlayerSongInfoItem item = (sender as FrameworkElement).DataContext as PlayerSongInfoItem;
            WndPlaySong(item._cbInfo.iLibID, item._cbInfo.iLibDBID);
        }

        private void OnRemovingSong(object sender, RoutedEventArgs e)
        {
            PlayerSongInfoItem item = (sender as FrameworkElement).DataContext as PlayerSongInfoItem;
            WndRemoveSong(item._cbInfo.iLibID, item._cbInfo.iLibDBID);
        }

        private void OnShowingSongProperty(object sender, RoutedEventArgs e)
        {
            PlayerSongInfoItem item = (sender as FrameworkElement).DataContext as PlayerSongInfoItem;
            WndShowSongProperty(item._cbInfo.iLibID, item._cbInfo.iLibDBID);
        }

        /// <summary>
        /// The heart binds OneWay to IsFavorite; the event is handled so the shown state comes
        /// only from the favourite change the native side reports.
        /// </summary>
        private void OnSongFavoriteStateChanging(object sender, MouseButtonEventArgs e)
        {
            PlayerSongInfoItem item = (sender as FrameworkElement).DataContext as PlayerSongInfoItem;
            WndAdd2Favorite(item._cbInfo.iLibID, item._cbInfo.iLibDBID, !item.IsFavorite);
            e.Handled = true;
        }

        #endregion Controls Events

        #region IPlayerStyleSelectImp

        public void WndPlayderStyleSelect(PlayerStyle style)
        {
            PlayerInvoke.PTPlayer_set_play_type(_player, style);
        }

        public void WndAdjustVolume(double dPer)
        {
            PlayerInvoke.PTPlayer_set_volume(_player, (int)dPer);
        }

        public void WndPlaySong(uint iLibID, ulong iSongID)
        {
            PlaySong(iLibID, iSongID);
        }

        public void WndRemoveSong(uint iLibID, ulong iSongID)
        {
            PlayerInvoke.PTPlayer_remove_song(_player, iLibID, iSongID);
        }

        public void WndAdd2Favorite(uint iLibID, ulong iSongID, bool bAdded)
        {
            if (bAdded)
            {
                PlayerInvoke.LocalFavoriteAdd(iLibID, new[] { iSongID }, 1);
            }
            else
            {
                PlayerInvoke.LocalFavoriteDelete(iLibID, new[] { iSongID }, 1);
            }
        }

        /// <summary>
        /// Shows the information of the song, found among the songs the main window has loaded.
        /// </summary>
        public void WndShowSongProperty(uint iLibID, ulong iSongID)
        {
            App app = Application.Current as App;
            MusicDataModel music = new[] { app.MainViewModel.DeviceViewModel }.Concat(app.MainViewModel.MobileDevices)
                .Where(d => d != null)
                .SelectMany(d => d.LibrariesViewModel)
                .Where(l => (uint)l.LibraryType == iLibID)
                .SelectMany(l => l.SongsViewModel)
                .FirstOrDefault(m => m.Id == iSongID);
            if (music != null)
            {
                MusicInfoWindow window = new MusicInfoWindow(new MusicInfoViewModel(music));
                window.Owner = app.ApplicationMainWindow;
                window.ShowDialog();
            }
        }

        #endregion IPlayerStyleSelectImp
    }
}
