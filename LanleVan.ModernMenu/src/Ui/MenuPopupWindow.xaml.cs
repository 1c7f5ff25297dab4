/*
 * Builds one level of a right-to-left popup menu as a card of rows, and positions and shows that
 * card on screen. Build turns the nodes into row visuals, and RowElement registers each row in
 * _rows in display order. SetFocus, MoveFocus, the mouse handlers and the id-based
 * HoverRow/ClickRow all share the _focus index into _rows. Leaf rows raise RowInvoked, and parent
 * rows raise RowHovered with the row's screen rectangle and this card's Depth. ShowAt measures and
 * scales the card, chooses a side and vertical position, then shows the window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LanleVan.ModernMenu.Model;
using LanleVan.ModernMenu.Stage;

namespace LanleVan.ModernMenu.Ui
{
    // کارت منوی یک سطح.
    public partial class MenuPopupWindow : Window
    {
        /// <summary>
        /// The theme is merged before any FindResource call, both here and in Build. Build runs
        /// last so rows are created after the font and Depth are set.
        /// </summary>
        public MenuPopupWindow(IReadOnlyList<MenuNode> nodes, Func<MenuNode, ImageSource> icon, int depth)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(MenuStage.Theme);
            // فونت فارسی صریحاً زده می‌شود.
            FontFamily = (FontFamily)FindResource("PersianFont");
            Depth = depth;
            Build(nodes, icon);
        }

        /// <summary>
        /// Copied into every RowHoverEventArgs this card raises.
        /// </summary>
        public int Depth { get; }
        /// <summary>
        /// Returns a new list on each read, holding only real rows in display order; separators and
        /// unavailable nodes are never in _rows.
        /// </summary>
        public IReadOnlyList<MenuNode> Nodes => _rows.Select(r => r.Node).ToList();
        /// <summary>
        /// Stays IntPtr.Zero until the window has a native handle, which happens by Show at the
        /// latest.
        /// </summary>
        public IntPtr Hwnd => new System.Windows.Interop.WindowInteropHelper(this).Handle;

        private void Build(IReadOnlyList<MenuNode> nodes, Func<MenuNode, ImageSource> icon)
        {
            // جداکننده‌های پشت‌سرهم و کنارِ حاشیه حذف می‌شوند.
            var children = new List<UIElement>();
            // Unavailable nodes get no visual and no entry in _rows, so row indexes count only
            // what is shown.
            foreach (var n in nodes)
            {
                if (!n.Available) continue;
                if (n.IsSeparator)
                {
                    // The "sep" tag is what IsSep checks to tell separators from row Borders.
                    children.Add(new Border { Height = 1, Background = Brush("Line"), Margin = new Thickness(8, 5, 8, 5), Tag = "sep" });
                    continue;
                }
                children.Add(RowElement(n, icon(n)));
            }
            // Walks backward so a removal never shifts indexes still to be visited. Example: [sep,
            // A, sep, sep, B, sep] loses index 5 (last), index 2 (followed by a separator) and
            // index 0 (first), leaving [A, sep, B].
            for (var i = children.Count - 1; i >= 0; i--)
            {
                if (!IsSep(children[i])) continue;
                var edge = i == 0 || i == children.Count - 1 || (i + 1 < children.Count && IsSep(children[i + 1]));
                if (edge) children.RemoveAt(i);
            }
            // Shown when no enabled or disabled row survives; _rows stays empty, so focus calls do
            // nothing.
            if (children.Count == 0)
                children.Add(new TextBlock { Text = "موردی وجود ندارد", Foreground = Brush("Muted"), FontSize = 12, Margin = new Thickness(12, 6, 12, 6) });
            foreach (var c in children) Rows.Children.Add(c);
        }

        private static bool IsSep(UIElement e) => e is Border b && b.Tag as string == "sep";

        private sealed class Row
        {
            public Row(MenuNode node, Border border) { Node = node; Border = border; }
            public MenuNode Node { get; }
            public Border Border { get; }
        }
        /// <summary>
        /// Filled by RowElement; each row's event handlers hold their own index into this list.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// -1 means no row is focused.
        /// </summary>
        private int _focus = -1;

        public event System.EventHandler<MenuNode> RowInvoked;
        public event System.EventHandler<RowHoverEventArgs> RowHovered;

        /// <summary>
        /// The grid child order is fixed: the active bar, then the picture, then the text, then the
        /// optional arrow. SetFocus reads Children[0] and RowTexts reads Children[2].
        /// </summary>
        private Border RowElement(MenuNode n, ImageSource icon)
        {
            var grid = new Grid { Height = 32 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });   // نوار فعال
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });  // ستون تصویر همیشه هست
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });     // فلش زیرمنو
            // Hidden rather than collapsed, so showing it on focus does not change the row's
            // layout.
            var active = new Border { Background = Brush("Accent"), CornerRadius = new CornerRadius(2), Margin = new Thickness(0, 7, 0, 7), Visibility = Visibility.Hidden };
            Grid.SetColumn(active, 0); grid.Children.Add(active);

            UIElement pict;
            if (n.CheckOnClick)
                pict = new TextBlock { Text = n.Checked ? "✓" : "", Foreground = Brush("AccentDark"), FontFamily = (FontFamily)FindResource("LatinFont"), FontWeight = FontWeights.Bold, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            else if (icon != null)
                pict = new System.Windows.Controls.Image { Source = icon, Width = 16, Height = 16, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Opacity = n.Enabled ? 1 : 0.55 };
            else pict = new Border();
            Grid.SetColumn(pict, 1); grid.Children.Add(pict);

            // The text is trimmed before display, and RowTexts reports this trimmed text.
            var text = new TextBlock { Text = n.Text.Trim(), VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(4, 0, 10, 0), Foreground = n.Enabled ? Brush("Ink") : Brush("Muted"), TextTrimming = TextTrimming.CharacterEllipsis };
            Grid.SetColumn(text, 2); grid.Children.Add(text);

            if (n.IsParent)
            {
                var arrow = new TextBlock { Text = "‹", Foreground = Brush("Muted"), FontFamily = (FontFamily)FindResource("LatinFont"), FontSize = 14, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0), FlowDirection = FlowDirection.LeftToRight };
                Grid.SetColumn(arrow, 3); grid.Children.Add(arrow);
            }

            var row = new Border { Child = grid, CornerRadius = new CornerRadius(6), Background = Brushes.Transparent, Cursor = n.Enabled ? System.Windows.Input.Cursors.Hand : System.Windows.Input.Cursors.Arrow, Padding = new Thickness(0, 0, 4, 0) };
            if (n.ToolTip != null) row.ToolTip = n.ToolTip;
            var item = new Row(n, row);
            // Taken before the Add, so it equals this row's position in _rows.
            var index = _rows.Count;
            _rows.Add(item);

            // Hover is raised even for disabled rows; SetFocus only skips the highlight for them.
            row.MouseEnter += (_, __) => { SetFocus(index); RowHovered?.Invoke(this, new RowHoverEventArgs(n, ScreenRect(row), Depth)); };
            // Parent rows keep focus after the pointer leaves. A row that lost focus to another
            // row leaves _focus alone.
            row.MouseLeave += (_, __) => { if (_focus == index && !n.IsParent) SetFocus(-1); };
            // Disabled rows swallow the click. A parent row's click re-raises RowHovered instead
            // of RowInvoked.
            row.MouseLeftButtonDown += (_, e) =>
            {
                e.Handled = true;
                if (!n.Enabled) return;
                if (n.IsParent) RowHovered?.Invoke(this, new RowHoverEventArgs(n, ScreenRect(row), Depth));
                else RowInvoked?.Invoke(this, n);
            };
            return row;
        }

        /// <summary>
        /// Stores any index, even a disabled row's, but highlights only an enabled row; -1 clears
        /// all highlights.
        /// </summary>
        private void SetFocus(int index)
        {
            _focus = index;
            for (var i = 0; i < _rows.Count; i++)
            {
                var r = _rows[i];
                var on = i == index && r.Node.Enabled;
                r.Border.Background = on ? Brush("AccentSoft") : Brushes.Transparent;
                ((Grid)r.Border.Child).Children[0].Visibility = on ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Tries at most Count positions, so if no row is enabled, focus stays where it was.
        /// Example: 4 rows, focus -1, delta +1, row 0 disabled: i goes to 0 (skipped), then to 1,
        /// which gets focus.
        /// </summary>
        public void MoveFocus(int delta)
        {
            if (_rows.Count == 0) return;
            var i = _focus;
            for (var step = 0; step < _rows.Count; step++)
            {
                // C# % keeps the sign of the left operand, so adding Count and taking % again maps
                // negative values into 0..Count-1.
                i = ((i + delta) % _rows.Count + _rows.Count) % _rows.Count;
                if (_rows[i].Node.Enabled) { SetFocus(i); return; }
            }
        }
        public void InvokeFocused()
        {
            // Follows the same path as a mouse click: nothing for no focus or a disabled row,
            // RowHovered for a parent, RowInvoked otherwise.
            if (_focus < 0 || _focus >= _rows.Count) return;
            var r = _rows[_focus]; if (!r.Node.Enabled) return;
            if (r.Node.IsParent) RowHovered?.Invoke(this, new RowHoverEventArgs(r.Node, ScreenRect(r.Border), Depth));
            else RowInvoked?.Invoke(this, r.Node);
        }
        /// <summary>
        /// Null when nothing is focused.
        /// </summary>
        public MenuNode FocusedNode => (_focus >= 0 && _focus < _rows.Count) ? _rows[_focus].Node : null;
        // Clipped: آیا متن سطر در عرض واقعی آن بریده می‌شود.
        public IReadOnlyList<RowText> RowTexts()
        {
            // Compares each row text's unconstrained width against the TextBlock's laid-out
            // ActualWidth. ActualWidth is 0 before layout, so results are only meaningful after
            // the card has been shown.
            var list = new List<RowText>();
            foreach (var r in _rows)
            {
                var t = (TextBlock)((Grid)r.Border.Child).Children[2];
                var natural = new System.Windows.Media.FormattedText(
                    t.Text, System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.RightToLeft,
                    new System.Windows.Media.Typeface(t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch),
                    t.FontSize, Brushes.Black, 1.0);
                // The 0.5 slack keeps rounding noise from counting as clipping.
                list.Add(new RowText(r.Node.Id, t.Text, natural.Width > t.ActualWidth + 0.5));
            }
            return list;
        }

        // شبیه‌سازی رفتن ماوس روی سطر و کلیک روی سطر با شناسه؛
        // کلیک روی سطر پدر = باز شدن زیرمنو.
        public bool HoverRow(string id)
        {
            // Unlike ClickRow, this ignores Enabled and focuses the first row with a matching Id.
            var r = _rows.FirstOrDefault(x => x.Node.Id == id);
            if (r == null) return false;
            SetFocus(_rows.IndexOf(r));
            RowHovered?.Invoke(this, new RowHoverEventArgs(r.Node, ScreenRect(r.Border), Depth));
            return true;
        }
        public bool ClickRow(string id)
        {
            // Returns false for an unknown Id or a disabled row, and raises no event in either
            // case.
            var r = _rows.FirstOrDefault(x => x.Node.Id == id);
            if (r == null || !r.Node.Enabled) return false;
            if (r.Node.IsParent) RowHovered?.Invoke(this, new RowHoverEventArgs(r.Node, ScreenRect(r.Border), Depth));
            else RowInvoked?.Invoke(this, r.Node);
            return true;
        }
        public System.Drawing.Rectangle RowScreenRect(string id)
        {
            var r = _rows.FirstOrDefault(x => x.Node.Id == id);
            // An unknown Id gives Rectangle.Empty rather than throwing.
            return r == null ? System.Drawing.Rectangle.Empty : ScreenRect(r.Border);
        }

        // قد طبیعی کارت (بدون رسم) — برای محاسبهٔ مکان.
        public System.Windows.Size MeasureCard()
        {
            // Infinite room gives the card's natural size, including its margin.
            Card.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            return Card.DesiredSize;
        }
        /// <summary>
        /// Only the left margin is read, truncated to whole units, and used for all four sides
        /// below.
        /// </summary>
        public int ShadowMargin => (int)Card.Margin.Left;
        /// <summary>
        /// Passing int.MinValue as flipLeft turns off side flipping.
        /// </summary>
        public void ShowAt(IntPtr owner, int right, int top, int floor = int.MinValue) => ShowAt(owner, right, top, floor, int.MinValue, false);
        /// <summary>
        /// Set from ScreenSpace.KeepInside at the end of each ShowAt.
        /// </summary>
        public System.Drawing.Point LastKeepInside { get; private set; }
        public bool OpensRight { get; private set; }
        // flipLeft: لبهٔ راست پنل والد؛ اگر int.MinValue باشد کارت به سمت دیگر نمی‌رود.
        public void ShowAt(IntPtr owner, int right, int top, int floor, int flipLeft, bool preferRight)
        {
            // The owner is only set when a handle is given.
            if (owner != IntPtr.Zero) new System.Windows.Interop.WindowInteropHelper(this).Owner = owner;
            // Measured sizes include the shadow margin on both sides, which is why 2 * m is
            // subtracted to get the card itself.
            var cardSize = MeasureCard();
            var m = ShadowMargin;
            var work = ScreenSpace.WorkAreaAt(new System.Drawing.Point(right, top));
            // کوچک‌سازی کارت تا در ناحیهٔ کاری جا شود.
            var scale = ScreenFit.ScaleFor(cardSize.Width - 2 * m, cardSize.Height - 2 * m,
                ScreenFit.WindowRoom(work.Width, m), ScreenFit.WindowRoom(work.Height, m),
                ScreenSpace.UnitRatioAt(new System.Drawing.Point(right, top)));
            ScreenFit.Apply(Card, scale);
            // Measured again only when the card was shrunk, so pw and ph match the applied scale.
            if (scale < 1) cardSize = MeasureCard();
            var pw = cardSize.Width;
            var ph = cardSize.Height;
            OpensRight = false;
            var anchorX = (double)right;
            // By default the card's right edge sits at right, so it opens leftward.
            if (flipLeft != int.MinValue)
            {
                var cardW = pw - 2 * m;
                // Room measured from the anchor toward the work area's left edge; roomL is from
                // the parent panel's right edge toward the work area's right edge.
                var roomR = right - work.Left;
                var roomL = work.Right - flipLeft;
                var fitR = roomR >= cardW;
                var fitL = roomL >= cardW;
                // کارت در سمتی باز می‌شود که جا دارد یا فضای بیشتری دارد.
                OpensRight = preferRight ? fitL || (!fitR && roomL > roomR) : (!fitR && (fitL || roomL > roomR));
                if (OpensRight) anchorX = flipLeft + cardW;
            }
            var ml = ScreenFit.LeftFor(anchorX, pw, m, work.Left, work.Right);
            var mt = (double)(top - m);
            // Moves the card up so its visible bottom meets work.Bottom, but never so far that its
            // visible top rises above work.Top.
            if (mt + ph - m > work.Bottom) mt = Math.Max(work.Top - m, work.Bottom - (ph - m));
            // The default floor of int.MinValue makes dy negative; this is double arithmetic, so
            // it does not overflow.
            var dy = floor - mt;
            // When the window would start at most m above floor, the window is lowered by dy and
            // the top margin shrinks by dy, so the card stays put. Example: m 12, mt 100, floor
            // 105 gives a margin top of 7 and a window top of 105; the card still starts at 112.
            if (dy > 0 && dy <= m) { var mg = Card.Margin; Card.Margin = new Thickness(mg.Left, mg.Top - dy, mg.Right, mg.Bottom); mt = floor; }
            Left = ml; Top = mt;
            Show();
            var mm = Card.Margin;
            // The rectangle is the card inside the window with its current margins removed,
            // clamped to a non-negative size.
            LastKeepInside = ScreenSpace.KeepInside(this,
                new Rect(mm.Left, mm.Top, Math.Max(0, pw - mm.Left - mm.Right), Math.Max(0, ph - mm.Top - mm.Bottom)), true);
        }

        private static System.Drawing.Rectangle ScreenRect(FrameworkElement e) => ScreenSpace.LogicalRectOf(e);

        private Brush Brush(string key) => (Brush)FindResource(key);

        /// <summary>
        /// Null input gives a null icon, and RowElement then draws an empty picture cell.
        /// </summary>
        public static ImageSource FromPng(byte[] png)
        {
            if (png == null) return null;
            var img = new BitmapImage();
            using (var ms = new MemoryStream(png))
            {
                img.BeginInit();
                // OnLoad decodes during EndInit, which lets the stream be disposed right after.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.StreamSource = ms;
                img.EndInit();
            }
            // A frozen image can be shared across threads and cannot be changed.
            img.Freeze();
            return img;
        }
    }

    /// <summary>
    /// One row's result from RowTexts, keyed by the node's Id.
    /// </summary>
    public sealed class RowText
    {
        public RowText(string id, string text, bool clipped) { Id = id; Text = text; Clipped = clipped; }
        public string Id { get; }
        public string Text { get; }
        public bool Clipped { get; }
    }

    /// <summary>
    /// Carries the hovered or clicked parent row, its screen rectangle, and the depth of the card
    /// that raised it.
    /// </summary>
    public sealed class RowHoverEventArgs : System.EventArgs
    {
        public RowHoverEventArgs(MenuNode node, System.Drawing.Rectangle rowScreenRect, int depth)
        { Node = node; RowScreenRect = rowScreenRect; Depth = depth; }
        public MenuNode Node { get; }
        public System.Drawing.Rectangle RowScreenRect { get; }
        public int Depth { get; }
    }
}
