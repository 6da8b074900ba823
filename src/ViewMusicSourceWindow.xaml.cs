using System.Windows;
using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for ViewMusicSourceWindow.xaml
    /// </summary>
    public partial class ViewMusicSourceWindow : Window
    {
        /// <summary>
        /// Shows a download task's name, format, size and the site it came from; OK closes it.
        /// </summary>
        public ViewMusicSourceWindow(DownloadTaskInfoDataModel taskInfo)
        {
            InitializeComponent();
            DataContext = taskInfo;
        }
    }
}
