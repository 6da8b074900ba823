/*
 * Event data for one finished download: it carries the task that ended, and MusicDownloadQueue
 * raises it through its MusicDownloaded event.
 */
using System;

namespace DrateVan.PhonTunes.ViewModel
{
    public class MusicDownloadFinishedEventArgs : EventArgs
    {
        private MusicDownloadViewModel _downloadedMusic;

        public MusicDownloadFinishedEventArgs(MusicDownloadViewModel downloadedMusic)
        {
            _downloadedMusic = downloadedMusic;
        }

        public MusicDownloadViewModel DownloadedMusic
        {
            get { return _downloadedMusic; }
        }
    }
}
