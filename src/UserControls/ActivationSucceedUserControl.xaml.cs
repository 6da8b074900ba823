using System.Windows.Controls;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// The page the activation window shows once a key has been accepted.
    /// </summary>
    public partial class ActivationSucceedUserControl : UserControl
    {
        public ActivationSucceedUserControl()
        {
            InitializeComponent();
        }
    }
}
