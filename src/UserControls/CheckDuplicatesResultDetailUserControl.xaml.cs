/*
 * Lists the duplicates held by a DisplayDuplicatesViewModel under the title text taken from
 * resources. The data context and list source are assigned in the Loaded handler, not in the
 * constructor, so binding happens when the control is loaded. Both buttons close the hosting
 * window.
 */
using System.Windows;
using System.Windows.Controls;

using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for CheckDuplicatesResultDetailUserControl.xaml
    /// </summary>
    public partial class CheckDuplicatesResultDetailUserControl : UserControl
    {
        private DisplayDuplicatesViewModel _viewModel;

        public CheckDuplicatesResultDetailUserControl(DisplayDuplicatesViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;

            Loaded += new RoutedEventHandler(CheckDuplicatesResultDetailUserControl_Loaded);

            AppName.Text = App.GetResourceForKey("Title_Display_Duplicate");
        }

        void CheckDuplicatesResultDetailUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = _viewModel;

            // The list is fed directly from the view model's Duplicates collection, separately
            // from the DataContext binding above.
            DuplicatesListView.ItemsSource = _viewModel.Duplicates;
        }

        /// <summary>
        /// Closing works only when this control is the direct content of a Window, because Parent
        /// is cast to Window before Close is called.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).Close();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as Window).Close();
        }
    }
}
