using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LanleVan.SettingsCenter.Ui
{
    /// <summary>
    /// A rough miniature of one Word report page in the given five colours: the header's
    /// colour bands, a table with a coloured head row, and the footer band with its text.
    /// </summary>
    public static class ReportPreview
    {
        public static FrameworkElement Build(IReadOnlyList<string> codes, string headerFooterInk,
            bool showHeader, bool showFooter, bool showLogo, string footerText)
        {
            var ink = SettingsBody.Hex(headerFooterInk);
            var page = new StackPanel { Background = Brushes.White };
            // The bands run as the report's do: widths in the same proportions as its header and footer.
            FrameworkElement Bands(params (int shade, double width, string text)[] parts)
            {
                var grid = new Grid { Height = 20, FlowDirection = FlowDirection.LeftToRight };
                foreach (var (shade, width, text) in parts)
                {
                    var cell = new Border { Background = SettingsBody.Hex(codes[shade - 1]) };
                    if (text.Length > 0)
                        cell.Child = new TextBlock { Text = text, Foreground = ink, FontSize = 8,
                            TextTrimming = TextTrimming.CharacterEllipsis, FlowDirection = FlowDirection.RightToLeft,
                            VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
                    Grid.SetColumn(cell, grid.ColumnDefinitions.Count);
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });
                    grid.Children.Add(cell);
                }
                return grid;
            }
            if (showHeader)
            {
                var header = new Grid();
                header.Children.Add(Bands((5, 49, ""), (4, 3, ""), (3, 4, ""), (2, 4, ""), (1, 40, "گزارش")));
                if (showLogo)
                    header.Children.Add(new Border { Width = 14, Height = 14, CornerRadius = new CornerRadius(3),
                        Background = Brushes.White, Opacity = 0.85, HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(4, 0, 0, 0) });
                page.Children.Add(header);
            }
            // A small table: the head row in shade 2, the rows on shade 5 and white by turns.
            var table = new StackPanel { Margin = new Thickness(12, 10, 12, 10) };
            table.Children.Add(new Border { Height = 14, Background = SettingsBody.Hex(codes[1]),
                Child = new TextBlock { Text = "عنوان ستون", Foreground = ink, FontSize = 7.5, Margin = new Thickness(4, 0, 4, 0),
                    VerticalAlignment = VerticalAlignment.Center } });
            for (int i = 0; i < 5; i++)
                table.Children.Add(new Border { Height = 11, Background = i % 2 == 0 ? SettingsBody.Hex(codes[4]) : Brushes.White,
                    BorderBrush = SettingsBody.Hex(codes[2]), BorderThickness = new Thickness(0, 0, 0, 0.5) });
            page.Children.Add(table);
            if (showFooter)
                page.Children.Add(Bands((2, 90, footerText ?? ""), (3, 4, ""), (5, 3, "")));
            return new Border { Width = 262, BorderBrush = new SolidColorBrush(Color.FromRgb(213, 220, 227)),
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), ClipToBounds = true, Child = page };
        }
    }
}
