using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Shows a Windows Forms WebBrowser over a WPF element: the browser fills a borderless form
    /// owned by the element's window, which follows the element's place and size. WPF content
    /// can't be drawn above it, so it is hidden whenever another view is shown.
    /// </summary>
    public class WebBrowserOverlayWF
    {
        private FrameworkElement _placementTarget;
        private Form _form;

        public WebBrowserOverlayWF(FrameworkElement placementTarget)
        {
            _placementTarget = placementTarget;
            Window owner = Window.GetWindow(placementTarget);

            WebBrowser = new WebBrowser();
            WebBrowser.Dock = DockStyle.Fill;
            WebBrowser.ScriptErrorsSuppressed = true;
            _form = new Form();
            _form.FormBorderStyle = FormBorderStyle.None;
            _form.ShowInTaskbar = false;
            _form.StartPosition = FormStartPosition.Manual;
            _form.Controls.Add(WebBrowser);

            // An owned form stays above its owner, and is minimized and closed with it.
            NativeWindow ownerWindow = new NativeWindow();
            ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
            _form.Show(ownerWindow);

            owner.LocationChanged += (s, e) => UpdateBounds();
            _placementTarget.SizeChanged += (s, e) => UpdateBounds();
            UpdateBounds();
        }

        public WebBrowser WebBrowser { get; private set; }

        public void ShofBrowser()
        {
            _form.Show();
            UpdateBounds();
        }

        public void HideBrowser()
        {
            _form.Hide();
        }

        /// <summary>
        /// PointToScreen gives device pixels, so the form matches the element at any DPI.
        /// </summary>
        private void UpdateBounds()
        {
            Point topLeft = _placementTarget.PointToScreen(new Point(0, 0));
            Point bottomRight = _placementTarget.PointToScreen(new Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight));
            _form.Bounds = new System.Drawing.Rectangle((int)topLeft.X, (int)topLeft.Y,
                (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y));
        }
    }
}
