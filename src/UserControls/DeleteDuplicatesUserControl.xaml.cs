/*
 * WPF user control code-behind whose constructor only builds the layout declared in the paired
 * XAML.
 */
using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for DeleteDuplicatesUserControl.xaml
    /// </summary>
    public partial class DeleteDuplicatesUserControl : UserControl
    {
        public DeleteDuplicatesUserControl()
        {
            // Generated from the XAML; named child elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
