// Stand-in for Microsoft Edge WebView2 (Microsoft.Web.WebView2.WinForms), a Windows-only browser engine
// that these machines lack. Only the members SeldeRix.WebGameHost calls. Initialisation always succeeds;
// the control shows the current address as text instead of rendering the page.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private Uri? _pending;

        public CoreWebView2? CoreWebView2 { get; private set; }
        public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }
        public bool CanGoBack => CoreWebView2?.CanGoBack == true;

        public Uri? Source
        {
            get => CoreWebView2 is null ? _pending : new Uri(CoreWebView2.Source);
            set
            {
                _pending = value;
                if (value != null) CoreWebView2?.Navigate(value.AbsoluteUri);
            }
        }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs>? CoreWebView2InitializationCompleted;

        /// <summary>
        /// Creates the core at once and returns a finished task, whereas WebView2 starts the
        /// browser asynchronously.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            if (CoreWebView2 is null)
            {
                CoreWebView2 = new CoreWebView2(Invalidate);
                CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs());
                if (_pending != null) CoreWebView2.Navigate(_pending.AbsoluteUri);
            }
            return Task.FromResult(0);
        }

        public void GoBack() => CoreWebView2?.GoBack();

        public void Reload() => CoreWebView2?.Reload();

        /// <summary>
        /// Draws the current address in silver where WebView2 would show the rendered page.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, CoreWebView2?.Source ?? "", Font, ClientRectangle, Color.Silver,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
