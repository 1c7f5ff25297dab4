/*
 * Builds and drives a whole settings screen in code: a navigation list of pages, a page or
 * search-results area made of cards and rows, and overlay confirmations and popups. BuildRow
 * renders each row. It asks BuildControl for a control that fits the row's kind and records a
 * RowView whose Sync delegate re-reads the view model. Most edits go through vm.Set, and the view
 * model's Changed event runs Refresh. Refresh calls every Sync with the syncing flag raised, so
 * control events caused by that re-read do not write values back. Saving, cancelling and closing
 * reach the hosting window through LastApply, ApplyFailed and CloseRequested.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Shapes;
using Dalnoro.FeatureKit.Ui;
using LanleVan.SettingsCenter.Model;

namespace LanleVan.SettingsCenter.Ui
{
    /// <summary>
    /// The whole settings screen for one consumer: search box, navigation and
    /// every page, built from <see cref="SettingsLayout"/> and bound to a
    /// <see cref="SettingsViewModel"/>. A consumer puts one of these in its own
    /// top-level Window. Loaded from XAML.
    /// </summary>
    public partial class SettingsBody : UserControl
    {
        /// <summary>
        /// The single view model this screen reads from and writes to; set once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly SettingsViewModel vm;
        /// <summary>
        /// Raised while code, not the user, is changing controls (in Refresh and SyncNav). Slider,
        /// text, segment and nav handlers check it so that a programmatic value change does not
        /// call vm.Set or ShowPage again and loop.
        /// </summary>
        private bool syncing;
        /// <summary>
        /// Ties a rendered row to its spec, its outer grid (scrolled to and flashed by GoToRow),
        /// its changed-marker bar and the inner grid that Refresh enables or dims. Sync stays null
        /// for rows whose control has nothing to re-read, such as info or button rows.
        /// </summary>
        private class RowView
        {
            public RowView(RowSpec spec, Grid root, Border marker, FrameworkElement control)
            { Spec = spec; Root = root; Marker = marker; Control = control; }
            public RowSpec Spec { get; }
            public Grid Root { get; }
            public Border Marker { get; }
            public FrameworkElement Control { get; }
            /// <summary>Re-reads this row's control from the view model.</summary>
            public Action Sync { get; set; }
        }
        /// <summary>
        /// RowViews of whatever is on screen now, in build order. ShowPage and ShowSearch clear it
        /// before rebuilding, and BuildRow appends to it, so Refresh only ever syncs the rows
        /// currently shown.
        /// </summary>
        private readonly List<RowView> rows = new List<RowView>();
        /// <summary>
        /// One radio button per page, keyed by page id. SyncNav and NavStep index it with every id
        /// in SettingsLayout.Pages, so it must be filled by BuildNav before either runs.
        /// </summary>
        private readonly Dictionary<string, RadioButton> navItems = new Dictionary<string, RadioButton>();
        /// <summary>
        /// Invariant culture, so counts and numbers always use Latin digits and a '.' decimal point
        /// whatever the user's regional settings are.
        /// </summary>
        private static readonly CultureInfo IC = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Background and ink colour for each effect badge shown next to a row label. BuildRow
        /// looks up only effects other than None here.
        /// </summary>
        private static readonly Dictionary<Effect, (Color, Color)> EffectColours =
            new Dictionary<Effect, (Color, Color)>
            {
                [LanleVan.SettingsCenter.Model.Effect.Now] = (Color.FromRgb(227, 244, 234), Color.FromRgb(30, 123, 52)),
                [LanleVan.SettingsCenter.Model.Effect.NextReport] = (Color.FromRgb(234, 244, 251), Color.FromRgb(15, 111, 163)),
                [LanleVan.SettingsCenter.Model.Effect.NextOpen] = (Color.FromRgb(238, 233, 248), Color.FromRgb(91, 63, 154)),
                [LanleVan.SettingsCenter.Model.Effect.Restart] = (Color.FromRgb(255, 241, 214), Color.FromRgb(138, 90, 0)),
            };

        /// <summary>Width of a banner-style preview, also the text field width.</summary>
        internal const double BannerPreviewWidth = 300;

        /// <summary>What "تأیید" last sent to the consumer (the writes and the menu style change) — the
        /// consumer reads this once the window has closed with OK.</summary>
        public (IReadOnlyList<SettingWrite> Writes, bool? MenuStyleChange) LastApply { get; private set; }

        /// <summary>The settings could not be applied: nothing was changed, so
        /// the window stays open.</summary>
        public event EventHandler<SettingsApplyException> ApplyFailed;

        /// <summary>The whole body wants the enclosing window closed: the
        /// consumer wires this to <c>DialogResult</c>/<c>Close()</c>. The bool
        /// is true for a successful save, false for cancel.</summary>
        public event EventHandler<bool> CloseRequested;

        /// <summary>
        /// The constructor needs InitializeComponent to run first, because every named element
        /// (header, search box, buttons, Scroller) comes from the XAML. A null view model throws
        /// ArgumentNullException before any UI is built.
        /// </summary>
        public SettingsBody(SettingsViewModel viewModel)
        {
            vm = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            InitializeComponent();
            // The consumer names its own version.
            HeaderVersion.Text = vm.Host.Version;
            NavVersion.Text = vm.Host.Version;
            BetaChip.Visibility = vm.Host.IsBetaUser ? Visibility.Visible : Visibility.Collapsed;

            // BuildNav must come before ShowPage: ShowPage ends in Refresh, Refresh calls SyncNav,
            // and SyncNav indexes navItems for every page.
            BuildNav();
            ShowPage(vm.Page);

            // Any change in the view model re-syncs every row, the navigation dots and the footer
            // count.
            vm.Changed += (s, e) => Refresh();
            // Each keystroke in the search box either rebuilds the current page (empty or blank
            // text) or rebuilds the search results.
            SearchBox.TextChanged += (s, e) => OnSearch();
            SearchClear.Click += (s, e) => { SearchBox.Text = ""; SearchBox.Focus(); };
            OkButton.Click += (s, e) => Ok();
            CancelButton.Click += (s, e) => RequestClose();
            ResetPageButton.Click += (s, e) => { vm.ResetPage(); Flash("مقادیر پیش‌فرض این صفحه برگردانده شد؛ برای ذخیره «تأیید» را بزنید."); };
            DirtyChip.MouseLeftButtonUp += (s, e) => ShowChanges();
            PreviewKeyDown += OnKey;
            Scroller.PreviewMouseWheel += OnWheel;
            Refresh();
        }

        /// <summary>How many pixels one mouse-wheel notch scrolls the settings
        /// page: fixed, so the step is the same wherever the page is taller than
        /// the window.</summary>
        public const double WheelPixelsPerNotch = 48;

        /// <summary>Handles the wheel itself and at the wheel's own step instead
        /// of ScrollViewer's default, which moves by the mouse driver's
        /// "scroll lines" setting.</summary>
        private void OnWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Delta is 120 per standard notch, so one notch moves exactly WheelPixelsPerNotch
            // pixels. For example, offset 100 with a downward notch (Delta -120) gives 100 + 48 =
            // 148. The result is clamped to 0..ScrollableHeight, so the page never scrolls past
            // either end.
            Scroller.ScrollToVerticalOffset(Math.Max(0, Math.Min(Scroller.ScrollableHeight,
                Scroller.VerticalOffset - e.Delta * WheelPixelsPerNotch / 120)));
            // Marking the event handled stops ScrollViewer's own wheel handling, which would
            // scroll a second time.
            e.Handled = true;
        }

        public SettingsViewModel ViewModel => vm;

        /// <summary>The settings page's own <see cref="ScrollViewer"/>, for the
        /// host to style.</summary>
        public ScrollViewer PageScroller => Scroller;

        // ---------------------------------------------------------- navigation

        private void BuildNav()
        {
            // One nav entry per page, in SettingsLayout.Pages order. Each entry is an icon, a
            // warning dot, a count badge and the title, all inside a DockPanel that is the radio
            // button's content.
            foreach (var p in SettingsLayout.Pages)
            {
                var icon = new System.Windows.Shapes.Path
                {
                    Data = Geometry.Parse(p.Icon),
                    Stroke = (System.Windows.Media.Brush)FindResource("HintText"),
                    StrokeThickness = 1.7, Width = 18, Height = 18, Stretch = Stretch.Uniform,
                    StrokeLineJoin = PenLineJoin.Round, StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round, FlowDirection = FlowDirection.LeftToRight,
                    Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center,
                };
                var dot = new Ellipse { Width = 7, Height = 7, Fill = (System.Windows.Media.Brush)FindResource("Warn"),
                    VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
                var badge = new Border
                {
                    Background = (System.Windows.Media.Brush)FindResource("AccentBrush"), CornerRadius = new CornerRadius(9),
                    Padding = new Thickness(7, 0, 7, 0), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed,
                    Child = new TextBlock { Foreground = System.Windows.Media.Brushes.White, FontSize = 11,
                        FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"), FlowDirection = FlowDirection.LeftToRight },
                };
                // Docked right so dot/badge share one edge whatever their row.
                var dock = new DockPanel { LastChildFill = true };
                DockPanel.SetDock(icon, Dock.Left);
                DockPanel.SetDock(dot, Dock.Right);
                DockPanel.SetDock(badge, Dock.Right);
                // The order icon, dot, badge, title matters: SyncNav reads the dot as child 1 and
                // the badge as child 2. The title, added last, fills the space left over.
                dock.Children.Add(icon);
                dock.Children.Add(dot);
                dock.Children.Add(badge);
                dock.Children.Add(new TextBlock { Text = p.Title, VerticalAlignment = VerticalAlignment.Center });
                // All entries share GroupName "nav", so checking one unchecks the others; Tag
                // holds the page id.
                var item = new RadioButton { Style = (Style)FindResource("NavItem"), GroupName = "nav", Content = dock, Tag = p.Id };
                // A user pick clears the search first, then shows the page. During SyncNav the
                // flag is up, so setting IsChecked from code does not rebuild the page.
                item.Checked += (s, e) => { if (!syncing) { SearchBox.Text = ""; ShowPage(p.Id); } };
                navItems[p.Id] = item;
                // Pages the view model hides still get an entry, so navItems holds every page; the
                // entry is only collapsed.
                if (!vm.IsVisible(p)) item.Visibility = Visibility.Collapsed;
                NavList.Children.Add(item);
            }
            // The arrow keys move the choice through the exclusive group.
            NavList.PreviewKeyDown += (s, e) =>
            {
                // Up and Down move between pages. The key is marked handled only when NavStep
                // actually moved.
                if (e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Up)
                    e.Handled = NavStep(e.Key == System.Windows.Input.Key.Down ? 1 : -1);
            };
        }

        /// <summary>Moves to the next (1) or previous (-1) page among those
        /// shown, from wherever focus is now.</summary>
        public bool NavStep(int by)
        {
            // Walks only visible entries, in page order. The starting point is the focused entry,
            // else the checked one; with neither (for example during search, when nothing is
            // checked) the first visible page is chosen.
            var shown = SettingsLayout.Pages.Select(p => navItems[p.Id])
                .Where(i => i.Visibility == Visibility.Visible).ToList();
            int at = shown.FindIndex(i => i.IsKeyboardFocused);
            if (at < 0) at = shown.FindIndex(i => i.IsChecked == true);
            if (shown.Count == 0) return false;
            // Wraps in both directions. With 5 shown entries and at = 0, by = -1 gives ((-1 % 5) +
            // 5) % 5 = 4, the last entry. With at = 4 and by = 1 it gives 0. The double modulo is
            // needed because C# % keeps the sign of a negative left side.
            var target = shown[(((at < 0 ? 0 : at + by) % shown.Count) + shown.Count) % shown.Count];
            target.IsChecked = true;
            target.Focus();
            return true;
        }

        /// <summary>Greys navigation entries with no hits and badges the counts
        /// while searching.</summary>
        private void SyncNav(IReadOnlyList<KeyValuePair<PageSpec, IReadOnlyList<RowSpec>>> hits)
        {
            // The flag keeps the IsChecked changes below from running the nav Checked handler,
            // which would clear the search and load a page.
            syncing = true;
            foreach (var p in SettingsLayout.Pages)
            {
                var item = navItems[p.Id];
                var dock = (DockPanel)item.Content;
                // Fixed child positions set by BuildNav: 0 icon, 1 dot, 2 badge, 3 title.
                var dot = (Ellipse)dock.Children[1];
                var badge = (Border)dock.Children[2];
                // With hits given (searching), every entry is unchecked; otherwise only the
                // current page is checked.
                item.IsChecked = hits == null && p.Id == vm.Page;
                // Hit count for this page, or 0 when not searching or when the page has no hits.
                // Pages are matched by reference to the PageSpec objects from
                // SettingsLayout.Pages.
                int n = hits?.FirstOrDefault(h => h.Key == p).Value?.Count ?? 0;
                // While searching, a page with no hits is dimmed to 0.45 and a page with hits
                // shows its count. With no search, every entry is at full opacity and no badges
                // show.
                item.Opacity = hits != null && n <= 0 ? 0.45 : 1;
                badge.Visibility = hits != null && n > 0 ? Visibility.Visible : Visibility.Collapsed;
                ((TextBlock)badge.Child).Text = n.ToString(IC);
                // The unsaved-changes dot is shown only outside search and only for pages the view
                // model reports as changed.
                dot.Visibility = hits == null && vm.PageHasChanges(p) ? Visibility.Visible : Visibility.Collapsed;
            }
            syncing = false;
        }

        // -------------------------------------------------------------- pages

        public void ShowPage(string id)
        {
            // Records the page in the view model first, so a later ShowPage(vm.Page), for example
            // when the search is cleared, returns here. Then the page area is rebuilt from
            // scratch: the row list is cleared, a title and subtitle are added, and one card is
            // built for each card the view model shows.
            vm.Page = id;
            var page = SettingsLayout.Page(id);
            rows.Clear();
            PageStack.Children.Clear();
            PageStack.Children.Add(new TextBlock { Text = page.Title, FontSize = 18, FontWeight = FontWeights.Bold });
            PageStack.Children.Add(new TextBlock
                { Text = page.Sub, Style = (Style)FindResource("Hint"), FontSize = 12.5, Margin = new Thickness(0, 3, 0, 14) });
            // Only the rows the view model reports visible are passed on, so hidden rows get no
            // RowView and Refresh never syncs them.
            foreach (var card in vm.VisibleCards(page))
                PageStack.Children.Add(BuildCard(card, card.Rows.Where(vm.IsVisible)));
            Scroller.ScrollToTop();
            // New controls start empty; Refresh fills them from the view model and sets the nav
            // state and the footer.
            Refresh();
        }

        // ------------------------------------------------------------ search

        private void OnSearch()
        {
            // The hint, clear button and shortcut hint follow the raw text length. Whitespace-only
            // text therefore shows the clear button while the normal page stays displayed.
            bool any = SearchBox.Text.Length > 0;
            SearchHint.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
            SearchClear.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
            SearchKbd.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
            // Blank or whitespace-only text counts as no search and returns to the page recorded
            // in vm.Page.
            if (SearchBox.Text.Trim().Length == 0) { ShowPage(vm.Page); return; }
            ShowSearch(SearchBox.Text.Trim());
        }

        private void ShowSearch(string q)
        {
            // Hits are a list of page and matching-rows pairs. Every page listed carries at least
            // one row, since the summary sums the counts and each card reads the first row.
            var hits = vm.Search(q);
            rows.Clear();
            PageStack.Children.Clear();
            // With no hits, only an empty-state panel is shown. SyncNav still gets the empty list,
            // so every nav entry is dimmed. The footer is refreshed, but no rows are synced
            // because none were built.
            if (hits.Count == 0)
            {
                // The empty state offers a suggestion right where the dead end is.
                var empty = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 70, 0, 0) };
                empty.Children.Add(new System.Windows.Shapes.Path
                {
                    // A magnifier, carrying the same meaning the box's own does.
                    Data = Geometry.Parse("M17,11 A6,6 0 1 0 5,11 A6,6 0 1 0 17,11 M20,20 L15.5,15.5"),
                    Stroke = new SolidColorBrush(Color.FromRgb(194, 202, 211)), StrokeThickness = 1.7,
                    Width = 46, Height = 46, Stretch = Stretch.Uniform, FlowDirection = FlowDirection.LeftToRight,
                });
                empty.Children.Add(new TextBlock { Text = "موردی پیدا نشد", FontSize = 15, FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 10, 0, 4) });
                empty.Children.Add(new TextBlock { Text = vm.SearchSuggestion(), Style = (Style)FindResource("Hint"),
                    HorizontalAlignment = HorizontalAlignment.Center });
                PageStack.Children.Add(empty);
                SyncNav(hits);
                RefreshFooter();
                return;
            }
            // Total rows over all pages, shown as a separate run in the Latin font ahead of the
            // Persian wording.
            int total = hits.Sum(h => h.Value.Count);
            var summary = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
            // The count is written as its own Latin run.
            summary.Children.Add(new TextBlock { Text = total.ToString(IC),
                FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"),
                Foreground = (Brush)FindResource("HintText") });
            summary.Children.Add(new TextBlock { Text = " نتیجه برای «" + q + "»",
                Foreground = (Brush)FindResource("HintText"), FontSize = 12.5 });
            PageStack.Children.Add(summary);
            // Search terms as the view model splits them; Marked uses them to tint matches in
            // labels and hints.
            var tokens = SettingsViewModel.Tokens(q);
            foreach (var hit in hits)
            {
                var page = hit.Key;
                // The search card is labelled with its page and a jump to it.
                string first = hit.Value[0].Key;
                // Each page's hits become one card titled with the page name. The "go to page"
                // pill jumps to the page and flashes its first matching row.
                PageStack.Children.Add(BuildCard(null, hit.Value, page, tokens,
                    () => GoToRow(page.Id, first)));
            }
            // SyncNav is called with the hits before Refresh. Refresh skips SyncNav while the
            // search text is non-blank, so the badges set here survive.
            Scroller.ScrollToTop();
            SyncNav(hits);
            Refresh();
        }

        /// <summary>Leaves search for the page a result came from, scrolls its
        /// row into view and flashes it.</summary>
        public void GoToRow(string page, string key)
        {
            // Clearing the text runs OnSearch, which reloads vm.Page; the requested page is built
            // right after.
            SearchBox.Text = "";
            ShowPage(page);
            // Returns quietly when the row is not on that page as built, for example when the view
            // model hides it.
            var rv = rows.FirstOrDefault(r => r.Spec.Key == key);
            if (rv == null) return;
            rv.Root.BringIntoView();
            rv.Root.Background = new SolidColorBrush(Color.FromRgb(255, 246, 214));
            // Each jump gets its own one-shot 1.4-second timer, which resets the row background to
            // transparent and stops itself.
            var t = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.4) };
            t.Tick += (s, e) => { rv.Root.Background = System.Windows.Media.Brushes.Transparent; t.Stop(); };
            t.Start();
        }

        // ------------------------------------------------------- row rendering

        /// <summary>One card. <paramref name="card"/> is null for a search card,
        /// which carries an explicit title instead; <paramref name="tokens"/>
        /// marks the search terms.</summary>
        private Border BuildCard(CardSpec card, IEnumerable<RowSpec> cardRows,
            PageSpec searchPage = null, IReadOnlyList<string> tokens = null, Action goTo = null)
        {
            // A search card passes card = null and a non-null searchPage. Passing neither would
            // fail when the title is read. Both the beta pill and the danger border depend on
            // card, so search cards never show them.
            var stack = new StackPanel();
            var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16, 11, 16, 2) };
            header.Children.Add(new TextBlock { Text = card?.Title ?? searchPage.Title,
                Style = (Style)FindResource("CardTitle"), VerticalAlignment = VerticalAlignment.Center });
            if (card != null && card.Beta) header.Children.Add(Pill("بتا", "TagB", "TagBInk", true));
            if (searchPage != null && goTo != null)
            {
                var go = Pill("رفتن به صفحه", "AccentSoft", "AccentInk");
                go.Cursor = System.Windows.Input.Cursors.Hand;
                go.MouseLeftButtonUp += (s, e) => goTo();
                header.Children.Add(go);
            }
            stack.Children.Add(header);

            // The first row gets no top separator line; every later row gets a 1-pixel line above
            // it.
            bool first = true;
            foreach (var rs in cardRows)
            {
                stack.Children.Add(BuildRow(rs, tokens, first));
                first = false;
            }
            var border = new Border { Style = (Style)FindResource("Card"), Child = stack };
            // A danger card keeps its style but gets a reddish border.
            if (card != null && card.Danger)
                border.BorderBrush = new SolidColorBrush(Color.FromRgb(240, 201, 195));
            return border;
        }

        /// <summary>
        /// A small rounded label; bg and fg are resource keys, not colours.
        /// </summary>
        private Border Pill(string text, string bg, string fg, bool bold = false) => new Border
        {
            Background = (System.Windows.Media.Brush)FindResource(bg), CornerRadius = new CornerRadius(9),
            Padding = new Thickness(7, 0, 7, 1), Margin = new Thickness(7, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock { Text = text, Foreground = (System.Windows.Media.Brush)FindResource(fg),
                FontSize = 10.5, FontWeight = bold ? FontWeights.Bold : FontWeights.Normal },
        };

        /// <summary>
        /// Paints every matched term's case-insensitive occurrences in the
        /// highlight tint. With no tokens the text is returned once, unmarked.
        /// </summary>
        private TextBlock Marked(string text, IReadOnlyList<string> tokens, Style style = null)
        {
            // Splits text into runs so that matched terms get a yellow background. The search is
            // run on a normalised copy, and the Runs are cut from the original text at the same
            // indices.
            var tb = new TextBlock { TextWrapping = TextWrapping.Wrap };
            if (style != null) tb.Style = style;
            if (tokens == null || tokens.Count == 0) { tb.Text = text; return tb; }
            // Arabic yeh and kaf are replaced with their Persian forms and the copy is
            // lower-cased, so a query typed with either keyboard layout finds the same words.
            // Because these swaps are one character for one, positions found in the copy line up
            // with the original in these cases.
            string low = text.Replace('ي', 'ی').Replace('ك', 'ک').ToLowerInvariant();
            // All matched ranges, sorted, so a token inside another (or
            // repeated) never opens a second Run mid-span.
            var hits = new List<(int at, int len)>();
            // Each token's occurrences are collected without overlapping themselves: the next
            // search starts after the end of the last match.
            foreach (var token in tokens)
                for (int at = low.IndexOf(token, StringComparison.Ordinal); at >= 0; at = low.IndexOf(token, at + token.Length, StringComparison.Ordinal))
                    hits.Add((at, token.Length));
            int cursor = 0;
            // Walks matches left to right with a cursor. A match starting before the cursor is
            // skipped, so text is never emitted twice. For text "abab" with token "ab", the hits
            // (0,2) and (2,2) give two tinted runs and nothing between them. Any text after the
            // last match becomes a plain run.
            foreach (var h in hits.OrderBy(x => x.at))
            {
                if (h.at < cursor) continue;
                if (h.at > cursor) tb.Inlines.Add(new Run(text.Substring(cursor, h.at - cursor)));
                tb.Inlines.Add(new Run(text.Substring(h.at, h.len))
                    { Background = new SolidColorBrush(Color.FromRgb(255, 229, 138)) });
                cursor = h.at + h.len;
            }
            if (cursor < text.Length) tb.Inlines.Add(new Run(text.Substring(cursor)));
            return tb;
        }

        /// <summary>One row: label, optional effect badge, hint/warning line,
        /// control. Rows of a card are separated by a line above every row but
        /// the first.</summary>
        private FrameworkElement BuildRow(RowSpec r, IReadOnlyList<string> tokens, bool firstInCard)
        {
            // A two-column grid: the label panel takes the remaining width (star column) and the
            // control takes its own width (auto column) or, for inline rows, a second line across
            // both columns.
            var grid = new Grid { Background = System.Windows.Media.Brushes.Transparent };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var labelPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var labelLine = new WrapPanel { Orientation = Orientation.Horizontal };
            var label = Marked(r.Label, tokens, (Style)FindResource("RowLabel"));
            label.TextWrapping = TextWrapping.NoWrap;
            labelLine.Children.Add(label);
            var def = r.Def;
            // A row with a setting definition uses that setting's effect. Rows without one get a
            // fixed effect: the checklist gets NextReport, load colours get NextOpen, and every
            // other kind gets no badge.
            Effect? effect = def != null ? def.Effect
                : r.Kind == RowKind.Checklist ? (Effect?)LanleVan.SettingsCenter.Model.Effect.NextReport
                : r.Kind == RowKind.LoadColours ? (Effect?)LanleVan.SettingsCenter.Model.Effect.NextOpen
                : null;
            // Effect None and a missing effect both show no badge; otherwise the colours come from
            // EffectColours and the text from SettingsLayout.EffectText.
            if (effect is Effect eff && eff != LanleVan.SettingsCenter.Model.Effect.None)
            {
                var (bg, fg) = EffectColours[eff];
                labelLine.Children.Add(new Border
                {
                    Background = new SolidColorBrush(bg), CornerRadius = new CornerRadius(9),
                    Padding = new Thickness(7, 0, 7, 1), Margin = new Thickness(7, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock { Text = SettingsLayout.EffectText[eff], Foreground = new SolidColorBrush(fg), FontSize = 10.5 },
                });
            }
            labelPanel.Children.Add(labelLine);
            // The hint is added only when non-empty; Hint is expected to be non-null here, since
            // its Length is read directly. The hint is marked with search tokens like the label
            // is.
            if (r.Hint.Length > 0)
            {
                var hint = Marked(r.Hint, tokens, (Style)FindResource("Hint"));
                hint.Margin = new Thickness(0, 1, 0, 0);
                labelPanel.Children.Add(hint);
            }
            // The warning box is added only when Warn is set; its text is not search-marked.
            if (r.Warn != null)
                labelPanel.Children.Add(new Border
                {
                    Background = (System.Windows.Media.Brush)FindResource("WarnBg"),
                    BorderBrush = (System.Windows.Media.Brush)FindResource("Warn"),
                    BorderThickness = new Thickness(3, 0, 0, 0),
                    Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Left,
                    Child = new TextBlock { Text = r.Warn, Foreground = (System.Windows.Media.Brush)FindResource("WarnInk"), FontSize = 12 },
                });

            // A thin bar on the left edge, collapsed until Refresh finds the row changed.
            var marker = new Border
            {
                Width = 3, CornerRadius = new CornerRadius(2), Margin = new Thickness(0, 10, 0, 10),
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = (System.Windows.Media.Brush)FindResource("Warn"), Visibility = Visibility.Collapsed,
            };
            // The marker is a second child of this grid, so it overlays the bordered row instead
            // of taking layout space beside it.
            var borderGrid = new Grid();
            var border = new Border
            {
                BorderBrush = (System.Windows.Media.Brush)FindResource("Line"),
                BorderThickness = new Thickness(0, firstInCard ? 0 : 1, 0, 0),
                Padding = new Thickness(16, 12, 16, 12),
                Child = grid,
            };
            borderGrid.Children.Add(border);
            borderGrid.Children.Add(marker);

            // The RowView exists before the control is built, so the control builders can attach
            // their Sync delegate to it.
            var rv = new RowView(r, borderGrid, marker, grid);
            var control = BuildControl(r, rv, labelPanel);

            // Wide controls (checklist, load colours, palette, menu style and the banner-style
            // gallery) go on a second line under the label; all others sit at the right of the
            // label.
            bool inline = r.Kind == RowKind.LoadColours || r.Kind == RowKind.Checklist || def?.Kind == SettingKind.Palette
                || def?.Kind == SettingKind.MenuStyle || r.Key == "BusyBannerStyle";
            Grid.SetColumn(labelPanel, 0);
            grid.Children.Add(labelPanel);
            if (control != null)
            {
                if (inline)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(control, 1);
                    Grid.SetColumnSpan(control, 2);
                    control.Margin = new Thickness(0, 10, 0, 0);
                }
                else
                {
                    Grid.SetColumn(control, 1);
                    control.Margin = new Thickness(16, 0, 0, 0);
                    control.VerticalAlignment = VerticalAlignment.Center;
                }
                grid.Children.Add(control);
            }

            // Added after the control is built, so by the time Refresh runs the RowView already
            // has its Sync delegate.
            rows.Add(rv);
            return borderGrid;
        }

        // ----------------------------------------------------------- controls

        private Button LinkButton(TextBlock text, Action click, string tip)
        {
            // The template keeps only a ContentPresenter, which removes the button chrome so it
            // looks like underlined text. Being a Button, it still takes keyboard focus and
            // answers Enter and Space through Click.
            text.Foreground = (System.Windows.Media.Brush)FindResource("AccentInk");
            text.TextDecorations = TextDecorations.Underline;
            var template = new ControlTemplate(typeof(Button)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
            var b = new Button { Content = text, Template = template, Cursor = System.Windows.Input.Cursors.Hand,
                ToolTip = tip, VerticalAlignment = VerticalAlignment.Center };
            b.Click += (s, e) => click();
            return b;
        }

        /// <summary>
        /// Text in the Latin font, forced left-to-right so numbers, paths and codes are not
        /// reordered inside the right-to-left layout.
        /// </summary>
        private TextBlock LatinText(string s, double size = 12.5, bool bold = false) => new TextBlock
        {
            Text = s, FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"),
            FlowDirection = FlowDirection.LeftToRight, FontSize = size,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal, VerticalAlignment = VerticalAlignment.Center,
        };

        /// <summary>
        /// A light rounded box with a minimum width of 74, so short values such as "5" do not make
        /// the chip shrink and shift the layout.
        /// </summary>
        private Border ValueChip(UIElement content) => new Border
        {
            Background = new SolidColorBrush(Color.FromRgb(241, 244, 247)), CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 3, 10, 3), MinWidth = 74, Child = content, VerticalAlignment = VerticalAlignment.Center,
        };

        /// <summary>
        /// A button with the given style resource key and a click action.
        /// </summary>
        private Button Btn(string styleKey, object content, Action click)
        {
            var b = new Button { Style = (Style)FindResource(styleKey), Content = content };
            b.Click += (s, e) => click();
            return b;
        }

        private FrameworkElement BuildControl(RowSpec r, RowView rv, StackPanel lab)
        {
            // The first switch covers the row kinds that are not bound to one setting. Every such
            // case returns here, so only setting rows reach the second switch and read r.Def.
            switch (r.Kind)
            {
                case RowKind.Info:
                {
                    // For the "ETABSnn" row, shows the host's reported version, or a Persian
                    // "unknown" when it is empty, in bold Latin text only when a version is known.
                    // Every other Info row shows a fixed Persian value.
                    string v = r.Key == "ETABSnn" ? (vm.Host.EtabsVersion.Length > 0
                        ? vm.Host.EtabsVersion : "ناشناخته") : "فارسی";
                    var tb = r.Key == "ETABSnn" && vm.Host.EtabsVersion.Length > 0
                        ? LatinText(v, bold: true) : new TextBlock { Text = v, FontWeight = FontWeights.Bold, FontSize = 12.5 };
                    tb.HorizontalAlignment = HorizontalAlignment.Center;
                    return ValueChip(tb);
                }
                case RowKind.Folder:
                    return FolderRow(r, lab);
                case RowKind.Cache:
                {
                    // The cache size appears under the label. The clear button asks for
                    // confirmation first, then shows the size that ClearTileCache returns and
                    // flashes a message.
                    var size = new TextBlock { FontWeight = FontWeights.Bold, FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"),
                        FlowDirection = FlowDirection.LeftToRight, Text = vm.Host.TileCacheSize };
                    var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
                    line.Children.Add(size);
                    line.Children.Add(new TextBlock { Text = " روی این رایانه", Style = (Style)FindResource("Hint") });
                    lab.Children.Add(line);
                    return Btn("BtnDanger", "پاک کردن حافظه", () => Confirm(true, "حافظه کاشی‌های نقشه پاک شود؟",
                        "کاشی‌ها دوباره از اینترنت دریافت می‌شوند و نقشه بار اول کندتر باز می‌شود.",
                        "پاک کردن", () => { size.Text = vm.Host.ClearTileCache(); Flash("حافظه نقشه پاک شد."); }));
                }
                case RowKind.Lock:
                {
                    // Shows the lock number (or "-" when the host has none) and the user type. The
                    // status pill is green when Hid is non-null and red otherwise.
                    var line = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
                    line.Children.Add(Kv("شماره قفل", LatinText(vm.Host.Hid ?? "-", 14, true)));
                    line.Children.Add(Kv("نوع کاربر", new TextBlock { Text = vm.Host.IsBetaUser ? "کاربر بتا" : "کاربر عادی",
                        FontWeight = FontWeights.Bold, FontSize = 14 }));
                    lab.Children.Add(line);
                    bool found = vm.Host.Hid != null;
                    return new Border
                    {
                        Background = (System.Windows.Media.Brush)FindResource(found ? "OkBg" : "ErrBg"),
                        CornerRadius = new CornerRadius(12), Padding = new Thickness(10, 2, 10, 2),
                        Child = new TextBlock { Text = found ? "قفل متصل است" : "قفل پیدا نشد", FontWeight = FontWeights.Bold,
                            FontSize = 12, Foreground = (System.Windows.Media.Brush)FindResource(found ? "OkInk" : "Err") },
                    };
                }
                // Shows the host's email under the label and a button that asks the host to make
                // the request file.
                case RowKind.KmKey:
                    var line2 = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
                    line2.Children.Add(new TextBlock { Text = "نشانی ایمیل: ", Style = (Style)FindResource("Hint") });
                    var mail = LatinText(vm.Host.Email, 12);
                    mail.Foreground = (System.Windows.Media.Brush)FindResource("AccentInk");
                    line2.Children.Add(mail);
                    lab.Children.Add(line2);
                    var make = new StackPanel { Orientation = Orientation.Horizontal };
                    make.Children.Add(new TextBlock { Text = "ساخت فایل درخواست " });
                    make.Children.Add(LatinText("(.KMkey)"));
                    var makeButton = Btn("BtnAccent", make, vm.Host.MakeKmKeyRequest);
                    // Without a lock the button is disabled and a warning line explains why.
                    if (vm.Host.Hid == null)
                    {
                        makeButton.IsEnabled = false;
                        lab.Children.Add(new TextBlock { Text = "برای ساخت فایل درخواست، قفل باید به رایانه وصل باشد.",
                            Foreground = (System.Windows.Media.Brush)FindResource("WarnInk"), FontSize = 12, Margin = new Thickness(0, 4, 0, 0) });
                    }
                    return makeButton;
                // Shows the version and a link that opens the site through the host.
                case RowKind.Version:
                    var line3 = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
                    line3.Children.Add(Kv("نسخه", LatinText(vm.Host.Version, 14, true)));
                    // A link is a Tab-reachable control with its own tooltip.
                    line3.Children.Add(Kv("وب‌سایت", LinkButton(LatinText("vendor.example", 14, true), vm.Host.OpenWebsite, "باز کردن وب‌سایت سازنده")));
                    lab.Children.Add(line3);
                    // Hidden, not disabled, when the host has no update service.
                    return vm.Host.Offers("update.check")
                        ? (FrameworkElement)Btn("BtnBase", "بررسی به‌روزرسانی", vm.Host.CheckForUpdate)
                        : new Border();
                // Export and import are handed to the host as they are; this screen does not
                // update any value after them.
                case RowKind.Io:
                    var io = new StackPanel { Orientation = Orientation.Horizontal };
                    io.Children.Add(Btn("BtnAccent", "خروجی گرفتن", vm.Host.ExportSettings));
                    var imp = Btn("BtnBase", "وارد کردن", vm.Host.ImportSettings);
                    imp.Margin = new Thickness(8, 0, 0, 0);
                    io.Children.Add(imp);
                    return io;
                // A fixed green tick and a Persian "active" word, with no binding to any setting.
                case RowKind.Fact:
                    var fact = new StackPanel { Orientation = Orientation.Horizontal };
                    fact.Children.Add(new Border
                    {
                        Width = 20, Height = 20, CornerRadius = new CornerRadius(10),
                        Background = (System.Windows.Media.Brush)FindResource("OkBg"), Margin = new Thickness(0, 0, 6, 0),
                        Child = new TextBlock { Text = "✓", Foreground = (System.Windows.Media.Brush)FindResource("OkInk"),
                            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                            FontWeight = FontWeights.Bold },
                    });
                    fact.Children.Add(new TextBlock { Text = "فعال", VerticalAlignment = VerticalAlignment.Center });
                    return fact;
                // Goes through AskResetAll, which asks for confirmation before resetting anything.
                case RowKind.ResetAll:
                    return Btn("BtnDanger", "بازنشانی همه تنظیمات", AskResetAll);
                case RowKind.Checklist:
                    return Checklist(rv);
                case RowKind.LoadColours:
                    return LoadColours(rv);
            }
            // Setting rows are dispatched on the definition's kind; a null Def at this point would
            // throw.
            switch (r.Def.Kind)
            {
                case SettingKind.Bool:
                case SettingKind.InvertedBool:
                    return Toggle(r, rv);
                case SettingKind.MenuStyle:
                    return MenuStyle(r, rv);
                case SettingKind.Minutes:
                    return Minutes(r, r.Def, rv);
                // This single integer setting gets the typed stepper; every other Int setting
                // becomes a percent slider.
                case SettingKind.Int when r.Key == "BackupKeepCount":
                    return Keep(r, r.Def, rv);
                case SettingKind.Int:
                    return Percent(r, r.Def, rv);
                case SettingKind.Double:
                    return Scale(r, r.Def, rv);
                case SettingKind.Text:
                    return TextField(r, r.Def, rv);
                case SettingKind.Hex:
                    return Swatch(r, rv);
                case SettingKind.Choice:
                    // Two choice settings have their own pictures; every other choice becomes a
                    // segmented control.
                    if (r.Key == "ToastCorner") return Corner(r, rv);
                    if (r.Key == "BusyBannerStyle") return BannerStyles(r, rv);
                    return Segmented(r, rv);
                case SettingKind.Palette:
                    return PaletteRow(rv);
            }
            // No control is built for other kinds; BuildRow then shows the label panel alone.
            return null;
        }

        /// <summary>
        /// A caption above a value, left-aligned, with a 22-pixel gap before the next pair.
        /// </summary>
        private StackPanel Kv(string caption, FrameworkElement value)
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 22, 0) };
            panel.Children.Add(new TextBlock { Text = caption, Style = (Style)FindResource("Hint"), FontSize = 11.5 });
            value.HorizontalAlignment = HorizontalAlignment.Left;
            panel.Children.Add(value);
            return panel;
        }

        /// <summary>
        /// A switch with a "on"/"off" word in front of it; the word is set only by Sync.
        /// </summary>
        private FrameworkElement Toggle(RowSpec r, RowView rv)
        {
            var text = new TextBlock { Foreground = (System.Windows.Media.Brush)FindResource("HintText"), FontSize = 12,
                MinWidth = 38, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0) };
            var sw = new CheckBox { Style = (Style)FindResource("Switch"), VerticalAlignment = VerticalAlignment.Center, ToolTip = r.Label };
            AutomationName(sw, r.Label);
            // Click fires only on user interaction, not when Sync sets IsChecked, so this handler
            // needs no syncing check.
            sw.Click += (s, e) => vm.Set(r.Key, sw.IsChecked == true);
            // Casts the session value to bool, so the setting must hold a bool.
            rv.Sync = () =>
            {
                bool on = (bool)vm.Session.Get(r.Key);
                sw.IsChecked = on;
                text.Text = on ? "روشن" : "خاموش";
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(text);
            panel.Children.Add(sw);
            return panel;
        }

        /// <summary>A screen reader announces the name; a ControlTemplate that
        /// draws over a control does not carry its own.</summary>
        private static void AutomationName(System.Windows.DependencyObject d, string name)
            => System.Windows.Automation.AutomationProperties.SetName(d, name);

        /// <summary>
        /// Preset minute values as clickable pills, a slider in steps of 5 between the definition's
        /// Min and Max, and a chip with the current value.
        /// </summary>
        private FrameworkElement Minutes(RowSpec r, SettingDef def, RowView rv)
        {
            var presets = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
            var buttons = new List<(int, Border)>();
            foreach (int v in r.Presets)
            {
                var b = new Border
                {
                    BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(12),
                    Padding = new Thickness(9, 1, 9, 1), Margin = new Thickness(0, 0, 4, 0),
                    Cursor = System.Windows.Input.Cursors.Hand, Child = LatinText(v.ToString(IC), 11.5),
                };
                // A preset writes its value directly; Refresh then moves the slider and highlights
                // the pill.
                b.MouseLeftButtonUp += (s, e) => vm.Set(r.Key, v);
                presets.Children.Add(b);
                buttons.Add((v, b));
            }
            // TickFrequency, SmallChange and LargeChange are all 5. Dragging can still give other
            // values, which are rounded to whole minutes when written.
            var slider = new Slider { Style = (Style)FindResource("Rng"), Minimum = def.Min, Maximum = def.Max,
                TickFrequency = 5, SmallChange = 5, LargeChange = 5 };
            AutomationName(slider, r.Label);
            var num = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            var numText = LatinText("", 12.5, true);
            num.Children.Add(numText);
            num.Children.Add(new TextBlock { Text = " دقیقه", FontWeight = FontWeights.Bold, FontSize = 12.5 });
            // Skipped during Refresh, because Sync setting slider.Value raises ValueChanged.
            slider.ValueChanged += (s, e) => { if (!syncing) vm.Set(r.Key, (int)Math.Round(slider.Value)); };
            rv.Sync = () =>
            {
                int v = (int)vm.Session.Get(r.Key);
                slider.Value = v;
                numText.Text = v.ToString(IC);
                // A pill is highlighted only when it equals the current value exactly. A value
                // such as 17 set by dragging lights none of them.
                foreach (var (value, b) in buttons)
                {
                    bool on = value == v;
                    b.BorderBrush = on ? (System.Windows.Media.Brush)FindResource("AccentBrush") : new SolidColorBrush(Color.FromRgb(213, 220, 227));
                    b.Background = on ? (System.Windows.Media.Brush)FindResource("AccentSoft") : Brushes.White;
                }
            };
            var wrap = new StackPanel { Orientation = Orientation.Horizontal };
            wrap.Children.Add(presets);
            wrap.Children.Add(slider);
            wrap.Children.Add(ValueChip(num));
            ((Border)wrap.Children[2]).Margin = new Thickness(10, 0, 0, 0);
            return wrap;
        }

        /// <summary>
        /// A whole number with typed entry, step buttons and the 0 = unlimited
        /// meaning spelled out.
        /// </summary>
        private FrameworkElement Keep(RowSpec r, SettingDef d, RowView rv)
        {
            // A text box between plus and minus buttons, with an "unlimited" pill shown when the
            // value is 0.
            var box = new TextBox
            {
                Width = 56, Height = 28, BorderThickness = new Thickness(0),
                TextAlignment = TextAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center,
                FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"), FlowDirection = FlowDirection.LeftToRight,
            };
            AutomationName(box, r.Label);
            // Every write is clamped to the definition's Min..Max. With Min 0 and Max 50, typing
            // 80 stores 50 and pressing minus at 0 stores 0.
            void Set(int n) => vm.Set(r.Key, Math.Max((int)d.Min, Math.Min((int)d.Max, n)));
            // Builds one step button. It reads the current value from the session, applies the
            // step function, and passes the result through the clamping Set.
            Button Arrow(string s, Func<int, int> f)
            {
                var b = new Button { Style = (Style)FindResource("BtnBase"), Width = 28, Height = 28, Padding = new Thickness(0), BorderThickness = new Thickness(0),
                    Content = LatinText(s, 14) };
                b.Background = new SolidColorBrush(Color.FromRgb(244, 247, 250));
                b.Click += (o, e) => Set(f((int)vm.Session.Get(r.Key)));
                return b;
            }
            // NumberStyles.None accepts only digits: no sign, spaces or separators. "12" stores
            // 12, while "-3", " 4" or "abc" fail to parse and store 0, which is then clamped.
            box.LostFocus += (s, e) => Set(int.TryParse(box.Text, NumberStyles.None, IC, out int n) ? n : 0);
            var unlimited = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("OkBg"), CornerRadius = new CornerRadius(10),
                Padding = new Thickness(8, 0, 8, 1), Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock { Text = "نامحدود", Foreground = (System.Windows.Media.Brush)FindResource("OkInk"), FontSize = 12 },
            };
            // The pill is Hidden rather than Collapsed when the value is non-zero, so it still
            // takes its width and the stepper does not jump sideways.
            rv.Sync = () =>
            {
                int n = (int)vm.Session.Get(r.Key);
                box.Text = n.ToString(IC);
                // 0 means unlimited.
                unlimited.Visibility = n == 0 ? Visibility.Visible : Visibility.Hidden;
            };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(unlimited);
            // Steps are 1 below 10 and 5 from there. Plus takes 9 to 10 and 10 to 15. Minus takes
            // 10 to 9 and 15 to 10. The minus test uses <= 10, so the two directions retrace each
            // other around 10.
            panel.Children.Add(new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromRgb(201, 210, 220)), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(7), ClipToBounds = true,
                Child = new StackPanel { Orientation = Orientation.Horizontal,
                    Children = { Arrow("+", n => n + (n < 10 ? 1 : 5)), box, Arrow("−", n => n - (n <= 10 ? 1 : 5)) } },
            });
            return panel;
        }

        /// <summary>
        /// A slider with steps of 1 between Min and Max, and a chip showing the value with a "%"
        /// sign.
        /// </summary>
        private FrameworkElement Percent(RowSpec r, SettingDef d, RowView rv)
        {
            var slider = new Slider { Style = (Style)FindResource("Rng"), Minimum = d.Min, Maximum = d.Max, TickFrequency = 1 };
            AutomationName(slider, r.Label);
            var num = LatinText("", 12.5, true);
            num.HorizontalAlignment = HorizontalAlignment.Center;
            // The slider value is rounded to a whole number before it is written, and nothing is
            // written during Refresh.
            slider.ValueChanged += (s, e) => { if (!syncing) vm.Set(r.Key, (int)Math.Round(slider.Value)); };
            rv.Sync = () => { int v = (int)vm.Session.Get(r.Key); slider.Value = v; num.Text = v.ToString(IC) + "%"; };
            var wrap = new StackPanel { Orientation = Orientation.Horizontal };
            wrap.Children.Add(slider);
            var chip = ValueChip(num);
            chip.Margin = new Thickness(10, 0, 0, 0);
            wrap.Children.Add(chip);
            return wrap;
        }

        /// <summary>
        /// A slider for a double between Min and Max, labelled "shorter" and "longer", with a chip
        /// that shows "normal" at 1 or the factor followed by "times".
        /// </summary>
        private FrameworkElement Scale(RowSpec r, SettingDef d, RowView rv)
        {
            var slider = new Slider { Style = (Style)FindResource("Rng"), Minimum = d.Min, Maximum = d.Max, TickFrequency = 0.25 };
            AutomationName(slider, r.Label);
            var val = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            // Writes are snapped to quarter steps by multiplying by 4, rounding and dividing. 1.37
            // gives 5.48, which rounds to 5 and stores 1.25. Math.Round rounds halves to even, so
            // 1.375 gives 5.5, which rounds to 6 and stores 1.5.
            slider.ValueChanged += (s, e) => { if (!syncing) vm.Set(r.Key, Math.Round(slider.Value * 4) / 4); };
            rv.Sync = () =>
            {
                double v = (double)vm.Session.Get(r.Key);
                slider.Value = v;
                val.Children.Clear();
                // A tolerance instead of ==, so a value of 1 reads as "normal" rather than "1"
                // despite rounding.
                if (Math.Abs(v - 1) < 1e-9)
                    val.Children.Add(new TextBlock { Text = "عادی", FontWeight = FontWeights.Bold, FontSize = 12.5 });
                else
                {
                    // "0.##" drops trailing zeros and keeps at most two decimals: 1.25 shows
                    // "1.25", 1.5 shows "1.5" and 2 shows "2".
                    val.Children.Add(LatinText(v.ToString("0.##", IC), 12.5, true));
                    val.Children.Add(new TextBlock { Text = " برابر", FontWeight = FontWeights.Bold, FontSize = 12.5 });
                }
            };
            var wrap = new StackPanel { Orientation = Orientation.Horizontal };
            wrap.Children.Add(new TextBlock { Text = "کوتاه‌تر", Style = (Style)FindResource("Hint"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
            wrap.Children.Add(slider);
            wrap.Children.Add(new TextBlock { Text = "بلندتر", Style = (Style)FindResource("Hint"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 10, 0) });
            wrap.Children.Add(ValueChip(val));
            return wrap;
        }

        /// <summary>
        /// A fixed-width text box with a "length/max" counter drawn over its right end. MaxLength
        /// makes the box refuse input past the definition's limit.
        /// </summary>
        private FrameworkElement TextField(RowSpec r, SettingDef d, RowView rv)
        {
            var grid = new Grid { Width = BannerPreviewWidth };
            // The 52-pixel right padding keeps typed text from running under the counter.
            var box = new TextBox
            {
                Style = (Style)FindResource("Field"), MaxLength = d.MaxLength, Padding = new Thickness(8, 0, 52, 0),
            };
            AutomationName(box, r.Label);
            var count = LatinText("", 11);
            count.Foreground = (System.Windows.Media.Brush)FindResource("Muted");
            count.HorizontalAlignment = HorizontalAlignment.Right;
            count.Margin = new Thickness(0, 0, 9, 0);
            // The counter ignores the mouse, so clicks on it reach the text box underneath.
            count.IsHitTestVisible = false;
            // Every edit writes the whole text at once. The counter is updated even during
            // Refresh, while the write is skipped then.
            box.TextChanged += (s, e) =>
            {
                count.Text = box.Text.Length.ToString(IC) + "/" + d.MaxLength.ToString(IC);
                if (!syncing) vm.Set(r.Key, box.Text);
            };
            rv.Sync = () =>
            {
                string v = (string)vm.Session.Get(r.Key);
                // The text is replaced only when it differs, so a Refresh after the user's own
                // edit does not reset the text, and with it the caret, while typing.
                if (box.Text != v) box.Text = v;
                count.Text = v.Length.ToString(IC) + "/" + d.MaxLength.ToString(IC);
            };
            grid.Children.Add(box);
            grid.Children.Add(count);
            return grid;
        }

        /// <summary>
        /// Shared by the swatches, load colours, palettes and the change list. Any alpha from
        /// ColourHex.ToColor is dropped, so the brush is always opaque.
        /// </summary>
        internal static SolidColorBrush Hex(string hex)
        {
            var c = ColourHex.ToColor(hex);
            return new SolidColorBrush(Color.FromRgb(c.R, c.G, c.B));
        }

        /// <summary>
        /// A button showing a colour square and its "#"-prefixed code. It is laid out left to right
        /// so the square stays before the code. The session holds the code without "#".
        /// </summary>
        private FrameworkElement Swatch(RowSpec r, RowView rv)
        {
            var chip = new Border { Width = 24, Height = 24, CornerRadius = new CornerRadius(5),
                BorderBrush = new SolidColorBrush(Color.FromArgb(38, 0, 0, 0)), BorderThickness = new Thickness(1) };
            var code = LatinText("", 12);
            code.Margin = new Thickness(6, 0, 8, 0);
            code.Foreground = (System.Windows.Media.Brush)FindResource("HintText");
            var body = new StackPanel { Orientation = Orientation.Horizontal, FlowDirection = FlowDirection.LeftToRight };
            code.Margin = new Thickness(8, 0, 6, 0);
            body.Children.Add(chip);
            body.Children.Add(code);
            var b = new Button { Style = (Style)FindResource("BtnBase"), Padding = new Thickness(4, 3, 4, 3), Content = body,
                Tag = "swatch:" + r.Key };
            AutomationName(b, r.Label);
            // The picker starts from the session's current code and writes the chosen code back
            // through vm.Set.
            b.Click += (s, e) => Picker(b, (string)vm.Session.Get(r.Key), hex => vm.Set(r.Key, hex));
            rv.Sync = () =>
            {
                string v = (string)vm.Session.Get(r.Key);
                chip.Background = Hex(v);
                code.Text = "#" + v;
            };
            return b;
        }

        /// <summary>
        /// One radio button per option, inside a rounded, clipped border so the buttons read as a
        /// single strip.
        /// </summary>
        private FrameworkElement Segmented(RowSpec r, RowView rv)
        {
            var border = new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromRgb(184, 194, 204)), BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(7), ClipToBounds = true,
            };
            var seg = new StackPanel { Orientation = Orientation.Horizontal };
            var radios = new List<RadioButton>();
            foreach (var o in r.Options)
            {
                // The group name includes the row key, so two segmented rows never uncheck each
                // other. Tag keeps the option key that is compared in Sync.
                var c = new RadioButton { Style = (Style)FindResource("SegButton"), GroupName = "seg-" + r.Key, Content = o.Value, Tag = o.Key };
                // Checking from Sync is ignored, so only a user pick writes the option key.
                c.Checked += (s, e) => { if (!syncing) vm.Set(r.Key, o.Key); };
                radios.Add(c);
                seg.Children.Add(c);
            }
            border.Child = seg;
            rv.Sync = () =>
            {
                string cur = (string)vm.Session.Get(r.Key);
                foreach (var c in radios) c.IsChecked = (string)c.Tag == cur;
            };
            return border;
        }

        /// <summary>
        /// A small screen picture with four clickable corner spots, next to a button that shows a
        /// sample toast.
        /// </summary>
        private FrameworkElement Corner(RowSpec r, RowView rv)
        {
            var shot = new Grid { Width = 132, Height = 82, FlowDirection = FlowDirection.LeftToRight, Margin = new Thickness(0, 0, 0, 9) };
            shot.Children.Add(new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromRgb(140, 151, 164)), BorderThickness = new Thickness(2),
                CornerRadius = new CornerRadius(6),
                Background = new LinearGradientBrush(Color.FromRgb(244, 247, 250), Color.FromRgb(233, 238, 243), 90),
            });
            var spots = new List<(string, Border)>();
            // The first letter picks top or bottom and the second picks left or right. The picture
            // is fixed left to right so "L" stays on the left inside the right-to-left window.
            foreach (var id in new[] { "TL", "TR", "BL", "BR" })
            {
                var spot = new Border
                {
                    Width = 36, Height = 16, CornerRadius = new CornerRadius(3), Margin = new Thickness(5),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    HorizontalAlignment = id[1] == 'L' ? HorizontalAlignment.Left : HorizontalAlignment.Right,
                    VerticalAlignment = id[0] == 'T' ? VerticalAlignment.Top : VerticalAlignment.Bottom,
                };
                spot.MouseLeftButtonUp += (s, e) => vm.Set(r.Key, id);
                shot.Children.Add(spot);
                spots.Add((id, spot));
            }
            // A stand drawn 8 pixels below the screen through a negative margin, so the picture
            // reads as a monitor.
            var bottomBar = new Border
            {
                Width = 30, Height = 6, Background = new SolidColorBrush(Color.FromRgb(140, 151, 164)),
                CornerRadius = new CornerRadius(0, 0, 4, 4), VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, -8),
            };
            shot.Children.Add(bottomBar);
            rv.Sync = () =>
            {
                string cur = (string)vm.Session.Get(r.Key);
                foreach (var (id, spot) in spots)
                {
                    bool on = id == cur;
                    spot.Background = on ? (System.Windows.Media.Brush)FindResource("AccentBrush") : Brushes.White;
                    spot.BorderBrush = new SolidColorBrush(Color.FromRgb(154, 165, 177));
                    spot.BorderThickness = new Thickness(on ? 0 : 1.5);
                }
            };
            var test = new StackPanel { Orientation = Orientation.Horizontal };
            // The sample uses the session's current, unsaved ToastScale and corner, so the user
            // can try a value before pressing OK.
            var bTest = Btn("BtnAccent", "نمایش یک اعلان نمونه", () => vm.Host.ShowSampleToast((double)vm.Session.Get("ToastScale"), (string)vm.Session.Get(r.Key)));
            bTest.VerticalAlignment = VerticalAlignment.Center;
            bTest.Margin = new Thickness(0, 0, 10, 0);
            test.Children.Add(bTest);
            test.Children.Add(shot);
            return test;
        }

        /// <summary>
        /// A gallery of live banner previews, one framed option per style, with a radio-like dot
        /// and a "default" tag on the default style.
        /// </summary>
        private FrameworkElement BannerStyles(RowSpec r, RowView rv)
        {
            var wrap = new WrapPanel { Orientation = Orientation.Horizontal };
            var opts = new List<(string, Border, Ellipse)>();

            foreach (var o in r.Options)
            {
                string id = o.Key;
                // The live sample is the banner itself (vector, so its text stays sharp).
                var preview = BusyBannerStyles.CreatePreview(id, 468, 39);

                var thumb = new Border
                {
                    // A light swatch under every option, so pale styles do not
                    // read as empty space on a white card.
                    Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(4, 6, 4, 6),
                    Child = new Viewbox
                    {
                        Width = BannerPreviewWidth, Stretch = Stretch.Uniform,
                        Child = preview,
                    },
                };

                var dot = new Ellipse { Width = 7, Height = 7 };
                var dotHost = new Grid
                {
                    Width = 15, Height = 15, Margin = new Thickness(0, 0, 6, 0),
                    Children =
                    {
                        new Ellipse { Stroke = new SolidColorBrush(Color.FromRgb(154, 165, 177)), StrokeThickness = 1.5 },
                        dot,
                    },
                };

                var caption = new StackPanel
                {
                    Orientation = Orientation.Horizontal, Margin = new Thickness(0, 7, 0, 0),
                    Children =
                    {
                        dotHost,
                        new TextBlock { Text = o.Value, FontSize = 12.5 },
                    },
                };
                // Only the style equal to BusyBannerStyles.Default gets the extra tag.
                if (id == BusyBannerStyles.Default)
                    caption.Children.Add(new TextBlock
                        { Text = "پیش‌فرض", FontSize = 11, Margin = new Thickness(8, 1, 0, 0),
                          Foreground = (System.Windows.Media.Brush)FindResource("Muted") });

                var option = new StackPanel { Children = { thumb, caption } };

                var frame = new Border
                {
                    Padding = new Thickness(8), CornerRadius = new CornerRadius(9), BorderThickness = new Thickness(1.5),
                    Background = Brushes.White, Margin = new Thickness(0, 0, 12, 12),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Child = option, Tag = id,
                };
                // Clicking anywhere on the frame stores that style's key.
                frame.MouseLeftButtonUp += (s, e) => vm.Set(r.Key, id);
                wrap.Children.Add(frame);
                opts.Add((id, frame, dot));
            }

            rv.Sync = () =>
            {
                // The stored value is read with "as string", so a non-string becomes null, and
                // then passed through BusyBannerStyles.Normalize before it is compared with each
                // option key.
                string cur = BusyBannerStyles.Normalize(vm.Session.Get(r.Key) as string);
                foreach (var (id, frame, dot) in opts)
                {
                    bool on = id == cur;
                    frame.BorderBrush = on ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("Line");
                    dot.Fill = on ? (System.Windows.Media.Brush)FindResource("AccentBrush") : Brushes.Transparent;
                }
            };

            return wrap;
        }

        /// <summary>
        /// Two framed miniatures, classic (false) then modern (true). Clicking one stores the bool;
        /// Sync outlines the current one and fills its dot.
        /// </summary>
        private FrameworkElement MenuStyle(RowSpec r, RowView rv)
        {
            var wrap = new StackPanel { Orientation = Orientation.Horizontal };
            // Miniatures first, captions under them.
            var opts = new List<(bool, Border, Ellipse)>();
            foreach (bool modern in new[] { false, true })
            {
                var thumb = MenuThumb(modern);
                var dot = new Ellipse { Width = 7, Height = 7 };
                var dotHost = new Grid { Width = 15, Height = 15, Margin = new Thickness(0, 0, 6, 0), Children =
                    { new Ellipse { Stroke = new SolidColorBrush(Color.FromRgb(154, 165, 177)), StrokeThickness = 1.5 }, dot } };
                var caption = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0), Children =
                    { dotHost, new TextBlock { Text = modern ? "مدرن" : "کلاسیک", FontSize = 12.5 } } };
                var option = new StackPanel { Children = { thumb, caption } };
                var frame = new Border {
                    Width = 210, Padding = new Thickness(8), CornerRadius = new CornerRadius(9), BorderThickness = new Thickness(1.5),
                    Background = Brushes.White, Margin = new Thickness(0, 0, 12, 0), Cursor = System.Windows.Input.Cursors.Hand,
                    Child = option,
                };
                frame.MouseLeftButtonUp += (s, e) => vm.Set(r.Key, modern);
                wrap.Children.Add(frame);
                opts.Add((modern, frame, dot));
            }
            rv.Sync = () =>
            {
                bool cur = (bool)vm.Session.Get(r.Key);
                foreach (var (m, frame, dot) in opts)
                {
                    bool on = m == cur;
                    frame.BorderBrush = on ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("Line");
                    dot.Fill = on ? (System.Windows.Media.Brush)FindResource("AccentBrush") : Brushes.Transparent;
                }
            };
            return wrap;
        }

        /// <summary>
        /// Draws a fixed 190×84 sketch of a window from plain rectangles, either with a drop-down
        /// menu or with tabs and tiles. The canvas is left to right so the coordinates below are
        /// not mirrored.
        /// </summary>
        private static FrameworkElement MenuThumb(bool modern)
        {
            var c = new Canvas { Width = 190, Height = 84, FlowDirection = FlowDirection.LeftToRight };
            // Adds one rectangle at x, y on the canvas. fill and stroke are hex codes without "#",
            // converted by BrushConverter.
            void R(double x, double y, double w, double h, string fill, double rad = 0, string stroke = null)
            {
                var rect = new System.Windows.Shapes.Rectangle { Width = w, Height = h, RadiusX = rad, RadiusY = rad,
                    Fill = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#" + fill) };
                if (stroke != null) { rect.Stroke = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#" + stroke); rect.StrokeThickness = 1; }
                Canvas.SetLeft(rect, x); Canvas.SetTop(rect, y);
                c.Children.Add(rect);
            }
            R(0, 0, 190, 84, "EEF1F4", 5);
            R(0, 0, 190, 16, "DDE2E8");                       // title bar
            if (!modern)
            {
                R(120, 5, 60, 7, "B8C2CC", 2);                // classic: menu bar
                R(96, 16, 86, 62, "FFFFFF", 0, "C9D2DC");     // drop-down
                foreach (int y in new[] { 24, 34, 44, 54, 64 })
                {
                    R(104, y, 58, 5, "C9D2DC", 2);            // commands
                    R(168, y - 1, 7, 7, "DDE2E8", 1);          // their icon slot
                }
            }
            else
            {
                R(150, 4, 30, 8, "1BA1E2", 4);                // modern: tab row
                R(112, 5, 30, 6, "B8C2CC", 3);
                R(14, 19, 168, 60, "FFFFFF", 8, "D5DCE3");     // the card
                R(170, 27, 4, 44, "1BA1E2", 2);                // accent band
                foreach (var (x, fill) in new[] { (120, "E3F2FB"), (66, "EEE9F8"), (22, "E3F4EA") })
                {
                    R(x, 27, 40, 44, fill, 5);                 // tile
                    R(x + 6, 33, 10, 10, "FFFFFF", 3);         // glyph
                    R(x + 6, 49, 28, 4, "FFFFFF", 2);          // lines
                    R(x + 6, 57, 20, 4, "FFFFFF", 2);
                }
            }
            return c;
        }

        /// <summary>
        /// Two columns of check boxes, one per key in SettingsCatalog.ChecklistFieldKeys. Each box
        /// is its own bool setting, written on click and read back in Sync.
        /// </summary>
        private FrameworkElement Checklist(RowView rv)
        {
            var grid = new UniformGrid { Columns = 2 };
            var boxes = new List<(string, CheckBox)>();
            foreach (var key in SettingsCatalog.ChecklistFieldKeys)
            {
                var cb = new CheckBox { Style = (Style)FindResource("Check"), Content = SettingsLayout.ChecklistLabels[key],
                    Margin = new Thickness(0, 3, 18, 3), FontSize = 12.5, VerticalContentAlignment = VerticalAlignment.Center };
                cb.Click += (s, e) => vm.Set(key, cb.IsChecked == true);
                grid.Children.Add(cb);
                boxes.Add((key, cb));
            }
            rv.Sync = () => { foreach (var (k, cb) in boxes) cb.IsChecked = (bool)vm.Session.Get(k); };
            return grid;
        }

        /// <summary>
        /// A four-column grid of colour chips, one per load colour. Each chip opens the colour
        /// picker, and the row has a reset button and a sample line drawn in the current colours.
        /// </summary>
        private FrameworkElement LoadColours(RowView rv)
        {
            var grid = new UniformGrid { Columns = 4 };
            var chips = new List<(string, Border, Border)>();
            foreach (var pair in SettingsCatalog.LoadColours)
            {
                string key = pair.Key;
                string name = SettingsLayout.LoadColourLabel(key);
                var chip = new Border { Width = 18, Height = 18, CornerRadius = new CornerRadius(4),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(38, 0, 0, 0)), BorderThickness = new Thickness(1),
                    Margin = new Thickness(0, 0, 7, 0) };
                var cell = new StackPanel { Orientation = Orientation.Horizontal };
                cell.Children.Add(chip);
                // A label made only of ASCII characters (code below 128) gets the Latin font and
                // left-to-right flow; any other label uses the default Persian face.
                cell.Children.Add(name.All(ch => ch < 128)
                    ? LatinText(name, 12)
                    : new TextBlock { Text = name, FontSize = 12, VerticalAlignment = VerticalAlignment.Center });
                var frame = new Border { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(7, 4, 7, 4), Margin = new Thickness(0, 0, 6, 6), Background = Brushes.White,
                    Cursor = System.Windows.Input.Cursors.Hand, Child = cell, Tag = "lc:" + key };
                // The picker starts from the key's current code and writes the chosen code through
                // vm.Set.
                frame.MouseLeftButtonUp += (s, e) => Picker(frame, (string)vm.Session.Get(key), hex => vm.Set(key, hex));
                grid.Children.Add(frame);
                chips.Add((key, chip, frame));
            }

            var sample = new TextBlock { FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"), FlowDirection = FlowDirection.LeftToRight,
                FontSize = 12, VerticalAlignment = VerticalAlignment.Center };
            var sampleBox = new Border { BorderBrush = (System.Windows.Media.Brush)FindResource("Line"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6),
                Padding = new Thickness(9, 4, 9, 4), Child = sample };
            var footer = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
            // Writes every default straight into the session first, then sends the first key once
            // more through vm.Set, so a single Changed event refreshes all chips at once.
            var reset = Btn("BtnBase", "بازگشت به رنگ‌های پیش‌فرض", () =>
            {
                // The shipped defaults for every load colour.
                foreach (var d in SettingsCatalog.LoadColours) vm.Session.Set(d.Key, d.Value);
                // One change, so the footer shows the restore (and so its write).
                vm.Set(SettingsCatalog.LoadColours[0].Key, SettingsCatalog.LoadColours[0].Value);
            });
            DockPanel.SetDock(reset, Dock.Right);
            footer.Children.Add(reset);
            var sampleRow = new StackPanel { Orientation = Orientation.Horizontal };
            sampleRow.Children.Add(new TextBlock { Text = "نمونه: ", Style = (Style)FindResource("Hint"), VerticalAlignment = VerticalAlignment.Center });
            sampleRow.Children.Add(sampleBox);
            footer.Children.Add(sampleRow);

            // Refreshes each chip's colour, outlines chips that differ from the stored value in
            // the warning colour, and redraws the sample.
            rv.Sync = () =>
            {
                foreach (var (k, chip, frame) in chips)
                {
                    chip.Background = Hex((string)vm.Session.Get(k));
                    frame.BorderBrush = vm.Session.IsChanged(k) ? (System.Windows.Media.Brush)FindResource("Warn") : (System.Windows.Media.Brush)FindResource("Line");
                }
                // A sample load combination in the current colours.
                sample.Inlines.Clear();
                // Each fragment of the sample formula takes its colour from the named setting; the
                // sample box background comes from Col_BackG.
                void Add(string t, string k) => sample.Inlines.Add(new Run(t) { Foreground = Hex((string)vm.Session.Get(k)) });
                Add("1.2 ", "Col_ForG");
                Add("Dead", "Col_Dead");
                Add(" + 1.0 ", "Col_ForG");
                Add("Live", "Col_Live");
                Add(" + 1.0 ", "Col_ForG");
                Add("SpX", "Col_Spx");
                sampleBox.Background = Hex((string)vm.Session.Get("Col_BackG"));
            };
            var panel = new StackPanel();
            panel.Children.Add(grid);
            panel.Children.Add(footer);
            return panel;
        }

        /// <summary>
        /// Palette cards on the left and a report preview on the right. The whole row is rebuilt on
        /// every Sync, because the custom palette's bars and the preview both depend on the current
        /// value.
        /// </summary>
        private FrameworkElement PaletteRow(RowView rv)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(262) });
            var left = new StackPanel();
            // Shown only when the current colours match no palette.
            var mixed = new Border
            {
                Background = (System.Windows.Media.Brush)FindResource("AccentSoft"), BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBrush"),
                BorderThickness = new Thickness(3, 0, 0, 0), Padding = new Thickness(10, 6, 10, 6),
                Margin = new Thickness(0, 0, 18, 10),
                Child = new TextBlock { Text = "رنگ‌های فعلی گزارش‌ها با هیچ قالبی یکی نیست؛ پیش‌نمایش همین رنگ‌ها را نشان می‌دهد تا قالبی انتخاب کنید.",
                    TextWrapping = TextWrapping.Wrap, FontSize = 12 }
            };
            var cards = new UniformGrid { Columns = 4, Margin = new Thickness(0, 0, 18, 0) };
            var cardViews = new List<(string id, Border card, Border tick)>();
            var right = new StackPanel();

            // Builds one palette card and records it in cardViews for the highlight pass. The card
            // shows the first five codes as bars, so codes must hold at least five entries.
            Border Card(string id, string name, IReadOnlyList<string> codes, bool custom)
            {
                var strip = new UniformGrid { Rows = 1, Height = 46 };
                for (int i = 0; i < 5; i++)
                {
                    var bar = new Border { Background = Hex(codes[i]), Tag = custom ? "custom:" + i.ToString(IC) : null };
                    if (custom)
                    {
                        int idx = i;
                        bar.Cursor = System.Windows.Input.Cursors.Hand;
                        bar.ToolTip = "رنگ " + (i + 1).ToString(IC) + " (#" + codes[i] + ")";
                        // Clicking a bar of the custom card edits only that colour, through
                        // PaletteValue.WithCustom. Marking the event handled keeps the card's own
                        // click, which would also select the palette, from running.
                        bar.MouseLeftButtonUp += (s, e) =>
                        {
                            e.Handled = true;
                            var pal = (PaletteValue)vm.Session.Get("palette");
                            Picker(bar, pal.CustomCodes[idx], hex => vm.Set("palette", ((PaletteValue)vm.Session.Get("palette")).WithCustom(idx, hex)));
                        };
                    }
                    strip.Children.Add(bar);
                }
                var thumb = new Border { CornerRadius = new CornerRadius(5), Child = strip, ClipToBounds = true };
                var tile = new StackPanel { Children = { thumb, new TextBlock { Text = name, FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 5, 0, 0) } } };
                var tick = new Border
                {
                    Width = 20, Height = 20, CornerRadius = new CornerRadius(10), Background = (System.Windows.Media.Brush)FindResource("AccentBrush"),
                    BorderBrush = Brushes.White, BorderThickness = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, -9, -9, 0),
                    Child = new TextBlock { Text = "✓", Foreground = Brushes.White, FontSize = 11, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
                };
                var host = new Grid();
                host.Children.Add(tile);
                host.Children.Add(tick);
                var frame = new Border { Padding = new Thickness(7), CornerRadius = new CornerRadius(9), BorderThickness = new Thickness(1.5),
                    Background = Brushes.White, Margin = new Thickness(0, 0, 10, 10),
                    Cursor = System.Windows.Input.Cursors.Hand, Child = host, Tag = "pal:" + id };
                AutomationName(frame, name);
                // Picking Custom keeps the existing custom codes and passes null as the third
                // argument; any other card goes through pal.WithChoice.
                frame.MouseLeftButtonUp += (s, e) =>
                {
                    var pal = (PaletteValue)vm.Session.Get("palette");
                    vm.Set("palette", id == PaletteValue.Custom ? new PaletteValue(PaletteValue.Custom, pal.CustomCodes, null) : pal.WithChoice(id));
                };
                cardViews.Add((id, frame, tick));
                return frame;
            }

            // Clears and rebuilds all cards and the preview from the current palette value, so
            // cardViews is emptied first and never holds cards that are off screen.
            void BuildCards()
            {
                var pal = (PaletteValue)vm.Session.Get("palette");
                cards.Children.Clear();
                cardViews.Clear();
                foreach (var p in Palettes.All) cards.Children.Add(Card(p.Id, p.NameFa, p.Codes, false));
                cards.Children.Add(Card(PaletteValue.Custom, "سفارشی", pal.CustomCodes, true));
                foreach (var (id, frame, tick) in cardViews)
                {
                    bool on = id == pal.Choice;
                    frame.BorderBrush = on ? (System.Windows.Media.Brush)FindResource("AccentBrush") : (System.Windows.Media.Brush)FindResource("Line");
                    tick.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
                }
                // The notice shows only when the current value's Choice is PaletteValue.Mixed,
                // meaning the colours match no palette.
                mixed.Visibility = pal.Choice == PaletteValue.Mixed ? Visibility.Visible : Visibility.Collapsed;

                right.Children.Clear();
                var head = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
                var copy = LinkButton(new TextBlock { Text = "از قالب فعلی شروع کن", FontSize = 11.5 }, () =>
                    // Carrying the preview's own colours.
                    vm.Set("palette", new PaletteValue(PaletteValue.Custom, ((PaletteValue)vm.Session.Get("palette")).Effective, null)),
                    "رنگ‌های قالب انتخاب‌شده در قالب سفارشی کپی شود");
                DockPanel.SetDock(copy, Dock.Right);
                head.Children.Add(copy);
                head.Children.Add(new TextBlock { Text = "پیش‌نمایش", Style = (Style)FindResource("Hint"), FontSize = 11.5 });
                right.Children.Add(head);
                // The preview uses the palette's effective colours together with the current
                // header, footer and logo settings, so changes on those rows also show here after
                // Refresh.
                right.Children.Add(ReportPreview.Build(pal.Effective,
                    (string)vm.Session.Get("ForColorForHeaderFooter"),
                    (bool)vm.Session.Get("ShowHeader"), (bool)vm.Session.Get("showFooter"),
                    (bool)vm.Session.Get("ShowLogo"), (string)vm.Session.Get("TextBoxFooter")));
                right.Children.Add(new TextBlock { Text = "پیش\u200cنمایش تقریبی است؛ گزارش Word از همین رنگ\u200cها ساخته می\u200cشود.",
                    FontSize = 11, Foreground = (System.Windows.Media.Brush)FindResource("Muted"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) });
            }

            left.Children.Add(mixed);
            left.Children.Add(cards);

            grid.Children.Add(left);
            Grid.SetColumn(right, 1);
            grid.Children.Add(right);

            // Refresh calls BuildCards as this row's Sync, so the first Refresh after the row is
            // built fills it.
            rv.Sync = BuildCards;
            return grid;
        }

        /// <summary>
        /// Finds the folder from the row key; any key not listed falls back to the settings folder.
        /// </summary>
        private FrameworkElement FolderRow(RowSpec r, StackPanel lab)
        {
            // The page's own folder.
            FolderFacts facts = r.Key == "folder.backup" ? vm.Host.BackupFolder
                : r.Key == "folder.reports" ? vm.Host.ReportsFolder
                : r.Key == "folder.logs" ? vm.Host.LogsFolder : vm.Host.SettingsFolder;
            // Without folder facts there is no button; BuildControl then returns null, and
            // BuildRow shows the label with this note only.
            if (facts == null)
            {
                lab.Children.Add(new TextBlock { Text = "مدلی باز نیست؛ پس از باز کردن مدل، پوشه آن نمایش داده می‌شود.",
                    Foreground = (System.Windows.Media.Brush)FindResource("Muted"), FontSize = 12, Margin = new Thickness(0, 4, 0, 0) });
                return null;
            }
            lab.Children.Add(PathChip(facts.Path, false));
            // The reports row can also show an example file name, in a white chip.
            if (r.Key == "folder.reports" && vm.Host.ReportExampleName != null) lab.Children.Add(PathChip(vm.Host.ReportExampleName, true));
            if (facts.Stats.Count > 0)
            {
                var wrap = new WrapPanel { Margin = new Thickness(0, 7, 0, 0) };
                foreach (var s in facts.Stats)
                {
                    // Value then label, or label first where the stat asks for it.
                    var cell = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 14, 0) };
                    var value = LatinText(s.Value, 13, true);
                    var label = new TextBlock { Text = s.Label, Style = (Style)FindResource("Hint"), FontSize = 11.5, VerticalAlignment = VerticalAlignment.Center };
                    // LabelFirst chooses between "label value" and "value label"; the 5-pixel gap
                    // always sits between the two parts.
                    if (s.LabelFirst)
                    {
                        cell.Children.Add(label);
                        value.Margin = new Thickness(5, 0, 0, 0);
                        cell.Children.Add(value);
                    }
                    else
                    {
                        cell.Children.Add(value);
                        label.Margin = new Thickness(5, 0, 0, 0);
                        cell.Children.Add(label);
                    }
                    wrap.Children.Add(cell);
                }
                lab.Children.Add(wrap);
            }
            // A drawn folder icon, never an emoji.
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(new System.Windows.Shapes.Path
            {
                Data = Geometry.Parse("M3,7 A2,2 0 0 1 5,5 H9 L11,7 H19 A2,2 0 0 1 21,9 V17 A2,2 0 0 1 19,19 H5 A2,2 0 0 1 3,17 Z"),
                Stroke = (System.Windows.Media.Brush)FindResource("Ink"), StrokeThickness = 1.6,
                Width = 15, Height = 15, Stretch = Stretch.Uniform, Margin = new Thickness(0, 0, 6, 0),
                FlowDirection = FlowDirection.LeftToRight,
            });
            content.Children.Add(new TextBlock { Text = "باز کردن پوشه" });
            // The folder path is captured when the row is built, so the button opens the folder
            // shown even if the host's folder changes later.
            return Btn("BtnBase", content, () => vm.Host.OpenFolder(facts.Path));
        }

        /// <summary>
        /// A path in a rounded chip, capped at 430 pixels with an ellipsis; the tooltip holds the
        /// full text.
        /// </summary>
        private Border PathChip(string text, bool white) => new Border
        {
            Background = white ? Brushes.White : new SolidColorBrush(Color.FromRgb(244, 246, 249)),
            BorderBrush = (System.Windows.Media.Brush)FindResource("Line"), BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6), Padding = new Thickness(9, 3, 9, 3), Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left, MaxWidth = 430,
            Child = new TextBlock { Text = text, FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"), FlowDirection = FlowDirection.LeftToRight,
                FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = text },
        };

        // ------------------------------------------------------------ refresh

        private void Refresh()
        {
            // The flag is raised for every Sync, and try/finally resets it even if a Sync throws,
            // so later user edits are not ignored.
            syncing = true;
            try
            {
                foreach (var row in rows)
                {
                    row.Sync?.Invoke();
                    // The marker and enabled state come from the view model for each row, and a
                    // disabled row is dimmed to 0.45.
                    row.Marker.Visibility = vm.RowChanged(row.Spec) ? Visibility.Visible : Visibility.Collapsed;
                    bool en = vm.IsEnabled(row.Spec);
                    row.Control.IsEnabled = en;
                    row.Control.Opacity = en ? 1 : 0.45;
                }
            }
            finally { syncing = false; }
            // While searching, the nav badges set by ShowSearch are left alone, because
            // SyncNav(null) would clear them and re-check the current page.
            if (SearchBox.Text.Trim().Length == 0) SyncNav(null);
            RefreshFooter();
        }

        /// <summary>Shows the count of unsaved changes.</summary>
        private void RefreshFooter()
        {
            // The dirty chip shows the count of changed rows only when there is at least one. Any
            // change hides the "saved" message, so the two never show together.
            int n = vm.ChangedRows.Count;
            DirtyCount.Text = n.ToString(IC);
            DirtyChip.Visibility = n > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (n > 0) SavedChip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows a message in the saved chip for 2.6 seconds. The previous timer is stopped and
        /// replaced, so a new message always gets its full time and is not hidden early by an older
        /// timer.
        /// </summary>
        public void Flash(string text)
        {
            SavedText.Text = text;
            SavedChip.Visibility = Visibility.Visible;
            flashTimer?.Stop();
            flashTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.6) };
            flashTimer.Tick += (s, e) => { SavedChip.Visibility = Visibility.Collapsed; flashTimer.Stop(); };
            flashTimer.Start();
        }

        private DispatcherTimer flashTimer;

        // ------------------------------------------------------ confirm / picker

        private void Ok()
        {
            try
            {
                // LastApply is set only when vm.Ok returns without throwing; on failure it keeps
                // its previous value.
                LastApply = vm.Ok();
            }
            catch (SettingsApplyException ex)
            {
                // Nothing was changed: say why, keep the window and let the
                // user try again.
                ApplyFailed?.Invoke(this, ex);
                // Looks for the row whose keys include the failing write's row key, so the message
                // can name it. The label's trailing ':' is removed before it is quoted. With no
                // write or no matching row, the message uses a general word for settings.
                var row = ex.Write == null ? null : SettingsLayout.AllRows.FirstOrDefault(r => SettingsLayout.KeysOf(r).Contains(ex.Write.RowKey));
                string who = row == null ? "تنظیمات" : "«" + row.Label.TrimEnd(':') + "»";
                Confirm(false, "تغییرات ذخیره نشد",
                    "ذخیره " + who + " انجام نشد و هیچ تنظیمی تغییر نکرد. تغییرات شما در این پنجره باقی است؛ می‌توانید دوباره تلاش کنید.",
                    "تلاش دوباره", Ok);
                return;
            }
            // Reached only after a successful apply; true tells the host to close with OK.
            CloseRequested?.Invoke(this, true);
        }
        /// <summary>Presses this window's own OK button, so the host's keyboard
        /// path populates <c>LastApply</c> the same way.</summary>
        public void PressOk() => Ok();

        /// <summary>Close when warranted: unsaved changes are asked about
        /// first.</summary>
        public void RequestClose()
        {
            // With nothing changed, the host is asked to close at once. Otherwise a confirmation
            // lists the number of changes, with "back" as the first, safe button. Discarding
            // reverts the view model and then asks to close with false.
            int changed = vm.ChangedRows.Count;
            if (changed == 0) { CloseRequested?.Invoke(this, false); return; }
            Confirm(false, "تغییرات ذخیره نشده کنار گذاشته شود؟",
                changed.ToString(IC) + " تغییر هنوز ذخیره نشده است. اگر پنجره را ببندید، این تغییرات از بین می‌روند.",
                "کنار گذاشتن تغییرات", () => { vm.Revert(); CloseRequested?.Invoke(this, false); }, "بازگشت");
        }

        /// <summary>True when there are no unsaved changes. Otherwise the
        /// discard confirmation is shown and closing happens only if the user
        /// asks for it.</summary>
        public bool CanCloseNow()
        {
            // Meant for a closing path that needs a yes or no answer now. It answers false
            // whenever something is unsaved and, in that case, shows the same discard question
            // RequestClose shows.
            int changed = vm.ChangedRows.Count;
            if (changed == 0) return true;
            RequestClose();
            return false;
        }

        /// <summary>
        /// Nothing is reset until the user confirms; then every value returns to its default and
        /// the flash reminds the user to press OK to save.
        /// </summary>
        public void AskResetAll()
            => Confirm(true, "همه تنظیمات به پیش‌فرض برگردد؟",
                "همه گزینه‌های این پنجره به مقدار پیش‌فرض برمی‌گردند. نسخه ایتبس و اطلاعات قفل تغییر نمی‌کنند. تا «تأیید» را نزنید چیزی ذخیره نمی‌شود.",
                "بازنشانی", () => { vm.ResetAll(); Flash("مقادیر پیش‌فرض برگردانده شد؛ برای ذخیره «تأیید» را بزنید."); });

        /// <summary>True while a confirmation or a popup is open.</summary>
        public bool OverlayOpen => Veil.Visibility == Visibility.Visible || PopLayer.Children.Count > 0;

        /// <summary>Closes any confirmation or popup and gives the keyboard back
        /// to what had it before.</summary>
        public void CloseOverlays()
        {
            // The state is read before ClearOverlays, because after clearing OverlayOpen is always
            // false. When nothing was open, focus is left where it is.
            bool open = OverlayOpen;
            ClearOverlays();
            if (!open) return;
            var back = focusBeforeOverlay;
            focusBeforeOverlay = null;
            // Focus returns to the earlier control only if it is still visible, focusable and
            // enabled. Otherwise focus moves to the first Tab stop inside Root.
            if (back is UIElement el && el.IsVisible && el.Focusable && el.IsEnabled) System.Windows.Input.Keyboard.Focus(el);
            else Root.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
        }

        /// <summary>
        /// Empties both layers without touching focus; CloseOverlays and RememberFocus build on it.
        /// </summary>
        private void ClearOverlays()
        {
            Veil.Visibility = Visibility.Collapsed;
            Veil.Children.Clear();
            PopLayer.Children.Clear();
        }

        /// <summary>
        /// The control that had the keyboard before an overlay opened, and the
        /// way back to it: an opened-then-cancelled confirmation or popup must
        /// not leave the dialogue at its first Tab stop. Used only when it is
        /// still there to be focused.
        /// </summary>
        private IInputElement focusBeforeOverlay;

        /// <summary>
        /// Records the focused element only when no overlay is open, so a confirmation opened on
        /// top of a popup still returns focus to the control used before the first overlay. Any
        /// open overlay is cleared, so at most one shows at a time.
        /// </summary>
        private void RememberFocus()
        {
            if (!OverlayOpen) focusBeforeOverlay = System.Windows.Input.Keyboard.FocusedElement;
            ClearOverlays();
        }

        /// <summary>
        /// Shows a modal-looking dialog on the veil. danger picks red or amber colours and the
        /// button style. Every button closes the overlay before running its action, so an action
        /// may open a new confirmation itself, as the OK retry does.
        /// </summary>
        public void Confirm(bool danger, string title, string body, string actText, Action act, string safeText = null)
        {
            RememberFocus();
            var dialog = new Border
            {
                Width = 420, Background = Brushes.White, CornerRadius = new CornerRadius(10),
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                FlowDirection = FlowDirection.RightToLeft,
                Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 30, ShadowDepth = 8, Opacity = 0.35, Direction = 270 },
            };
            var stack = new StackPanel();
            var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(18, 16, 18, 6) };
            titleRow.Children.Add(new Border
            {
                Width = 30, Height = 30, CornerRadius = new CornerRadius(15), Margin = new Thickness(0, 0, 10, 0),
                Background = (System.Windows.Media.Brush)FindResource(danger ? "ErrBg" : "WarnBg"),
                Child = new TextBlock { Text = "!", FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"), FontWeight = FontWeights.Bold,
                    Foreground = (System.Windows.Media.Brush)FindResource(danger ? "Err" : "WarnInk"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
            });
            titleRow.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, FontSize = 14, VerticalAlignment = VerticalAlignment.Center });
            stack.Children.Add(titleRow);
            stack.Children.Add(new TextBlock
            {
                Text = body, TextWrapping = TextWrapping.Wrap, Foreground = (System.Windows.Media.Brush)FindResource("HintText"),
                FontSize = 12.5, LineHeight = 22, Margin = new Thickness(58, 2, 18, 16),
            });
            var foot = new DockPanel { LastChildFill = false, Background = (System.Windows.Media.Brush)FindResource("FooterBg") };
            var footBorder = new Border { Background = (System.Windows.Media.Brush)FindResource("FooterBg"),
                BorderBrush = (System.Windows.Media.Brush)FindResource("Line"), BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(14, 10, 14, 10), CornerRadius = new CornerRadius(0, 0, 10, 10), Child = foot };
            Button act1, act2;
            // With safeText given, the safe button is primary and comes first, and the action is
            // always styled as danger.
            if (safeText != null)
            {
                // The safe action comes first.
                act1 = Btn("BtnPrimary", safeText, CloseOverlays);
                act2 = Btn("BtnDanger", actText, () => { CloseOverlays(); act(); });
            }
            else
            {
                // Without safeText, the action comes first in danger or primary style, and a fixed
                // cancel button follows it.
                act1 = Btn(danger ? "BtnDanger" : "BtnPrimary", actText, () => { CloseOverlays(); act(); });
                act2 = Btn("BtnBase", "انصراف", CloseOverlays);
            }
            DockPanel.SetDock(act1, Dock.Left);
            DockPanel.SetDock(act2, Dock.Right);
            foot.Children.Add(act1);
            foot.Children.Add(act2);
            stack.Children.Add(footBorder);
            dialog.Child = stack;
            Veil.Children.Add(dialog);
            Veil.Visibility = Visibility.Visible;
            // The first button takes focus, so Enter triggers it and Escape closes it through
            // OnKey.
            act1.Focus();
        }

        /// <summary>
        /// Adds a popup to PopLayer and positions it next to anchor with Canvas.SetLeft and SetTop.
        /// </summary>
        private void Place(FrameworkElement pop, FrameworkElement anchor, bool above)
        {
            RememberFocus();
            PopLayer.Children.Add(pop);
            // Measuring with infinite space gives the popup's natural size before it has been laid
            // out.
            pop.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var at = anchor.TransformToVisual(PopLayer).TransformBounds(new Rect(0, 0, anchor.ActualWidth, anchor.ActualHeight));
            double w = pop.DesiredSize.Width, h = pop.DesiredSize.Height;
            double above0 = at.Top - h - 8, below0 = at.Bottom + 6;
            // above puts the popup 8 pixels over the anchor. Otherwise it goes 6 pixels under,
            // unless that would pass 8 pixels from the bottom of Root; then it flips to 6 pixels
            // over.
            double top = above ? above0 : (below0 + h > Root.ActualHeight - 8 ? at.Top - h - 6 : below0);
            // The popup's right edge is lined up with the anchor's right edge and then kept 8
            // pixels inside Root. With anchor right 500, popup width 268 and Root width 700,
            // min(232, 424) = 232 and max(8, 232) = 232. Max is applied last, so left is never
            // below 8 even when the popup is wider than Root.
            double left = Math.Max(8, Math.Min(at.Right - w, Root.ActualWidth - w - 8));
            Canvas.SetLeft(pop, left);
            Canvas.SetTop(pop, Math.Max(8, top));
        }

        /// <summary>
        /// White rounded popup with a soft shadow, right-to-left like the rest of the dialog.
        /// </summary>
        private Border PopFrame(UIElement content, double width) => new Border
        {
            Width = width, Background = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(213, 220, 227)),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10), FlowDirection = FlowDirection.RightToLeft,
            Child = content,
            Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 24, ShadowDepth = 6, Opacity = 0.22, Direction = 270 },
        };

        /// <summary>
        /// Lists every changed row: its label, the stored value struck through, an arrow and the
        /// current value, with the page name at the right. Clicking a line closes the list and
        /// jumps to that row.
        /// </summary>
        public void ShowChanges()
        {
            var list = new StackPanel { Margin = new Thickness(0, 10, 0, 8) };
            list.Children.Add(new TextBlock { Text = "تغییرات ذخیره نشده", FontWeight = FontWeights.Bold, Margin = new Thickness(14, 0, 14, 6) });
            foreach (var r in vm.ChangedRows)
            {
                var row = new DockPanel { Margin = new Thickness(14, 0, 14, 0), Height = 30 };
                var pageName = new TextBlock { Text = SettingsLayout.PageOf(r).Title, Foreground = (System.Windows.Media.Brush)FindResource("Muted"),
                    FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
                DockPanel.SetDock(pageName, Dock.Right);
                row.Children.Add(pageName);
                var middle = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                middle.Children.Add(new TextBlock { Text = r.Label + ":", FontSize = 12, MaxWidth = 190,
                    TextTrimming = TextTrimming.CharacterEllipsis, ToolTip = r.Label });
                // The stored value first, then the current one, so the arrow reads from old to new
                // in the right-to-left layout.
                middle.Children.Add(ChangeValue(r, true));
                middle.Children.Add(new TextBlock { Text = "←", FontSize = 12, Margin = new Thickness(6, 0, 6, 0) });
                middle.Children.Add(ChangeValue(r));
                row.Children.Add(middle);
                var wholeRow = new Border { BorderBrush = (System.Windows.Media.Brush)FindResource("Line"), BorderThickness = new Thickness(0, 1, 0, 0),
                    Child = row, Cursor = System.Windows.Input.Cursors.Hand, Background = System.Windows.Media.Brushes.Transparent };
                // Closes the popup before jumping so focus handling does not target a control that
                // GoToRow is about to rebuild.
                wholeRow.MouseLeftButtonUp += (s, e) => { CloseOverlays(); GoToRow(SettingsLayout.PageOf(r).Id, r.Key); };
                list.Children.Add(wholeRow);
            }
            Place(PopFrame(list, 470), DirtyChip, above: true);
        }

        /// <summary>Value text beside the old/new arrow, colour swatch first when
        /// there is one.</summary>
        private FrameworkElement ChangeValue(RowSpec r, bool stored = false)
        {
            // Text comes from vm.Describe for either the stored or the current value.
            string text = vm.Describe(r, stored);
            // Latin text carries the Latin font and LTR, Persian the default face.
            bool latin = !text.Any(ch => ch >= '؀' && ch <= 'ۿ');
            // Text is treated as Latin when it has no character in the Arabic block, U+0600 to
            // U+06FF. Such text gets left-to-right flow and the Latin font. The value is capped at
            // 110 pixels with an ellipsis and a full tooltip.
            var tb = new TextBlock { Text = text, FontSize = 12, MaxWidth = 110, TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = text, VerticalAlignment = VerticalAlignment.Center };
            if (latin) { tb.FlowDirection = FlowDirection.LeftToRight; tb.FontFamily = (System.Windows.Media.FontFamily)FindResource("LatinFont"); }
            if (stored) { tb.Foreground = (System.Windows.Media.Brush)FindResource("Muted"); tb.TextDecorations = TextDecorations.Strikethrough; }
            else tb.FontWeight = FontWeights.Bold;
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(stored ? 8 : 0, 0, 0, 0) };
            // Colour settings get a small swatch before the text, taken from the same side (stored
            // or current) as the text.
            if (r.Def?.Kind == SettingKind.Hex || r.Def?.Kind == SettingKind.ColourRgb)
                panel.Children.Add(new Border { Width = 12, Height = 12, CornerRadius = new CornerRadius(3), Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center,
                    Background = Hex((string)(stored ? vm.Session.Stored(r.Key) : vm.Session.Get(r.Key))),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(38, 0, 0, 0)), BorderThickness = new Thickness(1) });
            panel.Children.Add(tb);
            return panel;
        }

        /// <summary>
        /// Opens the colour picker as a popup under anchor. Picking calls pick with the chosen
        /// code, and a null result (the picker closed without a choice) writes nothing.
        /// </summary>
        public void Picker(FrameworkElement anchor, string hex, Action<string> pick)
        {
            var picker = new ColourPicker(hex);
            // The picker's popup is removed when it reports Done, whether or not a colour was
            // chosen.
            picker.Done += (s, chosen) => { PopLayer.Children.Clear(); if (chosen != null) pick(chosen); };
            Place(PopFrame(picker, 268), anchor, above: false);
        }

        /// <summary>
        /// Handled at the preview stage, so these keys work even while a child control such as a
        /// text box has focus.
        /// </summary>
        private void OnKey(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+F: search, wherever focus is.
            if (e.Key == System.Windows.Input.Key.F && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) != 0)
            { SearchBox.Focus(); SearchBox.SelectAll(); e.Handled = true; return; }
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Esc closes an overlay first, then the search, then the window.
                {
                    // Each press of Escape undoes one level: first an open overlay, then a
                    // non-empty search, and only then the window, through RequestClose and its
                    // unsaved-changes question.
                    if (OverlayOpen) CloseOverlays();
                    else if (SearchBox.Text.Length > 0) SearchBox.Text = "";
                    else RequestClose();
                    e.Handled = true;
                }
            }
        }

        /// <summary>Sets the search text as if typed.</summary>
        public void TypeSearch(string text) => SearchBox.Text = text;
    }
}
