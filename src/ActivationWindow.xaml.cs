/*
 * Hosts a draggable activation dialog that uses one ActivationViewModel as its DataContext and
 * also hands it to the content it shows. Once loaded, it shows an ActivationUserControl in
 * DisplayContent. The upgrade button asks the view model to activate, and if Succeeded is then
 * true it swaps in an ActivationSucceedUserControl. The close, OK and Later buttons each just
 * close the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrateVan.PhonTunes.UserControls;

using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.UIControls;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for ActivationWindow.xaml
    /// </summary>
    public partial class ActivationWindow : Window
    {
        ActivationViewModel _viewModel;

        public ActivationWindow(ActivationViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            this.DataContext = _viewModel;
            this.Loaded += new RoutedEventHandler( ActivationWindow_Loaded );
            AppName.Text = App.AppName;
            this.MouseLeftButtonDown += new MouseButtonEventHandler( ActivationWindow_MouseLeftButtonDown );
        }

        void ActivationWindow_MouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {
            // DragMove throws unless the left button is down, so it is called only while the
            // button is pressed.
            if( e.ButtonState == MouseButtonState.Pressed ) {
                this.DragMove();
            }
        }

        void ActivationWindow_Loaded( object sender, RoutedEventArgs e ) {
            // The control is built on Loaded and given the window's own view model, so the window
            // and the control bind to the same instance.
            ActivationUserControl activationControl = new ActivationUserControl( _viewModel );
            DisplayContent.Content = activationControl;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LaterButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ActivateProduct();
            // Succeeded is read only after ActivateProduct returns; when it is false, the
            // activation control stays in place.
            if ( _viewModel.Succeeded )
            {
                ActivationSucceedUserControl activationSucceedControl = new ActivationSucceedUserControl();
                DisplayContent.Content = activationSucceedControl;
            }
        }

        private void Hyperlink_Click( object sender, RoutedEventArgs e )
        {
            VersionFunctionController.GetController().OpenSupportPage();
        }
    }
}
