/*
 * Hosts the transfer progress view and binds it to the TransferDialogViewModel passed to its
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    using ViewModel;
    /// <summary>
    /// TransferProgressUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class TransferProgressUserControl : UserControl
    {
        private TransferDialogViewModel _viewModel;

        public TransferProgressUserControl(TransferDialogViewModel viewModel)
        {
            this.InitializeComponent();
            _viewModel = viewModel;
            // Bindings in the XAML resolve against this view model.
            this.DataContext = _viewModel;
        }
    }
}
