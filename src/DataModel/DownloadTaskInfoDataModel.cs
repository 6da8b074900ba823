/*
 * Wraps a MusicDownloadViewModel to expose its name, format and display size as labelled strings,
 * so a name of "Song" gives "Name: Song", plus the original site with no label. Each property
 * reads the view model on every get, so it returns current values, but this class raises no change
 * notifications of its own.
 */
using System.Windows;
using System.Windows.Controls;

using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.DataModel
{
    public class DownloadTaskInfoDataModel
    {
        private MusicDownloadViewModel _taskViewModel;

        public DownloadTaskInfoDataModel(MusicDownloadViewModel source)
        {
            _taskViewModel = source;
        }

        public string NameInfo
        {
            get
            {
                return string.Format("Name: {0}", _taskViewModel.Name);
            }
        }

        public string FormatInfo
        {
            get
            {
                return string.Format("Format: {0}", _taskViewModel.Format);
            }
        }

        public string SizeInfo
        {
            get
            {
                return string.Format("Size: {0}", _taskViewModel.DisplayFileSize);
            }
        }

        public string SourceInfo
        {
            get
            {
                return _taskViewModel.OriginalSite;
            }
        }
    }
}
