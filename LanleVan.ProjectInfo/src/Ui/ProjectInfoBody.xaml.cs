/*
 * Links a ProjectInfoViewModel to two WebPane browsers, a search box with its hit list, and the
 * scrolling Page. When the DataContext changes, Attach moves the event subscriptions to the new
 * view model and schedules fresh payloads for both panes. Jump and section requests from the view
 * model, and row messages posted by either pane, all end in ScrollTo. ScrollTo finds a tagged
 * element in the visual tree and scrolls to it. Scrolling also runs the other way:
 * Page_ScrollChanged tells the view model which section header has reached the top.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanleVan.ProjectInfo.ViewModel;

namespace LanleVan.ProjectInfo.Ui
{
    public partial class ProjectInfoBody : UserControl
    {
        /// <summary>
        /// The view model whose events are currently subscribed. It stays null until the
        /// DataContext is a ProjectInfoViewModel, and every handler returns early while it is null.
        /// </summary>
        ProjectInfoViewModel mVm;

        public ProjectInfoBody()
        {
            InitializeComponent();
            WheelScroll.Attach(this);
            // Any DataContext that is not a ProjectInfoViewModel becomes null through the `as`
            // cast, so Attach detaches from the old view model.
            this.DataContextChanged += (s, e) => Attach(e.NewValue as ProjectInfoViewModel);

            // These delegates read mVm each time a pane pushes rather than once here, so they
            // follow later Attach calls. "{}" is an empty JSON object, sent when no view model is
            // attached.
            PreviewPane.Payload = () => mVm == null ? "{}" : LanleVan.ProjectInfo.Web.PanePayload.Preview(mVm);
            // Only the preview pane gets a cover source; a /cover request in the review pane finds
            // CoverPath null and gets a 404.
            PreviewPane.CoverPath = () => mVm?.PreviewImagePath;
            ReviewPane.Payload = () => mVm == null ? "{}" : LanleVan.ProjectInfo.Web.PanePayload.Review(mVm);
            PreviewPane.Message += OnPaneMessage;
            ReviewPane.Message += OnPaneMessage;

            // Ctrl+F opens the finder.
            this.PreviewKeyDown += (s, e) =>
            {
                // The modifier test is an exact match, so Ctrl+Shift+F does not open the finder.
                if (e.Key == System.Windows.Input.Key.F &&
                    System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
                {
                    SearchBox.Focus();
                    SearchBox.SelectAll();
                    e.Handled = true;
                }
            };

            // In the search box, Down/Up walk the hits, Enter opens the current hit and Esc
            // closes the finder.
            SearchBox.PreviewKeyDown += (s, e) =>
            {
                if (mVm == null)
                {
                    return;
                }

                switch (e.Key)
                {
                    case System.Windows.Input.Key.Down:
                        if (!mVm.IsSearchOpen)
                        {
                            // Down on a closed search lists every field when the text is blank or
                            // whitespace only, and otherwise reopens the search for the current
                            // text.
                            if (mVm.SearchText.Trim().Length == 0) mVm.ListAllFields();
                            else mVm.ReopenSearch();
                        }
                        else mVm.MoveHit(+1);
                        // Scrolls after the view model moves the hit, so the newly selected row is
                        // visible in the list.
                        if (HitList.SelectedItem != null) HitList.ScrollIntoView(HitList.SelectedItem);
                        // Marking the preview event handled keeps the TextBox from also acting on
                        // the key.
                        e.Handled = true;
                        break;
                    case Key.Up:
                        mVm.MoveHit(-1);
                        if (HitList.SelectedItem != null) HitList.ScrollIntoView(HitList.SelectedItem);
                        e.Handled = true;
                        break;
                    case Key.Enter:
                        mVm.OpenHit(null);
                        e.Handled = true;
                        break;
                    case Key.Escape:
                        mVm.EscapeSearch();
                        e.Handled = true;
                        break;
                }
            };

            // A click on a hit opens it.
            HitList.PreviewMouseLeftButtonUp += (s, e) =>
            {
                if (mVm == null)
                {
                    return;
                }

                // ContainerFromElement walks up from the clicked element to its ListBoxItem. A
                // click outside any item yields null and leaves the event unhandled.
                var item = ItemsControl.ContainerFromElement(HitList, e.OriginalSource as
                    System.Windows.DependencyObject) as ListBoxItem;
                if (item?.DataContext is SearchHit hit)
                {
                    mVm.OpenHit(hit);
                    e.Handled = true;
                }
            };
        }

        /// <summary>
        /// Setting this raises DataContextChanged, which runs Attach.
        /// </summary>
        public ProjectInfoViewModel ViewModel
        {
            get => this.DataContext as ProjectInfoViewModel;
            set => this.DataContext = value;
        }

        /// <summary>A toolbar ⋯ button opens its own ContextMenu on click.</summary>
        void ToolMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button b) || b.ContextMenu == null)
            {
                return;
            }

            // A ContextMenu sits outside the button's visual tree and does not inherit its
            // DataContext, so it is copied here for the menu's bindings.
            b.ContextMenu.DataContext = b.DataContext;
            b.ContextMenu.PlacementTarget = b;
            b.ContextMenu.IsOpen = true;
        }

        /// <summary>The preview's map slot.</summary>
        public System.Windows.Controls.ContentControl MapSlot
        {
            get => MapHost;
        }

        /// <summary>The two web panes.</summary>
        public WebPane PreviewWeb
        {
            get => PreviewPane;
        }

        public WebPane ReviewWeb
        {
            get => ReviewPane;
        }

        /// <summary>Releases the web panes' browser processes.</summary>
        public void ReleaseWeb()
        {
            PreviewPane.Release();
            ReviewPane.Release();
        }

        /// <summary>
        /// Unsubscribes from the old view model before subscribing to the new one, so the old one
        /// can no longer scroll this control. Attaching the same instance twice removes and re-adds
        /// the handlers, which leaves exactly one subscription.
        /// </summary>
        void Attach(ProjectInfoViewModel vm)
        {
            if (mVm != null)
            {
                mVm.JumpRequested -= OnJump;
                mVm.SectionRequested -= OnSection;
                mVm.PaneDataChanged -= OnPaneData;
            }

            mVm = vm;
            if (mVm != null)
            {
                mVm.JumpRequested += OnJump;
                mVm.SectionRequested += OnSection;
                mVm.PaneDataChanged += OnPaneData;
            }

            // Runs even when vm is null, so the panes receive "{}"; SchedulePush does nothing in a
            // pane whose page has not reported ready.
            OnPaneData(this, EventArgs.Empty);
        }

        void OnPaneData(object sender, EventArgs e)
        {
            PreviewPane.SchedulePush();
            ReviewPane.SchedulePush();
        }

        /// <summary>A row click in either pane jumps the document there, as a search hit
        /// does.</summary>
        void OnPaneMessage(object sender, string message)
        {
            var key = LanleVan.ProjectInfo.Web.PanePayload.JumpKey(message);
            // Goes through the jump command, which ends in the same Jump as a search hit.
            if (key != null && mVm != null && mVm.JumpCommand.CanExecute(key))
            {
                mVm.JumpCommand.Execute(key);
            }
        }

        /// <summary>The VM raises this when a field is to be shown, with a highlight.</summary>
        void OnJump(object sender, string key)
        {
            ScrollTo(key, true);
        }

        /// <summary>A section anchor: scrolled to without a highlight.</summary>
        void OnSection(object sender, string id)
        {
            ScrollTo(id, false);
        }

        /// <summary>Scrolls the tagged element near the top of the page and, when highlighting,
        /// flashes a Border yellow for 1.6 s.</summary>
        public bool ScrollTo(string tag, bool highlight)
        {
            var el = Find(Page, tag);
            if (el == null)
            {
                return false;
            }

            // p.Y is the element's top relative to the Page viewport, so adding VerticalOffset
            // gives its position in the content. For example, offset 500 and p.Y 300 give 800; the
            // target is 710 with a highlight (90 px margin) and 796 without (4 px). Math.Max keeps
            // the result at 0 or above.
            var p = el.TransformToAncestor(Page).Transform(new System.Windows.Point(0, 0));
            Page.ScrollToVerticalOffset(Math.Max(0, Page.VerticalOffset + p.Y - (highlight ? 90 : 4)));

            // Only a Border is flashed; any other element is scrolled to without a highlight.
            if (highlight && el is Border b)
            {
                var old = b.Background;
                b.Background = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(255, 244, 204));
                var t = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1600) };
                // The timer stops on its first tick, so it fires once and restores the saved
                // brush.
                t.Tick += (s, e) => { b.Background = old; t.Stop(); };
                t.Start();
            }

            return true;
        }

        /// <summary>Finds the first shown element with the given tag, iteratively so the
        /// document's depth cannot blow the stack.</summary>
        static FrameworkElement Find(DependencyObject root, string tag)
        {
            // Depth-first walk. Children are pushed in reverse, so they pop in order and the first
            // match in document order wins. A hidden match is skipped, but its children are still
            // searched.
            var pending = new Stack<DependencyObject>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var node = pending.Pop();
                if (node is FrameworkElement fe && fe.Tag is string t && t == tag && Shown(fe))
                {
                    return fe;
                }

                for (int i = System.Windows.Media.VisualTreeHelper.GetChildrenCount(node) - 1; i >= 0; i--)
                {
                    pending.Push(System.Windows.Media.VisualTreeHelper.GetChild(node, i));
                }
            }

            return null;
        }

        public static bool Shown(DependencyObject d)
        {
            while (d != null)
            {
                // Any ancestor that is Hidden or Collapsed makes the element not shown. Reaching
                // the root of the visual tree means every level was Visible.
                if (d is UIElement ue && ue.Visibility != Visibility.Visible)
                {
                    return false;
                }

                d = System.Windows.Media.VisualTreeHelper.GetParent(d);
            }

            return true;
        }

        /// <summary>
        /// Takes the last section, in list order, whose header is less than 80 px below the top of
        /// the viewport. For example, headers at y = -400, 20 and 300 select the second section.
        /// Each scroll event searches the tree once per section.
        /// </summary>
        void Page_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            if (mVm == null)
            {
                return;
            }

            string current = null;
            foreach (var s in mVm.Sections)
            {
                var header = Find(Page, s.Id);
                if (header == null)
                {
                    continue;
                }

                double y = header.TransformToAncestor(Page).Transform(new Point(0, 0)).Y;
                if (y < 80)
                {
                    current = s.Id;
                }
            }

            // When no header is above that line yet, the first section counts as current.
            if (current == null && mVm.Sections.Count > 0)
            {
                current = mVm.Sections[0].Id;
            }

            if (current != null)
            {
                mVm.SectionInView(current);
            }
        }
    }
}
