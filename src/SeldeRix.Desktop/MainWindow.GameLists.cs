/*
 * Builds in code the controls for the genre sidebar and the horizontal game rows, each bound to
 * properties of the item it is templated for rather than to the window. Genre buttons read Key,
 * IsSelected, Title and Total, and all of them share GenreSidebar_Click. Game rows read Games and
 * lay out GameCards side by side, sized from Owner. Theme colours come from the "Accent" and
 * "Raised" resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using SeldeRix.Desktop.Views;

namespace SeldeRix.Desktop;

public partial class MainWindow : Window
{
    // Genre sidebar entry: selection bar, title and game count.
    private Control BuildGenreSidebarButton()
    {
        var button = new Button
        {
            Margin = new Thickness(0, 0, 0, 4),
            Padding = new Thickness(8, 9),
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        button.Classes.Add("genre");
        // Every genre button shares one click handler, so the bound Key is what tells one genre's
        // button from another.
        button.Bind(Button.CommandParameterProperty, new Binding("Key"));
        button.Click += GenreSidebar_Click;

        // The fixed 4-pixel first column holds the 3-pixel bar, so hiding the bar does not shift
        // the title. The star column lets long titles trim before the Auto-sized count badge.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("4,*,Auto"),
            ColumnSpacing = 4
        };
        button.Content = grid;

        var selectionBar = new Border
        {
            Width = 3,
            CornerRadius = new CornerRadius(2)
        };
        Grid.SetColumn(selectionBar, 0);
        // The brush follows the resource, so it updates when the resource changes.
        selectionBar.Bind(Border.BackgroundProperty, selectionBar.GetResourceObservable("Accent"));
        selectionBar.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        grid.Children.Add(selectionBar);

        var title = new TextBlock
        {
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(title, 1);
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        grid.Children.Add(title);

        var countBadge = new Border
        {
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(6, 3)
        };
        Grid.SetColumn(countBadge, 2);
        countBadge.Bind(Border.BackgroundProperty, countBadge.GetResourceObservable("Raised"));

        var count = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.SemiBold
        };
        count.Bind(TextBlock.TextProperty, new Binding("Total"));
        countBadge.Child = count;
        grid.Children.Add(countBadge);

        return button;
    }

    private static Control BuildGenreItemsPanel()
    {
        // Only the rows in view are realized.
        return new VirtualizingStackPanel();
    }

    private static Control BuildGamesList()
    {
        var list = new ItemsControl();
        list.Bind(ItemsControl.ItemsSourceProperty, new Binding("Games"));
        list.ItemsPanel = new FuncTemplate<Panel?>(BuildGamesItemsPanel);
        // The item argument is ignored, because the card takes its item from the container's
        // DataContext.
        list.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildGameCard());
        return list;
    }

    private static Panel BuildGamesItemsPanel()
    {
        var panel = new StackPanel();
        // Template priority still lets a local value or a style trigger override the horizontal
        // orientation.
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        return panel;
    }

    private static Control BuildGameCard()
    {
        var card = new GameCard();
        // Each card is sized from its item's Owner, so every card that shares an Owner gets the
        // same size.
        card.Bind(Layoutable.WidthProperty, new Binding("Owner.CardWidth"));
        card.Bind(Layoutable.HeightProperty, new Binding("Owner.CardHeight"));
        return card;
    }

    private static Control BuildVirtualizingItemsPanel()
    {
        return new VirtualizingStackPanel();
    }
}
