using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Shows that something is under way, for as long as it is visible.
    /// </summary>
    public partial class ProgressRingUserControl : UserControl
    {
        public ProgressRingUserControl()
        {
            InitializeComponent();
        }
    }
}
