using System.Reflection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using SeldeRix.WebGameHost;

namespace SeldeRix.WebGameHost.Tests;

public class GameFormTests
{
    private const string Game = "https://games.test/orbit";

    private static GameForm Show()
    {
        var form = new GameForm(Game, "Orbit", true);
        form.Show();
        Application.DoEvents();
        return form;
    }

    private static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

    private static T Find<T>(Form form, Func<T, bool>? which = null) where T : Control => All(form).OfType<T>().First(which ?? (_ => true));

    private static void Press(Form form, Keys key) =>
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(form, [new KeyEventArgs(key)]);

    [Fact]
    public void TheFormIsTitledForTheGameAndShowsItsHost()
    {
        using var form = Show();
        Assert.Equal("SeldeRix · Orbit", form.Text);
        Assert.Equal(Game, Find<WebView2>(form).Source!.AbsoluteUri);
        Assert.Contains(All(form), control => control is Label && control.Text == "games.test");
    }

    [Fact]
    public void OnlyHttpLinksWithoutUserInfoAreAllowed()
    {
        Assert.True(Program.AllowedUrl(Game));
        Assert.True(Program.AllowedUrl("http://games.test/"));
        Assert.False(Program.AllowedUrl("games.test/orbit"));
        Assert.False(Program.AllowedUrl("ftp://games.test/orbit"));
        Assert.False(Program.AllowedUrl("https://player:secret@games.test/orbit"));
    }

    [Fact]
    public void BackReturnsToTheFirstAddress()
    {
        using var form = Show();
        var view = Find<WebView2>(form);
        view.CoreWebView2!.Navigate("https://games.test/level-2");
        Assert.Equal("https://games.test/level-2", view.Source!.AbsoluteUri);
        Find<Button>(form, b => b.Text == "←").PerformClick();
        Assert.Equal(Game, view.Source!.AbsoluteUri);
        Assert.False(view.CanGoBack);
    }

    [Fact]
    public void F11AndTheButtonSwitchFullScreenAndEscapeLeavesIt()
    {
        using var form = Show();
        var toolBar = Find<TableLayoutPanel>(form);
        Press(form, Keys.F11);
        Assert.Equal((false, FormBorderStyle.None), (toolBar.Visible, form.FormBorderStyle));
        Press(form, Keys.Escape);
        Assert.Equal((true, FormBorderStyle.Sizable), (toolBar.Visible, form.FormBorderStyle));
        Find<Button>(form, b => b.Text == "Full screen").PerformClick();
        Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
    }

    [Fact]
    public void NavigationOutsideHttpIsCancelled()
    {
        using var form = Show();
        var view = Find<WebView2>(form);
        view.CoreWebView2!.Navigate("file:///etc/passwd");
        view.CoreWebView2.Navigate("javascript:alert(1)");
        Assert.Equal(Game, view.Source!.AbsoluteUri);
        Assert.False(view.CanGoBack);
    }

    [Fact]
    public void AProcessFailureShowsItsMessageUntilReload()
    {
        using var form = Show();
        var browser = Find<WebView2>(form).CoreWebView2!;
        var failed = (EventHandler<CoreWebView2ProcessFailedEventArgs>)typeof(CoreWebView2)
            .GetField("ProcessFailed", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(browser)!;
        failed(browser, new CoreWebView2ProcessFailedEventArgs());
        var error = (Panel)typeof(GameForm).GetField("_error", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(form)!;
        Assert.True(error.Visible);
        Assert.Contains(All(error), control => control.Text.StartsWith("This web game stopped responding"));
        Find<Button>(form, b => b.Text == "↻").PerformClick();
        Assert.False(error.Visible);
    }
}
