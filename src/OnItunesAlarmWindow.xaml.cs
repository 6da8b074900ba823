/*
 * Shows a small draggable notice window. Its links open the targets registered under the keys
 * "itunes" and "faqItunesInstall" through VersionFunctionController.sOpenUrl. Pressing OK with
 * checkRemind ticked records that choice through UILogicFunctionsMapping.SetNoiTunesCheck before
 * the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.Common;

namespace DrateVan.PhonTunes
{
    public partial class OnItunesAlarmWindow : Window
    {
        public OnItunesAlarmWindow()
        {
            InitializeComponent();
            MouseLeftButtonDown +=
                    (s, e) =>
                    {
                        // DragMove may only be called while the left button is held, so the state
                        // is checked first.
                        if (e.ButtonState == MouseButtonState.Pressed)
                        {
                            DragMove();
                        }
                    };
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats the unset state as
            // unchecked.
            if (checkRemind.IsChecked == true)
                UILogicFunctionsMapping.SetNoiTunesCheck();
            this.Close();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void linkDownloadItunes_Click(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.sOpenUrl("itunes");
        }

        private void checkRemind_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            VersionFunctionController.sOpenUrl("faqItunesInstall");
        }
    }
}
