/*
 * Builds, in code rather than markup, the controls for the main window's home genre rows and
 * web-game rows. A genre row stacks a header (a bound title and a "view all" button) above a
 * horizontally scrolling list of fixed-size cards. The header button and each card pass their own
 * bound data item as the command parameter to click handlers of this class. Web-game rows are
 * plain horizontal item lists whose cards take their size from the item's Owner, and two factories
 * return virtualizing stack panels.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using SeldeRix.Core.Services;
using SeldeRix.Desktop.Views;

namespace SeldeRix.Desktop;

public partial class MainWindow : Window
{
    private Control BuildHomeGenreRow()
    {
        var row = new StackPanel { Spacing = 10 };

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        row.Children.Add(header);

        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 21,
            VerticalAlignment = VerticalAlignment.Center
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        header.Children.Add(title);

        var viewAll = new Button { Padding = new Thickness(12, 7, 12, 7) };
        Grid.SetColumn(viewAll, 1);
        viewAll.Classes.Add("ghost");
        viewAll.Bind(ContentControl.ContentProperty, new Binding("ViewAll"));
        // An empty Binding binds to the DataContext itself, so the click handler receives the
        // whole row item rather than one of its properties.
        viewAll.Bind(Button.CommandParameterProperty, new Binding());
        viewAll.Click += HomeGenreViewAll_Click;
        header.Children.Add(viewAll);

        // The 215 height leaves room below the 200-high cards for the horizontal scroll bar. With
        // scroll chaining off, scrolling that reaches the row's end is not passed on to an
        // enclosing scroller.
        var scroller = new ScrollViewer
        {
            Height = 215,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            IsScrollChainingEnabled = false,
            IsScrollInertiaEnabled = true
        };
        row.Children.Add(scroller);

        var cards = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildHomeGenreCardsPanel),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildHomeGenreCard())
        };
        cards.Bind(ItemsControl.ItemsSourceProperty, new Binding("Games"));
        scroller.Content = cards;

        return row;
    }

    private static Panel BuildHomeGenreCardsPanel()
    {
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14 };
    }

    private Control BuildHomeGenreCard()
    {
        var card = new Button
        {
            Width = 158,
            Height = 200,
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };
        // The card's own data item becomes the command parameter, which the click handler reads to
        // know which game was picked.
        card.Bind(Button.CommandParameterProperty, new Binding());
        card.Click += HomeGenreCard_Click;
        card.Loaded += HomeGenreCard_Loaded;
        card.Bind(ToolTip.TipProperty, new Binding("Name"));

        var frame = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            ClipToBounds = true
        };
        // GetResourceObservable resolves Surface from the frame's place in the visual tree and
        // updates the brush if that resource changes.
        frame.Bind(Border.BackgroundProperty, frame.GetResourceObservable("Surface"));
        frame.Bind(Border.BorderBrushProperty, frame.GetResourceObservable("Line"));
        card.Content = frame;

        // The 160 and 40 row heights add up to the card's 200 height, giving artwork on top and
        // the name strip below.
        var layout = new Grid { RowDefinitions = new RowDefinitions("160,40") };
        frame.Child = layout;

        var artworkHost = new Border();
        artworkHost.Bind(Border.BackgroundProperty, artworkHost.GetResourceObservable("Raised"));
        layout.Children.Add(artworkHost);

        // UniformToFill crops the artwork to fill the 158 by 160 area. The frame's ClipToBounds
        // keeps the image inside the rounded corners.
        var artwork = new Image { Stretch = Stretch.UniformToFill };
        artwork.Bind(Image.SourceProperty, new Binding("Artwork"));
        artworkHost.Child = artwork;

        var nameText = new TextBlock
        {
            Margin = new Thickness(9, 7, 9, 7),
            FontWeight = FontWeight.SemiBold,
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetRow(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        layout.Children.Add(nameText);

        return card;
    }

    private static Panel BuildHomeRowsPanel()
    {
        return new VirtualizingStackPanel();
    }

    private Control BuildWebGamesRow()
    {
        var games = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildWebGamesPanel),
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildWebGameCard())
        };
        games.Bind(ItemsControl.ItemsSourceProperty, new Binding("Games"));
        return games;
    }

    private static Panel BuildWebGamesPanel()
    {
        return new StackPanel { Orientation = Orientation.Horizontal };
    }

    private static Control BuildWebGameCard()
    {
        var card = new WebGameCard();
        // Width and height come from the item's Owner rather than being fixed here, so the card
        // size is set on that owner object.
        card.Bind(Layoutable.WidthProperty, new Binding("Owner.WebCardWidth"));
        card.Bind(Layoutable.HeightProperty, new Binding("Owner.WebCardHeight"));
        return card;
    }

    private static Panel BuildWebRowsPanel()
    {
        return new VirtualizingStackPanel();
    }
}
