using System.Windows.Controls;

namespace DrateVan.PhonTunes.UIControls
{
    /// <summary>
    /// The image button of the window chromes and tool bars; the code tells the buttons apart by
    /// their names.
    /// </summary>
    public class MultiStateImageButton : Button
    {
    }
}
