/*
 * Code-behind for the transfer-failure view, which binds to the transfer dialog view model handed
 * to its constructor.
 */
using System.Windows.Controls;
using DrateVan.PhonTunes.DataModel;
using System.Windows;

namespace DrateVan.PhonTunes.UserControls
{
	/// <summary>
	/// Interaction logic for TransferFailureDescriptionUserControl.xaml
	/// </summary>
	public partial class TransferFailureDescriptionUserControl : UserControl
	{
		public TransferFailureDescriptionUserControl(ViewModel.TransferDialogViewModel viewModel)
		{
			this.InitializeComponent();
			// The XAML's bindings resolve against this view model.
			this.DataContext = viewModel;
		}
	}
}
