/*
 * Builds in code, rather than markup, the visual template for one row of a web list: a bordered
 * card with artwork, a name, a description, a row of three small labels and two action buttons.
 * Every displayed value is bound by property name against the row's data context. Both buttons
 * carry that whole item as their command parameter into WebListPlay_Click and
 * WebListProject_Click. Colors come from dynamic resources, so cards follow theme changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using SeldeRix.Core;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace SeldeRix.Desktop;

public partial class MainWindow
{
    /// <summary>
    /// Each call creates a new, unshared control tree, so the result can serve as the per-item
    /// visual for each entry.
    /// </summary>
    private Control BuildWebListItem()
    {
        // The indexer syntax with DynamicResourceExtension keeps the "Surface" and "Line" brushes
        // linked to the resources, so they re-resolve when those resources change.
        var card = new Border
        {
            [!Border.BackgroundProperty] = new DynamicResourceExtension("Surface"),
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("Line"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Margin = new Thickness(0, 0, 0, 8),
            Padding = new Thickness(8)
        };
        card.Loaded += WebListItem_Loaded;

        // Column 0 is a fixed 110 pixels for artwork, column 1 takes the remaining width for text,
        // and column 2 sizes to the buttons.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("110,*,Auto"),
            ColumnSpacing = 16,
            MinHeight = 88
        };

        // ClipToBounds together with CornerRadius rounds the image's corners, and UniformToFill
        // crops the artwork instead of letterboxing it.
        var artworkBorder = new Border
        {
            ClipToBounds = true,
            CornerRadius = new CornerRadius(5),
            [!Border.BackgroundProperty] = new DynamicResourceExtension("Raised"),
            Child = new Image
            {
                [!Image.SourceProperty] = new Binding("Artwork"),
                Stretch = Stretch.UniformToFill
            }
        };
        // With no Grid.SetColumn call, the artwork stays in column 0.
        grid.Children.Add(artworkBorder);

        var text = new StackPanel
        {
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Center
        };
        text.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Name"),
            FontSize = 14,
            FontWeight = FontWeight.Bold,
            TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis
        });
        // MaxLines 2 with ellipsis trimming caps the height of long descriptions.
        text.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Description"),
            Classes = { "muted" },
            FontSize = 11,
            TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
            MaxLines = 2
        });
        text.Children.Add(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            Children =
            {
                new TextBlock { [!TextBlock.TextProperty] = new Binding("PlatformLabel"), Classes = { "muted" }, FontSize = 10 },
                new TextBlock { [!TextBlock.TextProperty] = new Binding("BrowserTech"), [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Accent"), FontSize = 10 },
                new TextBlock { [!TextBlock.TextProperty] = new Binding("ModeLabel"), Classes = { "muted" }, FontSize = 10 }
            }
        });

        Grid.SetColumn(text, 1);
        grid.Children.Add(text);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 7
        };
        // The empty Binding() targets the data context itself, so the click handler receives the
        // whole item rather than a single property.
        var play = new Button
        {
            Classes = { "primary" },
            [!ContentControl.ContentProperty] = new Binding("PrimaryText"),
            [!Button.CommandParameterProperty] = new Binding(),
            Padding = new Thickness(12, 9, 12, 9)
        };
        play.Click += WebListPlay_Click;
        actions.Children.Add(play);
        var project = new Button
        {
            Classes = { "ghost" },
            [!ContentControl.ContentProperty] = new Binding("ProjectText"),
            [!Button.CommandParameterProperty] = new Binding(),
            Padding = new Thickness(12, 9, 12, 9)
        };
        project.Click += WebListProject_Click;
        actions.Children.Add(project);

        Grid.SetColumn(actions, 2);
        grid.Children.Add(actions);
        card.Child = grid;
        return card;
    }
}
