/*
 * Shows a draggable message dialog bound to a PhonTunesMessageDialogViewModel. It picks a styled
 * or plain content control from IsMessageWithStyle and takes its title from DialogTitle. Each
 * button writes a nullable DialogResult into the view model before closing: true for Yes, false
 * for No or the close button, and null for OK or any other tag. ShowWainingMsgBox builds a Yes/No
 * warning from a resource key and shows it modally over the given owner.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DrateVan.PhonTunes.UIControls;
using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.UserControls;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for MessageDialogWindow.xaml
    /// </summary>
    public partial class MessageDialogWindow : Window
    {
        PhonTunesMessageDialogViewModel _viewModel;

        public MessageDialogWindow(PhonTunesMessageDialogViewModel viewModel)
        {
            _viewModel = viewModel;
            InitializeComponent();
            this.MouseLeftButtonDown += PopupWindow_MouseLeftButtonDown;
            this.DataContext = _viewModel;

            if (_viewModel.IsMessageWithStyle)
            {
                DisplayContent.Content = new StyledProcessResultMessageUserControl(_viewModel);
            }
            else
            {
                DisplayContent.Content = new MessageDialogUserControl(_viewModel);
            }
            AppName.Text = viewModel.DialogTitle;
        }

        void PopupWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DialogResult = false;
            this.Close();
        }

        private void DialogButton_Click(object sender, RoutedEventArgs e)
        {
            // Each dialog button carries its role as a Tag string, such as "Yes", "No" or "OK".
            string s = (sender as Button).Tag.ToString();
            switch ( s )
            {
                case "Yes":
                    _viewModel.DialogResult = true;
                    break;
                case "No":
                    _viewModel.DialogResult = false;
                    break;
                case "OK":
                // OK and any tag not listed fall through to null, which keeps an acknowledgement
                // apart from an explicit Yes or No.
                default:
                    _viewModel.DialogResult = null;
                    break;
            }

            this.Close();
        }

        public static bool ShowWainingMsgBox( string strID, Window pWnd )
        {
            string strText = App.GetResourceForKey( strID );

            var viewModel = new PhonTunesMessageDialogViewModel( strText, MessageType.Warning, App.AppName, MessageDialogButtonType.YesNo, null );
            MessageDialogWindow popup = new MessageDialogWindow( viewModel );
            popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // CenterOwner needs Owner to be set, and ShowDialog blocks until a button or the close
            // button ends the dialog.
            popup.Owner = pWnd;
            popup.ShowDialog();

            // Comparing the bool? with true turns both false and null into false, so closing the
            // window counts the same as No.
            return ( viewModel.DialogResult == true );
        }
    }
}
