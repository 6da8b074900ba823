using System.Windows.Controls;
using DrateVan.PhonTunes.DataModel;
using System.Windows;
using System.Diagnostics;

namespace DrateVan.PhonTunes.UserControls
{
	/// <summary>
	/// Interaction logic for TransferSucceedProVersionUserControl.xaml
	/// </summary>
	public partial class TransferSucceedProVersionUserControl : UserControl
	{

		/// <summary>
		/// The view model supplies the bindings, and Hyperlink_Click relies on it being a
		/// TransferDialogViewModel.
		/// </summary>
		public TransferSucceedProVersionUserControl(ViewModel.TransferDialogViewModel viewModel)
		{
			this.InitializeComponent();
			this.DataContext = viewModel;
		}

		/// <summary>
		/// Opens Explorer with the target device's Name, quoted, as its one argument. This requires
		/// TargetDevice to be set.
		/// </summary>
		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			ProcessStartInfo psInfo = new ProcessStartInfo("explorer.exe", string.Format("\"{0}\"", (this.DataContext as ViewModel.TransferDialogViewModel).TargetDevice.Name));
			Process.Start(psInfo);
		}


	}

}
