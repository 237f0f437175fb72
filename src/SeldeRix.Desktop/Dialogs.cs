/*
 * Three windows built on the shared ChoiceDialog.Frame layout, which takes a title, a help text
 * and a body. OperationDialog shows an indeterminate progress bar and a message, and exposes a
 * CancellationTokenSource that is cancelled when the user presses Cancel or the window closes.
 * AssetDialog and ExecutableDialog each copy their input into a list, show one row per item with
 * the first row preselected, and set Selected only when the confirm button is pressed. Pressing
 * Cancel or closing those two windows leaves Selected null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using SeldeRix.Core;

namespace SeldeRix.Desktop;

public sealed class OperationDialog : Window
{
    private readonly TextBlock _message;
    /// <summary>
    /// Cancelled by the Cancel button and by the Closing event, so any way of closing the window
    /// signals cancellation.
    /// </summary>
    public CancellationTokenSource Cancellation { get; } = new();

    public OperationDialog(string title, string message, Language language)
    {
        Title = title;
        Width = 460;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        _message = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap };
        _message.Classes.Add("muted");
        var progress = new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new Thickness(0, 6, 0, 4) };
        var cancel = new Button { Content = language["Cancel"], HorizontalAlignment = HorizontalAlignment.Right };
        cancel.Click += (_, _) => Cancellation.Cancel();
        // This handler runs even when code closes the dialog, so the source is cancelled after
        // normal completion too.
        Closing += (_, _) => Cancellation.Cancel();
        Content = ChoiceDialog.Frame(title, message, new StackPanel { Spacing = 10,
            Children = { progress, _message, cancel } });
    }
    /// <summary>
    /// Changes only the wrapped text under the progress bar, so progress can be reported while the
    /// dialog stays open.
    /// </summary>
    public void SetMessage(string value) => _message.Text = value;
}

public sealed class AssetDialog : Window
{
    private readonly List<ReleaseAsset> _assets;
    public ReleaseAsset? Selected { get; private set; }

    public AssetDialog(string title, IReadOnlyList<ReleaseAsset> assets, Language language)
    {
        Title = title;
        Width = 580;
        Height = 440;
        CanResize = true;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        _assets = assets.ToList();
        // Rows are projected from _assets in the same order, so a row's SelectedIndex indexes
        // straight back into _assets; Download ignores index -1.
        var list = new ListBox { ItemsSource = _assets.Select(a => a.Name + "    ·    " + FormatSize(a.Size)).ToArray(), SelectedIndex = 0, MinHeight = 235 };
        var download = new Button { Content = language["Download"] }; download.Classes.Add("primary");
        download.Click += (_, _) => { if (list.SelectedIndex >= 0) { Selected = _assets[list.SelectedIndex]; Close(); } };
        var cancel = new Button { Content = language["Cancel"] }; cancel.Click += (_, _) => Close();
        Content = ChoiceDialog.Frame(title, language["PackageHelp"], new Grid { RowDefinitions = new RowDefinitions("*,Auto"), RowSpacing = 12, Children = { list,
            new StackPanel { [Grid.RowProperty] = 1, Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8,
                Children = { cancel, download } } } });
    }

    /// <summary>
    /// Units are 1024-based, chosen by the largest threshold reached; for example, 1,572,864 bytes
    /// is at least 1,048,576, so it shows as "1.5 MB", and 2,048 bytes shows as "2 KB".
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes >= 1024L * 1024 * 1024) return $"{bytes / 1073741824.0:0.0} GB";
        if (bytes >= 1024L * 1024) return $"{bytes / 1048576.0:0.0} MB";
        return $"{bytes / 1024.0:0} KB";
    }
}

public sealed class ExecutableDialog : Window
{
    private readonly List<string> _paths;
    public string? Selected { get; private set; }

    public ExecutableDialog(IReadOnlyList<string> paths, Language language)
    {
        Title = language["SelectExe"];
        Width = 600;
        Height = 420;
        CanResize = true;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        _paths = paths.ToList();
        // Only file names are shown; Play stores the full path at the same index, so two paths
        // ending in the same file name look identical here.
        var list = new ListBox { ItemsSource = _paths.Select(Path.GetFileName).ToArray(), SelectedIndex = 0, MinHeight = 230 };
        var play = new Button { Content = language["Play"] }; play.Classes.Add("primary");
        play.Click += (_, _) => { if (list.SelectedIndex >= 0) { Selected = _paths[list.SelectedIndex]; Close(); } };
        var cancel = new Button { Content = language["Cancel"] }; cancel.Click += (_, _) => Close();
        Content = ChoiceDialog.Frame(Title, language["SelectExeHelp"], new Grid { RowDefinitions = new RowDefinitions("*,Auto"), RowSpacing = 12, Children = { list,
            new StackPanel { [Grid.RowProperty] = 1, Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Children = { cancel, play } } } });
    }
}
