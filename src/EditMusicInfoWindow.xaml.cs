/*
 * A dialog for viewing or editing one track's info, bound either to an editable MusicInfoViewModel
 * or to a MusicInfoViewModelRaw. Each constructor sets only one of the two model fields, and the
 * handlers branch on whichever is non-null. The cover thumbnail is requested once the window has
 * loaded. Cover add or delete, genre and rating changes go only to the editable model, and Save
 * writes through it before closing. The main window owns the dialog, which opens centred on it and
 * can be dragged by any point.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DrateVan.PhonTunes.ViewModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Resources;
using System.Windows.Resources;
using DrateVan.PhonTunes.DataModel;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for EditMusicInfoWindow.xaml
    /// </summary>
    public partial class EditMusicInfoWindow : Window
    {
        /// <summary>
        /// Holds the path of the last image picked in the file dialog, or empty after a delete; it
        /// is copied into the editable model as the local cover path.
        /// </summary>
        private string _selectedImagePath;
        /// <summary>
        /// Only one of these two is set, depending on which constructor ran; the other stays null,
        /// and that null decides which branch each handler takes.
        /// </summary>
        MusicInfoViewModel _viewModel;
        MusicInfoViewModelRaw _viewModelRaw;
        /// <summary>
        /// Initializes a new instance of the <see cref="EditMusicInfoWindow"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public EditMusicInfoWindow(MusicInfoViewModel viewModel)
        {
            this.InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            this.Loaded += new RoutedEventHandler(EidtMusicInfoWindow_Loaded);
            // The title here comes from a resource lookup, while the raw constructor uses a fixed
            // string.
            AppName.Text = App.GetResourceForKey("Title_Edit_Info");
            this.MouseLeftButtonDown += new MouseButtonEventHandler(EditMusicInfoWindow_MouseLeftButtonDown);
            // Setting Owner lets CenterOwner place the dialog over the main window.
            this.Owner = (Application.Current as App).ApplicationMainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public EditMusicInfoWindow(MusicInfoViewModelRaw vRaw)
        {
            this.InitializeComponent();
            _viewModelRaw = vRaw;
            this.DataContext = vRaw;
            AppName.Text = "Info";
            this.MouseLeftButtonDown += new MouseButtonEventHandler(EditMusicInfoWindow_MouseLeftButtonDown);
            this.Loaded += new RoutedEventHandler(EidtMusicInfoWindow_Loaded);
            this.Owner = (Application.Current as App).ApplicationMainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        // move window
        void EditMusicInfoWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF's DragMove throws unless the left mouse button is down, so the drag starts only
            // while it is pressed.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        void EidtMusicInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The raw model is checked first. The fetch starts from Loaded, so it begins only
            // after the window is shown.
            if (_viewModelRaw != null)
                _viewModelRaw.BeginGetCoverThumbnail();
            else if (_viewModel != null)
                _viewModel.BeginGetCoverThumbnail();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the window blocks repeated clicks while saving. Save runs only when
            // something changed; the read-only raw view model saves nothing. If the edit failed,
            // the window stays open and is enabled again.
            this.IsEnabled = false;
            if (_viewModel != null && _viewModel.HasPropertyChanged)
            {
                _viewModel.Save();
            }
            if (_viewModel == null || !_viewModel.IsEditFailed)
            {
                this.Close();
            }
            this.IsEnabled = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void AddCoverButton_Click(object sender, RoutedEventArgs e)
        {
            // The pick is handled in the FileOk event rather than from ShowDialog's return value,
            // so cancelling the dialog leaves the cover as it was.
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.SupportMultiDottedExtensions = true;
            dialog.DefaultExt = ".jpg";
            dialog.Multiselect = false;
            string mypicture = System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            dialog.InitialDirectory = mypicture;
            dialog.FileOk += new System.ComponentModel.CancelEventHandler(dialog_FileOk);
            // One filter entry covers all four image extensions, so other file types are hidden.
            dialog.Filter = "Image Files(*.jpg;*.jpeg;*.bmp;*.png)|*.jpg;*.jpeg;*.bmp;*.png";
            dialog.ShowDialog();
        }


        void dialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The sender is the dialog itself, and with Multiselect off, FileName holds the single
            // chosen file.
            string fileName = (sender as System.Windows.Forms.OpenFileDialog).FileName;
            _selectedImagePath = fileName;
            // The bitmap is shown at once as a preview. The editable model only records the path
            // and marks the cover process as Add, and the raw model gets the preview alone.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(fileName);
            image.EndInit();
            CoverThumbnailImage.Source = image;
            if (_viewModel != null)
            {
                _viewModel.LocalCoverImageFilePath = _selectedImagePath;
                _viewModel.CoverImageProcess = CoverImageProcess.Add;
            }
            if (image != null)
                PlaceHolderImage.Visibility = Visibility.Collapsed;
        }

        private void DeleteCoverButton_Click(object sender, RoutedEventArgs e)
        {
            // Marks the cover for deletion in the editable model, then clears the preview and
            // shows the placeholder again.
            if (_viewModel != null) _viewModel.CoverImageProcess = CoverImageProcess.Delete;
            _selectedImagePath = string.Empty;
            CoverThumbnailImage.Source = null;
            PlaceHolderImage.Visibility = Visibility.Visible;
        }

        private void GenreComBoBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && _viewModel != null)
            {
                if (e.AddedItems.Count > 0)
                {
                    // Only the first newly selected item is used, and a non-string item sets Genre
                    // to null.
                    _viewModel.PropertyInfo.Genre = e.AddedItems[0] as string;
                    // Genre raises no change notice, so the text box is told to read it again.
                    genreText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                }
            }
        }

        private void ClearTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the clear area resets the rating to 0 in the editable model; with the raw
            // model nothing changes.
            if (_viewModel != null) _viewModel.PropertyInfo.DisplayRating = 0;
        }


    }
}
