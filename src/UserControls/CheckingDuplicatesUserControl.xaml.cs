using System.Windows.Controls;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for CheckingDuplicatesUserControl.xaml
    /// </summary>
    public partial class CheckingDuplicatesUserControl : UserControl
    {
        /// <summary>
        /// Shown while the view model checks; the progress runs until the check ends.
        /// </summary>
        public CheckingDuplicatesUserControl(DisplayDuplicatesViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
