using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace SeldeRix.Desktop;

/// <summary>A question with two answers; <c>ShowDialog&lt;bool&gt;</c> gives true when accepted.</summary>
public sealed class ChoiceDialog : Window
{
    /// <summary>
    /// Closing the window any other way sets no result, which ShowDialog&lt;bool&gt; gives as
    /// false.
    /// </summary>
    public ChoiceDialog(string title, string message, string accept, string cancel)
    {
        Title = title;
        Width = 460;
        SizeToContent = SizeToContent.Height;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var yes = new Button { Content = accept, Classes = { "primary" } };
        yes.Click += (_, _) => Close(true);
        var no = new Button { Content = cancel };
        no.Click += (_, _) => Close(false);
        // Cancel comes before accept, so the accepting button sits at the right edge.
        Content = Frame(title, message, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8, Children = { no, yes } });
    }

    /// <summary>The dialogs' common frame: title, message, then their own content.</summary>
    public static Control Frame(string title, string message, Control content)
    {
        // The title and message rows size to their text, and the content takes the remaining
        // height.
        var frame = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*"), RowSpacing = 10, Margin = new Thickness(22) };
        frame.Children.Add(new TextBlock { Text = title, FontSize = 18, FontWeight = FontWeight.Bold, TextWrapping = TextWrapping.Wrap });
        frame.Children.Add(new TextBlock { [Grid.RowProperty] = 1, Text = message, TextWrapping = TextWrapping.Wrap, Classes = { "muted" } });
        // The title keeps row 0 by default and the message is set to row 1. The caller's content
        // always goes in row 2.
        Grid.SetRow(content, 2);
        frame.Children.Add(content);
        // A dynamic resource, so the background follows theme changes while the dialog is open.
        return new Border { [!Border.BackgroundProperty] = new DynamicResourceExtension("Bg"), Child = frame };
    }
}
