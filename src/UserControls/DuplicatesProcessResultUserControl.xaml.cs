/*
 * Binds its XAML to the DisplayDuplicatesViewModel passed in. The view model becomes the
 * DataContext after InitializeComponent, so the bindings declared there resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for DuplicatesProcessResultUserControl.xaml
    /// </summary>
    public partial class DuplicatesProcessResultUserControl : UserControl
    {
        private DisplayDuplicatesViewModel _viewModel;

        public DuplicatesProcessResultUserControl(DisplayDuplicatesViewModel viewModel)
        {
            _viewModel = viewModel;

            InitializeComponent();

            this.DataContext = _viewModel;
        }
    }
}
