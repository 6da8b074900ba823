/*
 * Shows a process result message purely through XAML bindings, using the given
 * PhonTunesMessageDialogViewModel as its data context, with no further code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;

using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for StyledProcessResultMessageUserControl.xaml
    /// </summary>
    public partial class StyledProcessResultMessageUserControl : UserControl
    {
        public StyledProcessResultMessageUserControl(PhonTunesMessageDialogViewModel viewModel)
        {
            InitializeComponent();

            DataContext = viewModel;
        }
    }
}
