/*
 * Window that shows a track's details from the given MusicInfoViewModel, which becomes the
 * DataContext for bindings. A left press anywhere moves the window, and both buttons close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for MusicInfoWindow.xaml
    /// </summary>
    public partial class MusicInfoWindow : Window
    {
        MusicInfoViewModel _viewModel;
        public MusicInfoWindow(MusicInfoViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            AppName.Text = App.AppName;
            this.Loaded += new RoutedEventHandler(MusicInfoWindow_Loaded);
            // Any left press on the window surface starts DragMove.
            this.MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
        }
        void MusicInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The cover thumbnail starts loading only once the window has loaded, not in the
            // constructor.
            _viewModel.BeginGetCoverThumbnail();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
