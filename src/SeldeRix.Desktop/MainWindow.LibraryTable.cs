/*
 * Builds the visual tree for one library table row in code: a bordered grid of twenty fixed-width
 * columns, nineteen text cells and a final column of two action buttons. Each cell binds to a
 * property path on the row's data context, so the same tree shows whichever item it is given. The
 * root object from CreateContext supplies both click handlers, and each button passes the row's
 * item to them as its CommandParameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

#nullable enable

namespace SeldeRix.Desktop
{
    partial class MainWindow : Window
    {
        private partial class LibraryTableRow
        {
            public static object Build(IServiceProvider? services)
            {
                // The handlers attached below are members of this root object, so it must be
                // resolved before any button is wired.
                var root = CreateContext(services).RootObject;

                var border = new Border();
                border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("Canvas"));
                border.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("Line"));
                // The top edge is left out, so rows stacked one under another draw a single
                // dividing line instead of a doubled one.
                border.BorderThickness = new Thickness(1, 0, 1, 1);
                border.Padding = new Thickness(10, 10, 10, 10);

                var grid = new Grid();
                border.Child = grid;
                // Entry i sets the width of column i; the twenty widths cover columns 0 through
                // 19, and the actions panel is placed in column 19, so changing this list means
                // keeping those column indices in range.
                foreach (var width in new double[]
                {
                    260, 120, 120, 175, 120, 105, 145, 105, 105, 120,
                    120, 105, 130, 90, 230, 260, 310, 360, 300, 165
                })
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(width, GridUnitType.Pixel)));
                }
                grid.ColumnSpacing = 10.0;

                // Local helper that adds a trimmed, bound cell to the grid; passing withToolTip
                // binds the tooltip to the same path, so text cut off by the ellipsis can still be
                // read in full.
                TextBlock AddText(int column, string path, bool withToolTip)
                {
                    var text = new TextBlock();
                    grid.Children.Add(text);
                    Grid.SetColumn(text, column);
                    text.Bind(TextBlock.TextProperty, new Binding(path));
                    text.TextTrimming = TextTrimming.CharacterEllipsis;
                    if (withToolTip)
                    {
                        text.Bind(ToolTip.TipProperty, new Binding(path));
                    }
                    return text;
                }

                var nameText = AddText(0, "Name", false);
                nameText.FontWeight = FontWeight.SemiBold;
                // Gives the name cell the same tooltip that passing true to AddText would.
                nameText.Bind(ToolTip.TipProperty, new Binding("Name"));

                AddText(1, "Status", false);
                AddText(2, "Port.Origin", false);
                AddText(3, "RuntimePlatformsText", false);
                AddText(4, "Version", false);
                AddText(5, "ReleaseChannelText", false);
                AddText(6, "AvailabilityText", false);
                AddText(7, "SourceTypeText", false);
                AddText(8, "Port.VerifiedAt", false);
                AddText(9, "AndroidTableText", false);
                AddText(10, "LinuxTableText", false);
                AddText(11, "ModsTableText", false);
                AddText(12, "BuildTableText", false);
                AddText(13, "InstalledSizeText", false);
                // Columns 14 to 18 hold free-form, often long text, so these cells get tooltips.
                AddText(14, "Repository", true);
                AddText(15, "TagsText", true);
                AddText(16, "RequiredFilesText", true);
                AddText(17, "Description", true);
                AddText(18, "Port.ProjectUrl", true);

                var actions = new StackPanel();
                grid.Children.Add(actions);
                Grid.SetColumn(actions, 19);
                actions.Orientation = Orientation.Horizontal;
                actions.Spacing = 5.0;

                var primaryButton = new Button();
                actions.Children.Add(primaryButton);
                primaryButton.Bind(ContentControl.ContentProperty, new Binding("PrimaryText"));
                primaryButton.Click += root.LibraryTablePrimary_Click;
                // An empty Binding resolves to the data context itself, so the click handler gets
                // the whole row item rather than one of its properties.
                primaryButton.Bind(Button.CommandParameterProperty, new Binding());
                primaryButton.Padding = new Thickness(8, 5, 8, 5);
                primaryButton.MaxWidth = 125.0;

                var optionsButton = new Button();
                actions.Children.Add(optionsButton);
                optionsButton.Content = "···";
                optionsButton.Click += root.LibraryTableOptions_Click;
                optionsButton.Bind(Button.CommandParameterProperty, new Binding());
                optionsButton.Padding = new Thickness(9, 5, 9, 5);

                return border;
            }
        }
    }
}
