/*
 * Update-check content placed directly inside a Window. The constructor starts CheckForUpdate on
 * the view model right away, and every button closes the parent window.
 */
using DrateVan.PhonTunes.ViewModel;
using System.Windows.Controls;
using System.Windows;

namespace DrateVan.PhonTunes.UserControls {
    public partial class CheckUpdateUserControl : UserControl {
        readonly string _cancel_Action;

        UpdateDialogViewModel _viewModel;

        public CheckUpdateUserControl( UpdateDialogViewModel viewModel ) {
            InitializeComponent();

            _cancel_Action = App.GetResourceForKey( "ActionButton_Cancel" );

            _viewModel = viewModel;
            DataContext = _viewModel;
            this.AppName.Text = App.AppName;

            _viewModel.CheckForUpdate();
        }

        private void closeButton_Click( object sender, RoutedEventArgs e ) {
            ( Parent as Window ).Close();
        }

        private void actionButton_Click( object sender, RoutedEventArgs e ) {
            // Action is compared with the localized cancel text, so CancelChecking runs only while
            // the button shows that label; otherwise the click just closes the window.
            if( _viewModel.Action == _cancel_Action )
                _viewModel.CancelChecking();

            ( Parent as Window ).Close();
        }

        private void updateNowButton_Click( object sender, RoutedEventArgs e ) {
            _viewModel.GetLatestVersion();
            ( Parent as Window ).Close();
        }
    }
}
