/*
 * Builds the XAML-defined control and sets the music management view model it is given as its
 * DataContext, so its bindings read from that object.
 */
using System.Windows;
using System.Windows.Controls;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;
namespace DrateVan.PhonTunes.UserControls
{
    public partial class MusicManagementProgressUserControl : UserControl
    {
        public MusicManagementProgressUserControl(MusicManagementViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }

    }
}
