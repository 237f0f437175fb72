using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace SeldeRix.Desktop.Views;

/// <summary>A catalog card: cover, name and the item's primary action.</summary>
public class GameCard : UserControl
{
    public GameCard()
    {
        Margin = new Thickness(0, 0, 14, 14);
        var primary = new Button
        {
            Classes = { "primary" },
            [!ContentControl.ContentProperty] = new Binding("PrimaryText"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(9, 0, 9, 9)
        };
        primary.Click += (_, _) => (TopLevel.GetTopLevel(this) as MainWindow)?.Primary(DataContext);
        var layout = new Grid { RowDefinitions = new RowDefinitions("*,Auto,Auto") };
        layout.Children.Add(new Border
        {
            [!Border.BackgroundProperty] = new DynamicResourceExtension("Raised"),
            Child = new Image { [!Image.SourceProperty] = new Binding("Artwork"), Stretch = Stretch.UniformToFill }
        });
        layout.Children.Add(new TextBlock
        {
            [Grid.RowProperty] = 1,
            [!TextBlock.TextProperty] = new Binding("Name"),
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(9, 7)
        });
        Grid.SetRow(primary, 2);
        layout.Children.Add(primary);
        Content = new Border
        {
            [!Border.BackgroundProperty] = new DynamicResourceExtension("Surface"),
            [!Border.BorderBrushProperty] = new DynamicResourceExtension("Line"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            ClipToBounds = true,
            Child = layout
        };
        Loaded += (_, _) => (TopLevel.GetTopLevel(this) as MainWindow)?.LoadCover(DataContext);
    }
}

/// <summary>A web game's card: the same card, its primary action plays the game.</summary>
public sealed class WebGameCard : GameCard;
