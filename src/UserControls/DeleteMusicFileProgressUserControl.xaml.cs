/*
 * WPF user control code-behind whose constructor only builds the visual tree declared in its XAML.
 */
namespace DrateVan.PhonTunes.UserControls {
    using System.Windows.Controls;

    public partial class DeleteMusicFileProgressUserControl : UserControl {

        public DeleteMusicFileProgressUserControl() {
            InitializeComponent();
        }
    }
}
