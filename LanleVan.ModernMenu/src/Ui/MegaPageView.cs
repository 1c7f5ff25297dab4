/*
 * Builds the mega card's content from a resolved MegaPage. It makes one fixed-width stack per
 * layout column and puts each group's title and rows into its column, with a scrolling area above
 * a footer that holds the modern/classic segment and key hints. Each row is recorded in _rows in
 * build order. That index is shared by the mouse handlers, Move, Activate and the focus highlight.
 * A click or Enter on an enabled row raises Invoked for a command or FlyoutRequested for a parent.
 * The caller wires these events and may call LimitHeight and PlayRise.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LanleVan.ModernMenu.Model;

namespace LanleVan.ModernMenu.Ui
{
    /// <summary>
    /// The content of the mega card: columns of titled groups of rows (picture tile, caption,
    /// description), right to left, and a footer with the modern/classic segment and the keys.
    /// </summary>
    public sealed class MegaPageView : Border
    {
        /// <summary>
        /// Keeps each row's built background so SetFocus can put a danger row back to its red fill
        /// instead of clearing it to transparent.
        /// </summary>
        private sealed class Row
        {
            public Row(MenuNode node, Border border) { Node = node; Border = border; Rest = border.Background; }
            public MenuNode Node { get; }
            public Border Border { get; }
            /// <summary>The row's background when it has no focus.</summary>
            public Brush Rest { get; }
        }

        /// <summary>
        /// Rows are listed in group order, then row order, across all columns, so Move steps
        /// through this order rather than through the visual column layout.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        private readonly Color _accent;
        /// <summary>
        /// -1 means no row has focus: Activate then does nothing, and Move(1) from here lands on
        /// index 0 first.
        /// </summary>
        private int _focus = -1;

        public event Action<MenuNode> Invoked;
        /// <summary>A parent row wants its children beside the card: the node and its row element.</summary>
        public event Action<MenuNode, FrameworkElement> FlyoutRequested;
        /// <summary>The pointer went to a row that has no children, so an open flyout may close.</summary>
        public event Action FlyoutDismissed;
        public event Action ClassicRequested;

        public MegaPageView(MegaPage page, Func<MenuNode, ImageSource> icon)
        {
            // The page's accent tints the letter tiles, their letters and the focus highlight of
            // this card.
            _accent = Tint.Hex(page.Accent);
            FlowDirection = FlowDirection.RightToLeft;
            // Set as an inherited value on the card, so every text block uses the Persian font
            // unless it sets the Latin one itself.
            System.Windows.Documents.TextElement.SetFontFamily(this, Tint.Persian);
            UseLayoutRounding = true;

            var columns = new Grid { Margin = new Thickness(12, 12, 12, 8) };
            // ColumnCount is the largest group column plus one, so each g.Column below indexes a
            // stack that exists; a column with no groups stays an empty stack.
            var stacks = new StackPanel[page.ColumnCount];
            for (int c = 0; c < stacks.Length; c++)
            {
                columns.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // The fixed width lets descriptions wrap instead of widening a column; with Auto
                // grid columns each column takes 270 plus 8 of margin.
                stacks[c] = new StackPanel { Width = 270, Margin = new Thickness(4, 0, 4, 0) };
                Grid.SetColumn(stacks[c], c);
                columns.Children.Add(stacks[c]);
            }
            foreach (MegaGroup g in page.Groups)
            {
                // An untitled group, such as the leftover rows Resolve appends, gets no heading,
                // and its rows run straight on from whatever that stack already holds.
                if (g.Title.Length > 0)
                    stacks[g.Column].Children.Add(new TextBlock
                    {
                        Text = g.Title, FontSize = 11.5, FontWeight = FontWeights.SemiBold,
                        Foreground = Tint.Frozen(Tint.Muted), Margin = new Thickness(10, 6, 10, 4)
                    });
                // The icon callback is asked once per row; a null result gives the tile the
                // caption's first letter instead of a picture.
                foreach (MegaRow r in g.Rows) stacks[g.Column].Children.Add(RowElement(r, icon(r.Node)));
            }

            // Horizontal scrolling is off because the columns set the width; the vertical bar
            // appears only once LimitHeight caps the card below the rows' height.
            var scroll = new ScrollViewer
            {
                Content = columns,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            var footer = Footer();
            var dock = new DockPanel();
            // The footer is docked and added first so the scroll viewer, as the last child, fills
            // only the space left above it.
            DockPanel.SetDock(footer, Dock.Bottom);
            dock.Children.Add(footer);
            dock.Children.Add(scroll);
            Child = dock;
        }

        private Border RowElement(MegaRow r, ImageSource icon)
        {
            MenuNode n = r.Node;
            // A danger row takes the danger colours for its tile, letter, caption and row
            // background, instead of the accent and ink colours.
            bool danger = r.Kind == "danger";
            var grid = new Grid();
            // Three columns: the tile, the texts taking the remaining width, and an end marker; in
            // the right-to-left card column 0 sits at the right.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The picture tile; without a picture it shows the caption's first letter.
            var tile = new Border
            {
                Width = 34, Height = 34, CornerRadius = new CornerRadius(8), VerticalAlignment = VerticalAlignment.Top,
                Background = Tint.Frozen(danger ? Tint.DangerTile : Tint.Alpha(_accent, 0.12)),
                Child = icon != null
                    ? (UIElement)new Image { Source = icon, Width = 18, Height = 18 }
                    : new TextBlock
                    {
                        Text = n.Text.Trim().Length > 0 ? n.Text.Trim().Substring(0, 1) : "", FontWeight = FontWeights.Bold,
                        Foreground = Tint.Frozen(danger ? Tint.DangerInk : Tint.Mix(_accent, Tint.Dark, 0.75)),
                        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
                    }
            };
            grid.Children.Add(tile);

            var texts = new StackPanel { Margin = new Thickness(10, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
            texts.Children.Add(new TextBlock
            {
                Text = n.Text.Trim(), FontSize = 13, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = Tint.Frozen(danger ? Tint.DangerInk : Tint.Ink)
            });
            if (r.Desc.Length > 0)
                texts.Children.Add(new TextBlock
                {
                    Text = r.Desc, FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 0),
                    Foreground = Tint.Frozen(Tint.Hint)
                });
            Grid.SetColumn(texts, 1);
            grid.Children.Add(texts);

            // A parent shows the arrow even when its kind is "new"; the arrow is laid out left to
            // right rather than in the card's right-to-left flow.
            if (r.Kind == "new" || n.IsParent)
            {
                var end = n.IsParent
                    ? new TextBlock { Text = "‹", FontFamily = Tint.Latin, FontSize = 14, Foreground = Tint.Frozen(Tint.Muted), FlowDirection = FlowDirection.LeftToRight }
                    : new TextBlock { Text = "جدید", FontSize = 10.5, Foreground = Tint.Frozen(Tint.TagInk), Background = Tint.Frozen(Tint.TagBack), Padding = new Thickness(6, 1, 6, 1) };
                end.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(end, 2);
                grid.Children.Add(end);
            }

            // A disabled row stays in the list but is drawn at 0.55 opacity with the arrow cursor;
            // Move skips it and Run ignores it.
            var row = new Border
            {
                Child = grid, CornerRadius = new CornerRadius(8), Padding = new Thickness(8, 7, 8, 7),
                Background = danger ? Tint.Frozen(Tint.DangerBack) : Brushes.Transparent,
                Cursor = n.Enabled ? Cursors.Hand : Cursors.Arrow, Opacity = n.Enabled ? 1 : 0.55
            };
            if (n.ToolTip != null) row.ToolTip = n.ToolTip;
            // The index is taken before the add, so it equals this row's position in _rows and
            // stays valid for the handlers below.
            int index = _rows.Count;
            _rows.Add(new Row(n, row));
            // Hover moves the same highlight the keys use; an enabled parent asks for its flyout
            // beside this row, and any other row lets an open flyout close.
            row.MouseEnter += (s, e) =>
            {
                SetFocus(index);
                if (n.IsParent && n.Enabled) FlyoutRequested?.Invoke(n, row);
                else FlyoutDismissed?.Invoke();
            };
            // The press is marked handled so it goes no further up the element tree.
            row.MouseLeftButtonDown += (s, e) => { e.Handled = true; Run(index); };
            return row;
        }

        private Border Footer()
        {
            // With no last-child fill, the segment sits at the start and the key hints dock at the
            // far end without either stretching.
            var bar = new DockPanel { LastChildFill = false };
            // The segment: the modern look is the one showing; the classic one switches.
            var segment = new StackPanel { Orientation = Orientation.Horizontal };
            segment.Children.Add(new TextBlock
            {
                Text = "مدرن", FontSize = 11.5, Padding = new Thickness(10, 2, 10, 3),
                Background = Tint.Frozen(Tint.White), Foreground = Tint.Frozen(Tint.Slate)
            });
            var classic = new TextBlock
            {
                Text = "کلاسیک", FontSize = 11.5, Padding = new Thickness(10, 2, 10, 3),
                Foreground = Tint.Frozen(Tint.Hint), Cursor = Cursors.Hand
            };
            // Only the classic text answers a click, since the modern look is the one already
            // showing.
            classic.MouseLeftButtonDown += (s, e) => { e.Handled = true; ClassicRequested?.Invoke(); };
            segment.Children.Add(classic);
            bar.Children.Add(new Border
            {
                Child = segment, CornerRadius = new CornerRadius(6), Padding = new Thickness(2),
                Background = Tint.Frozen(Tint.SegBack), VerticalAlignment = VerticalAlignment.Center
            });

            var keys = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // Each pair is a key label, drawn in the Latin font left to right inside a key box,
            // and its caption.
            foreach (var k in new[] { new[] { "↑↓", "حرکت" }, new[] { "Enter", "اجرا" }, new[] { "Esc", "بستن" } })
            {
                keys.Children.Add(new Border
                {
                    BorderBrush = Tint.Frozen(Tint.KbdBorder), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(5, 0, 5, 1), Margin = new Thickness(10, 0, 4, 0), Background = Tint.Frozen(Tint.White),
                    Child = new TextBlock { Text = k[0], FontFamily = Tint.Latin, FontSize = 10.5, Foreground = Tint.Frozen(Tint.Slate), FlowDirection = FlowDirection.LeftToRight }
                });
                keys.Children.Add(new TextBlock { Text = k[1], FontSize = 11, Foreground = Tint.Frozen(Tint.Muted), VerticalAlignment = VerticalAlignment.Center });
            }
            DockPanel.SetDock(keys, Dock.Right);
            bar.Children.Add(keys);

            // Only the bottom corners are rounded, with a top border line separating the footer
            // from the rows.
            return new Border
            {
                Child = bar, Background = Tint.Frozen(Tint.FooterBack), Padding = new Thickness(14, 8, 14, 8),
                BorderBrush = Tint.Frozen(Tint.Line), BorderThickness = new Thickness(0, 1, 0, 0),
                CornerRadius = new CornerRadius(0, 0, 13, 13)
            };
        }

        /// <summary>Caps the page to <paramref name="maxHeight"/>; the rows then scroll above the footer.</summary>
        public void LimitHeight(double maxHeight)
        {
            // A negative height is clamped to 0.
            MaxHeight = Math.Max(0, maxHeight);
        }

        /// <summary>The rows rise into place one after another as the card opens.</summary>
        public void PlayRise()
        {
            // Each row starts transparent and 6 pixels low; its delay grows by RiseStepMs per row
            // up to RiseMaxDelayMs, so later rows of a long page all start at the cap.
            for (int i = 0; i < _rows.Count; i++)
            {
                var shift = new TranslateTransform(0, 6);
                Border b = _rows[i].Border;
                b.RenderTransform = shift;
                b.Opacity = 0;
                double delay = Math.Min(i * Tint.RiseStepMs, Tint.RiseMaxDelayMs);
                // The opacity target repeats RowElement's rule, so a disabled row settles at 0.55
                // and not fully opaque.
                Tint.To(b, UIElement.OpacityProperty, _rows[i].Node.Enabled ? 1 : 0.55, Tint.RiseMs, delay);
                Tint.To(shift, TranslateTransform.YProperty, 0, Tint.RiseMs, delay);
            }
        }

        /// <summary>Moves the keyboard focus to the next enabled row, round the ends.</summary>
        public void Move(int delta)
        {
            int i = _focus;
            // At most one pass over the rows: when every row is disabled the focus stays where it
            // was, and with no rows the loop never runs.
            for (int step = 0; step < _rows.Count; step++)
            {
                // The double modulo keeps i in range for a negative delta: with 5 rows, i 0 and
                // delta -1 gives (-1 % 5 + 5) % 5 = 4, the last row.
                i = ((i + delta) % _rows.Count + _rows.Count) % _rows.Count;
                if (_rows[i].Node.Enabled) { SetFocus(i); return; }
            }
        }

        /// <summary>Runs the focused row as a click would.</summary>
        public void Activate()
        {
            // The focus may come from a hover as well as from Move, so Enter runs whichever row
            // was last highlighted.
            if (_focus >= 0) Run(_focus);
        }

        private void Run(int index)
        {
            Row r = _rows[index];
            if (!r.Node.Enabled) return;
            // Choosing a parent opens its flyout, as hovering it does, instead of raising Invoked.
            if (r.Node.IsParent) FlyoutRequested?.Invoke(r.Node, r.Border);
            else Invoked?.Invoke(r.Node);
        }

        private void SetFocus(int index)
        {
            // Every row is repainted: the focused enabled row gets the 10% accent fill and all
            // others go back to their Rest brush; a hovered disabled row keeps the index but shows
            // no highlight.
            _focus = index;
            for (int i = 0; i < _rows.Count; i++)
                _rows[i].Border.Background = i == index && _rows[i].Node.Enabled
                    ? Tint.Frozen(Tint.Alpha(_accent, 0.10)) : _rows[i].Rest;
        }
    }
}
