/*
 * Hosts the music management result view and binds it to the given MusicManagementViewModel, so
 * the XAML bindings resolve against that view model.
 */
using System.Windows;
using System.Windows.Controls;
using DrateVan.PhonTunes.ViewModel;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for MusicManagementResultUserControl.xaml
    /// </summary>
    public partial class MusicManagementResultUserControl : UserControl
    {
        public MusicManagementResultUserControl(MusicManagementViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }
    }
}
