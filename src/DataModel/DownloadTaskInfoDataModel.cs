using System.Windows;
using System.Windows.Controls;

using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.DataModel
{
    /// <summary>
    /// Label strings for a download task's details, read from the view model each time they are
    /// accessed.
    /// </summary>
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
                string name = string.Format("Name: {0}", _taskViewModel.Name);
                return name;
            }
        }

        public string FormatInfo
        {
            get
            {
                string format = string.Format("Format: {0}", _taskViewModel.Format);
                return format;
            }
        }

        public string SizeInfo
        {
            get
            {
                string size = string.Format("Size: {0}", _taskViewModel.DisplayFileSize);
                return size;
            }
        }

        /// <summary>
        /// Returned without a label, unlike the other properties.
        /// </summary>
        public string SourceInfo
        {
            get
            {
                return _taskViewModel.OriginalSite;
            }
        }
    }
}
