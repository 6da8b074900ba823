using System.Windows.Controls;

using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for MessageDialogUserControl.xaml
    /// </summary>
    public partial class MessageDialogUserControl : UserControl
    {
        /// <summary>
        /// Body of a plain message: its icon, its text and, when the message has one, the option
        /// the user can check (read back from the view model's IsOptionChecked).
        /// </summary>
        public MessageDialogUserControl(PhonTunesMessageDialogViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }
    }
}
