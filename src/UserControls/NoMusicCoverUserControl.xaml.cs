/*
 * Code-behind for a user control that turns two hyperlink clicks into the public
 * SyncingLocalFolders and AddingMusic events. The hosting view subscribes to these and decides
 * what syncing or adding music actually does.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for NoMusicCoverUserControl.xaml
    /// </summary>
    public partial class NoMusicCoverUserControl : UserControl
    {
        public event EventHandler SyncingLocalFolders;

        public event EventHandler AddingMusic;

        public NoMusicCoverUserControl()
        {
            InitializeComponent();
        }

        private void SyncLoaclMusicHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers attached, the click does nothing.
            if (SyncingLocalFolders != null)
            {
                SyncingLocalFolders(this, new EventArgs());
            }
        }

        private void AddMusicHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Same null guard as the sync link, so an unhandled click is ignored.
            if (AddingMusic != null)
            {
                AddingMusic(this, new EventArgs());
            }
        }
    }
}
