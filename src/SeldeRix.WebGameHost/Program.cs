/*
 * Hosts one web game in a WinForms window built around a WebView2 control, launched with a URL, a
 * window title and an optional "en" language flag. Main checks the arguments and runs GameForm,
 * whose Shown handler builds a WebView2 environment with a profile folder per site authority. It
 * then wires browser events and injects a page script that reports F11 and Escape back to the
 * host. Every navigation, popup and launch URL passes through AllowedUrl. Failures are appended to
 * a local log file and shown on an error panel that offers opening the game in an external
 * browser.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace SeldeRix.WebGameHost;

internal static class Program
{
    /// <summary>
    /// The per-user log lives beside the launcher data, and Log creates its folder on demand.
    /// </summary>
    private static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SeldeRix", "Launcher", "webgame-errors.log");

    /// <summary>
    /// WinForms and the WebView2 control need a single-threaded apartment UI thread.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        try
        {
            ApplicationConfiguration.Initialize();
            // Both handlers are installed before the argument checks, so UI-thread exceptions and
            // crashes on other threads are logged from the start.
            Application.ThreadException += (_, e) => Log(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
                Log(e.ExceptionObject as Exception ?? new Exception("Unknown web host exception"));

            // A second argument (the title) is required. For example, a lone valid URL, or a
            // "file:" URL with a title, only shows the warning and exits.
            if (args.Length < 2 || !AllowedUrl(args[0]))
            {
                MessageBox.Show("El enlace del juego no es válido.", "SeldeRix Web Games", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Long titles are cut to their first 130 characters, so a 200-character title keeps
            // characters 0 to 129.
            var title = args[1].Length > 130 ? args[1][..130] : args[1];
            // Only a third argument equal to "en", in any case, selects English; anything else, or
            // no third argument, keeps Spanish.
            var english = args.Length > 2 && args[2].Equals("en", StringComparison.OrdinalIgnoreCase);
            using var form = new GameForm(args[0], title, english);
            Application.Run(form);
        }
        catch (Exception exception)
        {
            Log(exception);
            MessageBox.Show("No se pudo iniciar el navegador de SeldeRix.\n\n" + exception.Message,
                "SeldeRix Web Games", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    internal static bool AllowedUrl(string url)
        => Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
           (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp) &&
           string.IsNullOrEmpty(uri.UserInfo);

    /// <summary>
    /// Appends a timestamp in universal sortable format and the exception's full text. Any I/O
    /// failure is swallowed, so callers can log from catch blocks without risking a second
    /// exception.
    /// </summary>
    internal static void Log(Exception exception)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile)!);
            File.AppendAllText(LogFile, $"[{DateTimeOffset.Now:u}] {exception}\n\n");
        }
        catch
        {
            // Logging must never block recovery from a web game.
        }
    }
}

internal sealed class GameForm : Form
{
    private readonly string _url;
    private readonly bool _english;
    private readonly WebView2 _webView = new() { Dock = DockStyle.Fill, DefaultBackgroundColor = Color.FromArgb(14, 24, 29) };
    private readonly Label _status = new() { ForeColor = Color.Silver, AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, Dock = DockStyle.Fill };
    /// <summary>
    /// _back and _reload are assigned in the constructor because their handlers reach instance
    /// state.
    /// </summary>
    private readonly Button _back;
    private readonly Button _reload;
    private readonly Panel _error = new() { Dock = DockStyle.Fill, Visible = false, BackColor = Color.FromArgb(20, 31, 37) };
    /// <summary>
    /// _toolBar is hidden while in full screen and shown again on exit.
    /// </summary>
    private TableLayoutPanel? _toolBar;
    /// <summary>
    /// _fullScreen is the only record of full-screen mode. The key handler, page messages and the
    /// HTML full-screen event all go through SetFullScreen, which keeps it in step.
    /// </summary>
    private bool _fullScreen;
    /// <summary>
    /// _previousWindowState holds the window state captured on entering full screen, so leaving
    /// restores a maximized or normal window as it was.
    /// </summary>
    private FormWindowState _previousWindowState;

    public GameForm(string url, string title, bool english)
    {
        _url = url;
        _english = english;
        Text = "SeldeRix · " + title;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(1250, 790);
        MinimumSize = new Size(900, 600);
        BackColor = Color.FromArgb(17, 27, 33);
        ForeColor = Color.White;
        // With KeyPreview set, the form sees F11 and Escape before a focused child control does.
        // Keys that the page itself receives are covered by the injected script instead.
        KeyPreview = true;

        KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.F11)
            {
                ToggleFullScreen();
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Escape && _fullScreen)
            {
                SetFullScreen(false);
                e.Handled = true;
            }
        };

        var toolBar = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            Height = 56,
            RowCount = 1,
            ColumnCount = 5,
            BackColor = Color.FromArgb(22, 36, 42),
            Padding = new Padding(10, 7, 10, 7)
        };
        // There are two fixed 48-pixel icon buttons, then the title label taking all remaining
        // width, then fixed 144- and 114-pixel columns for the two text buttons.
        toolBar.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 48));
        toolBar.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 48));
        toolBar.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        toolBar.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 144));
        toolBar.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 114));

        _back = MakeButton("←", (_, _) => { if (_webView.CanGoBack) _webView.GoBack(); });
        // The error panel is hidden only if Reload returns without throwing. Any exception is
        // ignored, leaving the panel as it was.
        _reload = MakeButton("↻", (_, _) => { try { _webView.Reload(); _error.Visible = false; } catch { } });
        var external = MakeButton(english ? "Open externally ↗" : "Abrir externo ↗", (_, _) => OpenExternal());
        var fullScreen = MakeButton(english ? "Full screen" : "Pantalla", (_, _) => ToggleFullScreen());
        _status.Text = title;
        _status.Font = new Font("Segoe UI", 10, FontStyle.Regular);
        _status.AutoEllipsis = true;
        _status.Padding = new Padding(10, 0, 8, 0);

        _toolBar = toolBar;
        toolBar.Controls.Add(_back, 0, 0);
        toolBar.Controls.Add(_reload, 1, 0);
        toolBar.Controls.Add(_status, 2, 0);
        toolBar.Controls.Add(external, 3, 0);
        toolBar.Controls.Add(fullScreen, 4, 0);

        var content = new Panel { Dock = DockStyle.Fill };
        // _webView and _error share the same Fill area; ShowError brings _error to the front to
        // cover the page.
        content.Controls.Add(_webView);
        content.Controls.Add(_error);
        Controls.Add(content);
        // The toolbar is added after the Fill panel, so WinForms docks it first along the top and
        // the content fills only the space below it.
        Controls.Add(toolBar);

        // Browser setup starts once the window is visible, so a slow or failing runtime start
        // never delays the first paint.
        Shown += async (_, _) => await InitializeBrowserAsync();
        _webView.CoreWebView2InitializationCompleted += (_, eventArgs) =>
        {
            // This handler only logs; the user-facing message comes from the catch in
            // InitializeBrowserAsync.
            if (!eventArgs.IsSuccess && eventArgs.InitializationException != null)
                Program.Log(eventArgs.InitializationException);
        };
    }

    private static Button MakeButton(string text, EventHandler onClick)
    {
        var button = new Button
        {
            Text = text,
            Dock = DockStyle.Fill,
            FlatStyle = FlatStyle.Flat,
            ForeColor = Color.White,
            BackColor = Color.FromArgb(37, 58, 66),
            Margin = new Padding(3),
            Font = new Font("Segoe UI", 9F),
            FlatAppearance = { BorderSize = 0 },
            AutoEllipsis = true,
            TextAlign = ContentAlignment.MiddleCenter
        };
        button.Click += onClick;
        return button;
    }

    private async Task InitializeBrowserAsync()
    {
        try
        {
            // Share only one WebView2 profile for the same game domain. Each game
            // family gets its own cookies/storage, while all browser windows from
            // the same portal can reuse the same hosting session.
            var origin = new Uri(_url).Authority.ToLowerInvariant();
            // The folder name is the first 16 hex characters (8 bytes) of the SHA-256 hash of the
            // lowercased authority. The authority includes a non-default port, so "Host:8080" and
            // "host:8080" share a profile while "host:8081" gets a separate one.
            var domainId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(origin))).Substring(0, 16);
            var profileFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SeldeRix", "WebView2", domainId);
            Directory.CreateDirectory(profileFolder);
            var environment = await CoreWebView2Environment.CreateAsync(null, profileFolder, null);
            // The form can be closed while an await is pending, so each await is followed by a
            // disposal check before touching controls.
            if (IsDisposed) return;

            await _webView.EnsureCoreWebView2Async(environment);
            if (IsDisposed || _webView.CoreWebView2 == null) return;

            var browser = _webView.CoreWebView2;
            browser.Settings.AreDevToolsEnabled = false;
            browser.Settings.IsStatusBarEnabled = false;
            // Messages come from the injected keydown script. The UI change is queued with
            // BeginInvoke, and the queued delegate checks for disposal again because the form may
            // close before it runs.
            browser.WebMessageReceived += (_, eventArgs) =>
            {
                try
                {
                    var message = eventArgs.TryGetWebMessageAsString();
                    if (IsDisposed || !IsHandleCreated) return;
                    if (message == "gw:fullscreen:toggle")
                        BeginInvoke(new Action(() => { if (!IsDisposed) ToggleFullScreen(); }));
                    else if (message == "gw:fullscreen:exit" && _fullScreen)
                        BeginInvoke(new Action(() => { if (!IsDisposed) SetFullScreen(false); }));
                }
                catch (Exception exception)
                {
                    // Any failure, such as reading a message that is not a string, is logged and
                    // otherwise ignored.
                    Program.Log(exception);
                }
            };

            // libES and many console games capture the Escape key internally to
            // open their game pause menu. When Escape is consumed by the page,
            // WebView2 does not request its native exit fullscreen behavior. Keep
            // Escape as a local fullscreen escape hatch and reserve a more
            // explicit F11 shortcut for entering fullscreen mode.
            await browser.AddScriptToExecuteOnDocumentCreatedAsync(@"(() => {
  document.addEventListener('keydown', (event) => {
    if (!event.isTrusted || event.repeat || !window.chrome?.webview) return;
    if (event.key === 'F11') {
      event.preventDefault();
      event.stopPropagation();
      window.chrome.webview.postMessage('gw:fullscreen:toggle');
    } else if (event.key === 'Escape') {
      window.chrome.webview.postMessage('gw:fullscreen:exit');
    }
  }, true);
})();");

            browser.NewWindowRequested += (_, args) =>
            {
                // Marking the request handled suppresses any popup window. Allowed targets load in
                // this same view instead, and other targets are dropped.
                args.Handled = true;
                if (Program.AllowedUrl(args.Uri))
                    browser.Navigate(args.Uri);
            };
            browser.NavigationStarting += (_, args) =>
            {
                // This cancels every navigation, including redirects and links, whose target is
                // not an allowed http or https URL.
                if (!Program.AllowedUrl(args.Uri)) args.Cancel = true;
            };
            browser.SourceChanged += (_, _) =>
            {
                if (Uri.TryCreate(browser.Source, UriKind.Absolute, out var uri))
                {
                    // The label shows only the host, while Tag keeps the full absolute URI.
                    _status.Text = uri.Host;
                    _status.Tag = uri.AbsoluteUri;
                }
                _back.Enabled = _webView.CanGoBack;
            };
            // This mirrors the page's HTML full-screen state onto the window, so a canvas entering
            // full screen also hides the toolbar and border.
            browser.ContainsFullScreenElementChanged += (_, _) =>
            {
                // HTML fullscreen on the canvas element is also a good way to
                // make a retro web console occupy the whole window.
                if (!IsDisposed && IsHandleCreated)
                    BeginInvoke(new Action(() => SetFullScreen(browser.ContainsFullScreenElement)));
            };
            browser.ProcessFailed += (_, args) =>
            {
                Program.Log(new Exception($"WebView2 process failed: {args.ProcessFailedKind}"));
                if (!IsDisposed) ShowError(_english
                    ? "This web game stopped responding. Try Reload or open it in your browser."
                    : "El juego web dejó de responder. Prueba Recargar o ábrelo externamente.");
            };
            // The source is set only after every handler is attached, so the first navigation
            // already goes through the NavigationStarting check.
            _webView.Source = new Uri(_url);
        }
        catch (Exception exception)
        {
            Program.Log(exception);
            if (!IsDisposed)
                ShowError((_english ? "Could not initialize WebView2." : "No se pudo iniciar WebView2.") + "\n\n" +
                          exception.Message + "\n\n" +
                          (_english
                              ? "Check that Microsoft Edge WebView2 Runtime is installed."
                              : "Comprueba que Microsoft Edge WebView2 Runtime esté instalado."));
        }
    }

    private void ShowError(string message)
    {
        // Clearing first means repeated errors replace the panel's contents instead of stacking.
        _error.Controls.Clear();
        var panel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true,
            Padding = new Padding(45, 75, 45, 20)
        };
        panel.Controls.Add(new Label { Text = "SeldeRix · Web Games", AutoSize = true, ForeColor = Color.Aquamarine, Font = new Font("Segoe UI", 16, FontStyle.Bold), Margin = new Padding(0, 0, 0, 20) });
        // A maximum width of 800 with height 0 wraps the message at 800 pixels and lets it grow
        // downward without limit.
        panel.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(800, 0), ForeColor = Color.White, Font = new Font("Segoe UI", 11F), Margin = new Padding(0, 0, 0, 20) });
        var external = MakeButton(_english ? "Open in external browser" : "Abrir en navegador externo", (_, _) => OpenExternal());
        external.Width = 240;
        external.Height = 45;
        panel.Controls.Add(external);
        _error.Controls.Add(panel);
        _error.Visible = true;
        _error.BringToFront();
    }

    private void ToggleFullScreen() => SetFullScreen(!_fullScreen);

    private void SetFullScreen(bool value)
    {
        // Repeated requests for the current mode return early, so _previousWindowState is not
        // overwritten by the full-screen state.
        if (_fullScreen == value) return;
        _fullScreen = value;

        if (value)
        {
            _previousWindowState = WindowState;
            // Passing through Normal before removing the border and maximizing makes the maximize
            // apply to the borderless frame even when the window was already maximized.
            WindowState = FormWindowState.Normal;
            if (_toolBar != null) _toolBar.Visible = false;
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Maximized;
        }
        else
        {
            // Leaving follows the reverse order: the border and toolbar come back in Normal state,
            // then the saved state is restored. For example, a window that was maximized before
            // F11 ends up maximized again.
            WindowState = FormWindowState.Normal;
            FormBorderStyle = FormBorderStyle.Sizable;
            if (_toolBar != null) _toolBar.Visible = true;
            WindowState = _previousWindowState;
        }
    }

    private void OpenExternal()
    {
        // On Unix the URL is passed quoted to xdg-open. Elsewhere shell execution opens it with
        // the default handler, and any launch failure is only logged.
        try { Process.Start(Environment.OSVersion.Platform == PlatformID.Unix ? new ProcessStartInfo("xdg-open", "\"" + _url + "\"") : new ProcessStartInfo(_url) { UseShellExecute = true }); }
        catch (Exception exception) { Program.Log(exception); }
    }
}
