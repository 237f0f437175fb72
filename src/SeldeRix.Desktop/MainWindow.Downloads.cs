/*
 * Builds, in code, the card shown for one download: a bordered three-column grid holding the
 * entry's name and label, a progress bar, and open and cancel buttons. Every shown value comes
 * from a binding against the DataContext the card inherits, so the returned control holds no
 * download data of its own.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using SeldeRix.Core.Services;
using QRCoder;

namespace SeldeRix.Desktop;

public partial class MainWindow : Window
{
    private Control BuildDownloadItem()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(18, 15),
            Margin = new Thickness(0, 0, 0, 10),
        };
        // Dynamic resources are looked up live, so a change to the Surface or Line resource
        // repaints the card without rebuilding it.
        border[!Border.BackgroundProperty] = new DynamicResourceExtension("Surface");
        border[!Border.BorderBrushProperty] = new DynamicResourceExtension("Line");

        // Text fills the leftover width, the progress bar gets a fixed 150 units, and the buttons
        // take only what they need; the info panel sits in column 0 by default.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,150,Auto"),
            ColumnSpacing = 18,
        };
        border.Child = grid;

        var info = new StackPanel { Spacing = 5 };
        grid.Children.Add(info);

        var name = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
        };
        name[!TextBlock.TextProperty] = new Binding("Name");
        info.Children.Add(name);

        var label = new TextBlock { FontSize = 11 };
        label[!TextBlock.TextProperty] = new Binding("Label");
        label.Classes.Add("muted");
        info.Children.Add(label);

        var progress = new ProgressBar
        {
            Height = 5,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(progress, 1);
        progress[!ProgressBar.ValueProperty] = new Binding("Percent");
        // While Indeterminate is true the bar animates instead of showing Percent.
        progress[!ProgressBar.IsIndeterminateProperty] = new Binding("Indeterminate");
        grid.Children.Add(progress);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
        };
        Grid.SetColumn(actions, 2);
        grid.Children.Add(actions);

        var openButton = new Button { Padding = new Thickness(10, 7) };
        // The path indexes L with a key, so the caption is whatever that indexer returns for
        // OpenFolder.
        openButton[!ContentControl.ContentProperty] = new Binding("L[OpenFolder]");
        openButton[!Visual.IsVisibleProperty] = new Binding("CanOpen");
        // An empty Binding passes the DataContext itself, which lets the click handler tell which
        // download's button was pressed.
        openButton[!Button.CommandParameterProperty] = new Binding();
        openButton.Click += OpenDownload_Click;
        actions.Children.Add(openButton);

        var cancelButton = new Button
        {
            Content = "×",
            Padding = new Thickness(11, 7),
        };
        // The cancel button shows only while Active is true.
        cancelButton[!Visual.IsVisibleProperty] = new Binding("Active");
        cancelButton[!Button.CommandParameterProperty] = new Binding();
        cancelButton[!ToolTip.TipProperty] = new Binding("L[CancelDownload]");
        cancelButton.Click += CancelDownload_Click;
        actions.Children.Add(cancelButton);

        return border;
    }
}
