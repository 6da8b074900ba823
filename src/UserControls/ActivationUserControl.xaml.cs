/*
 * Binds the activation form to an ActivationViewModel and keeps the view model's upgrade and
 * invalid-licence flags in step with what is typed in the licence code text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    using DrateVan.PhonTunes.ViewModel;

    /// <summary>
    /// Interaction logic for ActivationUserControl.xaml
    /// </summary>
    public partial class ActivationUserControl : UserControl
    {
        private ActivationViewModel _viewModel;

        public ActivationUserControl(ActivationViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            DataContext = _viewModel;
        }

        private void LicenseCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Upgrading is enabled only when the trimmed code is exactly 29 characters long. Every
            // edit also clears the invalid-licence flag, so an earlier rejection is not shown
            // against new input.
            _viewModel.CanUpgrade = (LicenseCodeTextBox.Text.Trim().Length == 29);
            _viewModel.IsLicenseInvalid = false;
        }

        private void PurchaseHyperlink_Click(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.GetController().OpenPurchasePage();
        }
    }
}
