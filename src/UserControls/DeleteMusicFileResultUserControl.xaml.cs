/*
 * Code-behind for a WPF user control that has no logic of its own beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// DeleteMusicFileResultUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteMusicFileResultUserControl : UserControl
    {
        public DeleteMusicFileResultUserControl()
        {
            // Builds the control's elements from its XAML, so without this call it would show
            // nothing.
            InitializeComponent();
        }
    }
}
