/*
 * A WinForms WebBrowser cannot draw inside a WPF window that allows transparency, so it is shown in
 * a borderless WinForms form of its own that lies over the placement element: the form follows the
 * element's window when it moves, resizes, shows, hides or closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

namespace WebBrowserOnTransparentWindow
{
    public class WebBrowserOverlayWF
    {
        private FrameworkElement _placementTarget;
        private Window _owner;
        private WinForms.Form _form;
        private WinForms.WebBrowser _webBrowser;

        public WebBrowserOverlayWF(Border webBrowserPlacementTarget)
        {
            _placementTarget = webBrowserPlacementTarget;
            _owner = Window.GetWindow(webBrowserPlacementTarget);

            _form = new WinForms.Form();
            _form.FormBorderStyle = WinForms.FormBorderStyle.None;
            _form.ShowInTaskbar = false;
            _form.StartPosition = WinForms.FormStartPosition.Manual;
            _webBrowser = new WinForms.WebBrowser();
            _webBrowser.Dock = WinForms.DockStyle.Fill;
            _form.Controls.Add(_webBrowser);

            _owner.LocationChanged += delegate { Reposition(); };
            _placementTarget.SizeChanged += delegate { Reposition(); };
            _owner.IsVisibleChanged += delegate { UpdateVisibility(); };
            _owner.Closed += delegate { _form.Close(); };
            if (_owner.IsVisible)
            {
                UpdateVisibility();
            }
        }

        public WinForms.WebBrowser WebBrowser
        {
            get { return _webBrowser; }
        }

        private void UpdateVisibility()
        {
            if (_owner.IsVisible)
            {
                new WindowInteropHelper(_owner).EnsureHandle();
                _form.Show(new OwnerHandle(new WindowInteropHelper(_owner).Handle));
                Reposition();
            }
            else
            {
                _form.Hide();
            }
        }

        private void Reposition()
        {
            if (!_placementTarget.IsVisible || PresentationSource.FromVisual(_placementTarget) == null)
            {
                return;
            }
            Point topLeft = _placementTarget.PointToScreen(new Point(0, 0));
            Point bottomRight = _placementTarget.PointToScreen(new Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight));
            _form.Bounds = new System.Drawing.Rectangle((int)topLeft.X, (int)topLeft.Y,
                (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y));
        }

        /// <summary>
        /// WPF窗口句柄作为WinForms窗体的所有者
        /// </summary>
        private class OwnerHandle : WinForms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
