/*
 * Shows a duplicate-check result bound to a DisplayDuplicatesViewModel. On request it opens a
 * modal detail popup built on the same view model instance, so the summary and the detail read the
 * same result.
 */
using System.Windows;
using System.Windows.Controls;
using DrateVan.PhonTunes.ViewModel;
namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for CheckDuplicatesResultUserControl.xaml
    /// </summary>
    public partial class CheckDuplicatesResultUserControl : UserControl
    {
        private DisplayDuplicatesViewModel _viewModel;
        public CheckDuplicatesResultUserControl(DisplayDuplicatesViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            this.DataContext = _viewModel;
        }


        private void viewDetail_Click(object sender, RoutedEventArgs e)
        {
            ContainerPopupWindow window = new ContainerPopupWindow();
            // The popup is owned by the window found around this control, so it centres on that
            // window and stays above it.
            Window currentParentWindow = DrateVan.PhonTunes.Common.UtilityHelper.FindParentWindow(this);
            window.Content = new CheckDuplicatesResultDetailUserControl(_viewModel);
            window.Owner = currentParentWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }

    }
}
