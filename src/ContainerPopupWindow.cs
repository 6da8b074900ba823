using System.Windows;
using System.Windows.Input;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// A borderless popup for a user control set as its Content; the control brings its own title
    /// bar and closes the window itself.
    /// </summary>
    public class ContainerPopupWindow : Window
    {
        public ContainerPopupWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;

            MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            };
        }
    }
}
