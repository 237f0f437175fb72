// Stand-in for Microsoft Edge WebView2 (Microsoft.Web.WebView2.Core), a Windows-only browser engine that
// these machines lack. Only the members SeldeRix.WebGameHost calls. It renders no page: navigation
// raises NavigationStarting (a cancel is honoured), then sets Source and raises SourceChanged, and keeps
// a history for going back. The page-side events are declared for the host to subscribe and never raised.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public sealed class CoreWebView2Environment
    {
        /// <summary>
        /// Ignores all three arguments and always succeeds, whereas WebView2 looks for the
        /// installed Edge runtime and fails when none is found.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder, string? userDataFolder, object? options) =>
            Task.FromResult(new CoreWebView2Environment());
    }

    public sealed class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    public sealed class CoreWebView2
    {
        private readonly Stack<string> _history = new Stack<string>();
        private readonly Action _changed;

        internal CoreWebView2(Action changed) => _changed = changed;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string Source { get; private set; } = "about:blank";
        /// <summary>
        /// Always false, since no page is shown.
        /// </summary>
        public bool ContainsFullScreenElement => false;
        internal bool CanGoBack => _history.Count > 0;

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
        public event EventHandler<CoreWebView2SourceChangedEventArgs>? SourceChanged;
        public event EventHandler<object>? ContainsFullScreenElementChanged;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs>? ProcessFailed;

        /// <summary>
        /// Returns a fresh id but never runs the script, which WebView2 runs in every new document.
        /// </summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript) => Task.FromResult(Guid.NewGuid().ToString());

        public void Navigate(string uri) => Go(uri, true);

        internal void GoBack()
        {
            if (CanGoBack && Go(_history.Peek(), false)) _history.Pop();
        }

        internal void Reload() => Go(Source, false);

        private bool Go(string uri, bool remember)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri);
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel) return false;
            if (remember && Source != "about:blank") _history.Push(Source);
            Source = uri;
            SourceChanged?.Invoke(this, new CoreWebView2SourceChangedEventArgs());
            _changed();
            return true;
        }
    }

    public sealed class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri) => Uri = uri;
        public string Uri { get; }
        public bool Cancel { get; set; }
    }

    public sealed class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; } = "";
        public bool Handled { get; set; }
    }

    public sealed class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        public string TryGetWebMessageAsString() => "";
    }

    public sealed class CoreWebView2SourceChangedEventArgs : EventArgs;

    public enum CoreWebView2ProcessFailedKind { BrowserProcessExited, RenderProcessExited, RenderProcessUnresponsive }

    public sealed class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; }
    }

    public sealed class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Always reports success with no exception, whereas WebView2 reports a failed start here.
        /// </summary>
        public bool IsSuccess => true;
        public Exception? InitializationException => null;
    }
}
