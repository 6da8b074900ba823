using System.Windows.Controls;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for TransferPrepareUserControl.xaml
    /// </summary>
    public partial class TransferPrepareUserControl : UserControl
    {
        /// <summary>
        /// The first page of a transfer into a library: what is transferred and where to, the
        /// playlist to add it to, and what the trial allows.
        /// </summary>
        public TransferPrepareUserControl(TransferDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
