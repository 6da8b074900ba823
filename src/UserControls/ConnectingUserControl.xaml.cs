/*
 * Code-behind for a WPF user control that only loads its XAML markup.
 */
namespace DrateVan.PhonTunes.UserControls {
    using System.Windows.Controls;

    public partial class ConnectingUserControl : UserControl {

        public ConnectingUserControl() {
            InitializeComponent();
        }
    }
}
