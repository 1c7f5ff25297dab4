using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using LanleVan.ModernMenu.Hosting;
using LanleVan.ModernMenu.Model;
using LanleVan.ModernMenu.Ui;
using Size = System.Windows.Size;
using FrameworkElement = System.Windows.FrameworkElement;
using WinFormsCursor = System.Windows.Forms.Cursor;

namespace LanleVan.ModernMenu
{
    /// <summary>
    /// The main-shell menu strip. One strip row, with the mega card hanging off it; a
    /// stack of popups for anything that has no mega layout.
    ///
    /// Every command lands in the same <see cref="MenuModel"/> the classic bar uses, so the
    /// same handlers run whether the click came from the classic or the modern bar.
    /// </summary>
    public sealed class ModernMenuController : IDisposable
    {
        public const string ClassicRowId = "__classic";
        public const string ModernRowId = "__modern";
        public const int ClickGraceMs = 500;

        private readonly MenuModel _model;
        private readonly ModernMenuCallbacks _cb;
        private readonly MenuStripBody _body;
        private readonly MegaLayout _layout;
        private readonly Dictionary<string, System.Windows.Media.ImageSource> _icons =
            new Dictionary<string, System.Windows.Media.ImageSource>(StringComparer.Ordinal);
        private readonly List<MenuPopupWindow> _popups = new List<MenuPopupWindow>();
        private MegaPanelWindow _mega;
        private StripHost _strip;
        private StripKeeper _keeper;
        private Rectangle _stripRect;
        private Color _stripBack;
        private nint _target;
        private IReadOnlyList<MenuSection> _sections;
        private ClickOutsideWatch _clicks;
        private MenuKeyWatch _keys;
        private bool _disposed;
        private SynchronizationContext _ui;
        private BarColumn _column;
        private int _resampling;

        /// <summary>The scale the open mega panel was shown at; a morph to another entry keeps it.</summary>
        private double _megaFit = 1;
        private string _flyoutFor;
        /// <summary>Which entry the mega card is showing.</summary>
        private int _megaIndex = -1;
        private bool _enabled = true;
        /// <summary>The entry a mouse hover opened, and when. A press on that entry within
        /// <see cref="ClickGraceMs"/> of the hover keeps it open instead of closing it.</summary>
        private int _hoverOpened = -1;
        private long _hoverOpenedAt;
        /// <summary>The shape key the cached frame size was measured for.</summary>
        private string _frameKey;
        private System.Windows.Size _frameSize;
        private MegaPanelWindow _spare;
        private readonly Dictionary<MegaPanelWindow, string> _panelKeys = new Dictionary<MegaPanelWindow, string>();
        /// <summary>How many mega panels were built.</summary>
        public int PanelsCreated { get; private set; }

        public ModernMenuController(MenuModel model, ModernMenuCallbacks callbacks, MegaLayout layout = null)
        {
            _model    = model ?? throw new ArgumentNullException("model");
            _cb       = callbacks ?? new ModernMenuCallbacks();
            _layout   = layout ?? MegaLayout.LoadEmbedded();
            _sections = _model.Read();
            _body     = new MenuStripBody();
            _body.SetEntries(_sections.Select(s => s.Text).ToList());

            _body.EntryPressed += (s, i) => { Guard("EntryPressed", delegate { OnPressed(i); }); };
            _body.EntryHovered += (s, i) => {
                Guard("EntryHovered", delegate {
                    // Moving between entries while one is open follows the cursor.
                    if (_body.OpenIndex >= 0 && _body.OpenIndex != i) { OpenEntry(i); if (_body.OpenIndex == i) { _hoverOpened = i; _hoverOpenedAt = Stopwatch.GetTimestamp(); } }
                });
            };
            _body.StripEntered += (s, e) => {
                Guard("BeforeOpen", delegate { if (_cb.BeforeOpen != null) _cb.BeforeOpen(); });
                Guard("RaiseAfterPreflight", delegate { if (_strip != null) _strip.RaiseToTop(); });
            };
        }

        /// <summary>
        /// A press on a closed entry opens it; a press on the open entry closes it, unless it
        /// comes within <see cref="ClickGraceMs"/> of a hover having opened that same entry.
        /// </summary>
        private void OnPressed(int index)
        {
            if (_body.OpenIndex == index)
            {
                // A hover opens the entry just before the press that follows it arrives. Without
                // this grace window that press would close the entry the hover had just opened.
                if (_hoverOpened == index && ElapsedMs(_hoverOpenedAt) < ClickGraceMs)
                {
                    // The grace is used once; a second press on the same entry closes it.
                    _hoverOpened = -1;
                    if (_cb.Note != null) _cb.Note("a press " + Math.Round(ElapsedMs(_hoverOpenedAt)) + " ms after the hover that opened entry " + index + " keeps it open");
                    return;
                }
                if (_hoverOpened == index && _cb.Note != null)
                    _cb.Note("a press " + Math.Round(ElapsedMs(_hoverOpenedAt)) + " ms after the hover that opened entry " + index + " closes it (grace " + ClickGraceMs + " ms)");
                CloseAll();
                return;
            }
            OpenEntry(index);
        }

        /// <summary>
        /// Milliseconds since a Stopwatch tick. Stopwatch ticks are relative to
        /// <see cref="Stopwatch.Frequency"/>, which is not the same on every machine.
        /// </summary>
        private static double ElapsedMs(long since)
        {
            // Example: with a frequency of 10,000,000 ticks per second, a difference of 2,500,000
            // ticks is 250 ms.
            return ((Stopwatch.GetTimestamp() - since) * 1000d) / Stopwatch.Frequency;
        }

        /// <summary>The strip window, for attaching to the main frame. Zero until <see cref="Attach"/>.</summary>
        public nint StripHwnd { get { return _strip == null || _strip.IsDisposed ? IntPtr.Zero : _strip.Handle; } }

        /// <summary>Whether a popup or the mega card is open.</summary>
        public bool IsPopupOpen { get { return _popups.Count > 0 || _mega != null; } }
        public MegaPanelWindow Mega { get { return _mega; } }
        public MegaLayout Layout { get { return _layout; } }
        public int OpenIndex { get { return _body.OpenIndex; } }
        public int EntryCount { get { return _body.Count; } }
        public MenuStripBody Body { get { return _body; } }
        public IReadOnlyList<MenuPopupWindow> OpenPopups { get { return _popups; } }

        /// <summary>Keeps the strip attached to the host. Created by <see cref="Attach"/>; null before it.</summary>
        public StripKeeper Keeper { get { return _keeper; } }

        public BarColumn Column { get { return _column; } }

        /// <summary>
        /// The one place a strip's colour changes — at attach time and on every resample.
        /// </summary>
        private void ApplyColumn(BarColumn col)
        {
            // Columns are compared by their text form, so a resample that gives back the same
            // colours writes them again but does not log a change.
            bool changed = _column == null || _column.ToString() != col.ToString();
            _column = col;
            _stripBack = col.Middle;
            _body.SetBackground(col.Rows);
            if (_strip != null && !_strip.IsDisposed) _strip.BackColor = col.Middle;
            if (changed && _cb.Note != null) _cb.Note("strip colour: " + col);
        }

        /// <summary>
        /// Samples the host's bar again on a worker thread and applies the colour on the UI
        /// thread, but only from a PrintWindow capture. One resample runs at a time.
        /// </summary>
        private void Resample()
        {
            if (_disposed || _target == IntPtr.Zero) return;
            // The target, rectangle and context are copied into locals before the worker starts,
            // so a later Attach or Reanchor cannot change what this sample reads.
            nint frame = _target; var rect = _stripRect; var ui = _ui;
            // Only one resample may be queued at a time: the exchange sets the flag to 1 and
            // returns the old value, so a second call while one is pending returns at once. The
            // UI-thread post clears the flag again, and so does the fallback when there is no
            // context to post to.
            if (Interlocked.Exchange(ref _resampling, 1) == 1) return;
            ThreadPool.QueueUserWorkItem(_ => {
                BarColumn col = BarSampler.Sample(frame, rect, 1500);
                // Only a colour read from a PrintWindow capture is applied; a result from any
                // other source is dropped and the strip keeps its last colour. A sample that
                // finishes after Dispose is dropped too.
                if (ui != null) ui.Post(delegate { _resampling = 0; if (!_disposed && col.Source == "PrintWindow") Guard("ApplyColumn", delegate { ApplyColumn(col); }); }, null);
                else _resampling = 0;
            });
        }

        // ---- attach ---------------------------------------------------------
        public void Attach(nint etabs, Rectangle stripRect)
        {
            _target     = etabs;
            _stripRect  = stripRect;
            _ui         = SynchronizationContext.Current;
            // The strip is one clean column. ApplyColumn is the only thing that may
            // write it.
            ApplyColumn(BarSampler.Sample(etabs, stripRect, 800));
            // A second Attach releases the old strip first, as Reattach does, so the body has one host.
            if (_strip != null) { _strip.DetachBody(_body); if (!_strip.IsDisposed) _strip.Dispose(); }
            _strip = new StripHost(_body) { BackColor = _stripBack };
            _strip.AttachTo(etabs, stripRect);
            // A second Attach drops the old keeper, so two keepers never watch the same strip.
            _keeper?.Dispose();
            _keeper = new StripKeeper(
                () => _target,
                () => StripHwnd,
                () => _stripRect,
                () => { Guard("Reattach", delegate { Reattach(); }); },
                () => { Guard("Repaint", delegate { _body.InvalidateVisual(); _body.UpdateLayout(); if (_strip != null) _strip.Invalidate(true); }); },
                (string text) => { if (_cb.Note != null) _cb.Note(text); },
                () => { Guard("Resample", delegate { Resample(); }); });
            // Warm the WPF side now; the first mega open then builds from cached layouts.
            _body.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                (Action)delegate { Guard("WarmUp", delegate { WarmUp(); }); });
        }

        private void Reattach()
        {
            if (_disposed || _target == IntPtr.Zero) return;
            // The old strip gives the body back before a new one is built around it.
            StripHost old = _strip;
            _strip = null;
            if (old != null)
            {
                try { old.DetachBody(_body); if (!old.IsDisposed) old.Dispose(); }
                catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.Reattach old"); }
            }
            // _stripBack is the colour the last sample gave the strip.
            _strip = new StripHost(_body) { BackColor = _stripBack };
            _strip.AttachTo(_target, _stripRect);
        }
        /// <summary>The colour the strip's pixels were last painted with, for verification.</summary>
        public Color StripBackground { get { return _strip == null ? Color.Empty : _strip.BackColor; } }

        /// <summary>Moves the strip to a new rectangle and lets the keeper rehome it.</summary>
        public void Reanchor(Rectangle stripRect)
        {
            _stripRect = stripRect;
            if (_strip != null) _strip.Place(stripRect);
            if (_keeper != null) _keeper.Rehome();
        }

        // ---- states ---------------------------------------------------------
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; _body.SetEnabledLook(value); if (!value) CloseAll(); }
        }

        // ---- open -----------------------------------------------------------
        public void OpenEntry(int index)
        {
            _hoverOpened = -1;
            if (!_enabled || index < 0 || index >= _body.Count) { CloseAll(); return; }
            // Re-read at open time: state can have changed since Attach.
            _sections = _model.Read();

            // The last strip entry is always the switch entry; it gets the modern/classic popup
            // and never a mega page.
            bool switches    = index == _body.Count - 1;
            // An index beyond the sections re-read from the model gets no page, and below it gets
            // an empty popup instead of an index error.
            MegaPage page    = switches || _layout == null || index >= _sections.Count
                                   ? null : _layout.Resolve(_sections[index]);
            Rectangle entry  = _body.EntryScreenRect(index);

            if (page != null)
            {
                // Drop any classic pop-in columns.
                CloseDeeperThan(-1);
                _flyoutFor = null;

                Rectangle commandStrip = _body.StripScreenRect();
                double vRoom = RoomBelow(commandStrip);
                // Switching from one mega entry to another morphs the card that is already open
                // and keeps its first scale, so the card does not resize as the cursor moves along
                // the strip. A card that is already closing is replaced by a new one.
                bool morph = _mega != null && !_mega.IsClosing;
                double fit = morph ? _megaFit : FitFor(commandStrip, vRoom);
                var content  = MakePageView(page);
                // The height limit is divided by the scale because the content is scaled down
                // afterwards. Example: 600 px of room at fit 0.75 allows 800 units of content,
                // which scale back to 600 px.
                content.LimitHeight(vRoom / fit);
                ScreenFit.Apply(content, fit);
                // Centred on the clicked tab.
                int centerX = entry.Left + (entry.Width / 2);
                if (morph)
                {
                    // The last argument gives the direction of the morph: true when the new entry
                    // lies left of the one shown (the strip runs right to left).
                    _mega.MorphTo(content, centerX, index > _megaIndex);
                }
                else
                {
                    // The frame is sized for the largest page, so a later morph never has to
                    // resize the window.
                    var frame = Scaled(FrameForAll(vRoom / fit), fit);
                    // A hidden spare panel is reused when its key still matches; otherwise a new
                    // panel is built.
                    _mega = TakeSpare() ?? NewPanel(frame);
                    _megaFit = fit;
                    // The offset of 9 is the same gap below the strip that RoomBelow allows for.
                    _mega.ShowAt(_target, content, commandStrip.Right, commandStrip.Bottom + 9, centerX, commandStrip.Bottom);
                }
                _megaIndex = index;
                _body.SetOpen(index, Tint.Hex(page.Accent));
            }
            else
            {
                // True closes any open mega card at once instead of animating it, so the popup
                // does not appear over a card that is still fading out.
                CloseAll(true);
                IReadOnlyList<MenuNode> rows = switches ? SwitchRows() : index < _sections.Count ? _sections[index].Items : Array.Empty<MenuNode>();
                var popup = MakePopup(rows, 0);
                popup.ShowAt(_target, /*right*/ entry.Right, /*top*/ entry.Bottom + 6,
                    _body.StripScreenRect().Bottom);
                _body.SetOpen(index);
            }

            // The click and key watches are created on the first open and removed again by
            // CloseAll. Later opens reuse them while the menu stays open.
            if (_clicks == null) _clicks = new ClickOutsideWatch(
                    h => IsOurs(h),
                    under => {
                        Guard("ClickOutside", delegate { if (_cb.Note != null) _cb.Note("closed by a mouse button outside the menu, at " + WinFormsCursor.Position + " on window 0x" + ((IntPtr)under).ToInt64().ToString("X")); CloseAll(); });
                    });
            if (_keys == null) _keys = new MenuKeyWatch(OnKey);
        }

        private MegaPageView MakePageView(MegaPage page)
        {
            var view = new MegaPageView(page, Icon);
            view.Invoked         += n => { Guard("MegaInvoked", delegate { Invoke(n); }); };
            view.FlyoutRequested += (n, row) => { Guard("MegaFlyout", delegate { OpenMegaFlyout(n, row); }); };
            view.FlyoutDismissed += () => { Guard("MegaFlyoutDismissed", delegate { CloseDeeperThan(0); _flyoutFor = null; }); };
            view.ClassicRequested += () => { Guard("MegaClassic", delegate { CloseAll(true); if (_cb.SwitchToClassic != null) _cb.SwitchToClassic(); }); };
            return view;
        }

        /// <summary>
        /// Builds a mega panel and tracks it. When it is hidden it becomes the spare for the
        /// next open, unless a spare already exists or the controller is disposed.
        /// </summary>
        private MegaPanelWindow NewPanel(Size frame)
        {
            var w = new MegaPanelWindow(frame);
            PanelsCreated++;
            _panelKeys[w] = PanelKey();
            w.Hidden += hidden => {
                try
                {
                    // A hidden panel becomes the spare only if the controller is alive, there is
                    // no spare yet and the panel is still tracked. Any other hidden panel is
                    // closed, so at most one spare exists.
                    if (_disposed || _spare != null || !_panelKeys.ContainsKey(hidden))
                    {
                        _panelKeys.Remove(hidden);
                        hidden.Close();
                    }
                    else _spare = hidden;
                }
                catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.PanelHidden"); }
            };
            w.Closed += (s, e) => _panelKeys.Remove(w);
            return w;
        }

        /// <summary>What a panel was built for: the menu's shape, the host window and the DPI awareness.</summary>
        private string PanelKey()
        {
            // A spare is reused only for the same menu shape, the same host window and the same
            // DPI awareness. Any change makes TakeSpare close it.
            return _frameKey + "\u0002" + ((IntPtr)_target).ToInt64() + "\u0002" + ScreenSpace.CurrentAwareness;
        }

        /// <summary>Hands out the spare panel if it is still hidden and was built for the current key; otherwise closes it.</summary>
        private MegaPanelWindow TakeSpare()
        {
            MegaPanelWindow spare = _spare;
            _spare = null;
            if (spare == null) return null;
            string key;
            // A spare that is no longer hidden for reuse, or whose key has changed, is closed and
            // null is returned, so the caller builds a new panel.
            if (spare.IsHiddenForReuse && _panelKeys.TryGetValue(spare, out key) && key == PanelKey()) return spare;
            try { spare.Close(); }
            catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.CloseSpare"); }
            return null;
        }

        /// <summary>
        /// The frame size that holds every page, cached per menu shape and room.
        /// </summary>
        /// <param name="room">The vertical room every page's content gets.</param>
        private Size FrameForAll(double room)
        {
            string key = ShapeKey(room);
            // The cache holds one size only; any change to the room or to a section's shape
            // measures every page again.
            if (key == _frameKey) return _frameSize;
            _frameSize = MeasureFrame(room);
            _frameKey  = key;
            return _frameSize;
        }

        private string ShapeKey(double room)
        {
            var sb = new System.Text.StringBuilder(4096);
            // Invariant culture keeps the room text the same whatever the thread culture, so the
            // same room always gives the same key.
            sb.Append(room.ToString(System.Globalization.CultureInfo.InvariantCulture));
            foreach (MenuSection s in _sections)
                { sb.Append("||").Append(s.Id); FeedShape(s.Items, sb); }
            return sb.ToString();
        }

        /// <summary>
        /// Prepares a spare mega panel and caches every icon, so the first mega open does not
        /// have to build them.
        /// </summary>
        private void WarmUp()
        {
            // Nothing is warmed while a card is open or before the body is shown in a window,
            // because the strip has no screen position until then.
            if (_disposed || _layout == null || _mega != null) return;
            if (System.Windows.PresentationSource.FromVisual(_body) == null) return;
            _sections = _model.Read();
            Rectangle strip = _body.StripScreenRect();
            double room = RoomBelow(strip);
            double fit = FitFor(strip, room);
            Size frame = Scaled(FrameForAll(room / fit), fit);
            // At most one spare is prepared; a spare left by an earlier close is kept.
            if (_spare == null)
            {
                MegaPanelWindow panel = NewPanel(frame);
                panel.Prepare(_target);
                _spare = panel;
            }
            foreach (MenuSection s in _sections)
                PreCacheIcons(s.Items);
        }

        private Size MeasureFrame(double room)
        {
            var pages = new List<MegaPageView>();
            foreach (MenuSection s in _sections)
            {
                MegaPage p = _layout == null ? null : _layout.Resolve(s);
                // Sections the layout cannot resolve add no page and do not affect the frame size.
                if (p == null) continue;
                var view = new MegaPageView(p, Icon);
                view.LimitHeight(room);
                pages.Add(view);
            }
            return MegaPanelWindow.FrameFor(pages);
        }

        private double FitFor(Rectangle strip, double room)
        {
            // Same point the panel positions on.
            var e = new Point(Math.Max(strip.Left, strip.Right - 1), strip.Bottom); var wa = ScreenSpace.WorkAreaAt(e);
            double width = FrameForAll(room).Width;
            var zone = LanleVan.ModernMenu.Ui.ScreenFit.WindowRoom(wa.Width, MegaPanelWindow.Shadow);
            return ScreenFit.ScaleFor(width, 0, zone, double.PositiveInfinity, LanleVan.ModernMenu.Ui.ScreenSpace.UnitRatioAt(e));
        }

        /// <summary>Scales a size down by <paramref name="k"/>; a scale of 1 or more leaves it as it is.</summary>
        private static Size Scaled(Size s, double k)
        {
            // Sizes are rounded up so scaling never cuts off a partial pixel; scale is never
            // raised above 1 here.
            return k >= 1 ? s : new Size(Math.Ceiling(s.Width * k), Math.Ceiling(s.Height * k));
        }

        /// <summary>
        /// The height a card may use: from the strip's bottom edge plus the gap, down to the
        /// work-area bottom less the margins.
        /// </summary>
        private static double RoomBelow(Rectangle strip)
        {
            var e = new Point(Math.Max(strip.Left, strip.Right - 1), strip.Bottom); var wa = ScreenSpace.WorkAreaAt(e);
            // Example: a work-area bottom of 1040 and a strip bottom of 100 give 1040 − 109 − 2 −
            // 12 = 917.
            return wa.Bottom - (strip.Bottom + 9) - 2 - 12;
        }
        private void OpenMegaFlyout(MenuNode node, FrameworkElement row)
        {
            if (_mega == null) return;
            // Hovering the row whose flyout is already open does nothing, so the popup does not
            // flicker closed and open again.
            if (_flyoutFor == node.Id && _popups.Count > 0) return;
            CloseDeeperThan(0);
            _flyoutFor = node.Id;
            var rows = _model.Children(node.Id);
            int top = ScreenSpace.LogicalRectOf(row).Top;
            Rectangle card = _mega.CardScreenRect();
            var popup = MakePopup(rows, 1);
            // The flyout is placed just outside the card, 6 px to the left of its left edge or 6
            // px to the right of its right edge. int.MinValue passes no strip bottom for it to
            // stay clear of.
            popup.ShowAt(_target, /*X*/ card.Left - 6, /*Y*/ top - 8, int.MinValue, /*rightX*/ card.Right + 6, false);
        }

        private IReadOnlyList<MenuNode> SwitchRows()
        {
            return new[]
            {
                new MenuNode(ModernRowId, "مدرن", "ظاهر منو", null, true, true, true, true, false, false, Array.Empty<MenuNode>()),
                new MenuNode(ClassicRowId, "کلاسیک", "بازگشت به منوی قبلی", null, true, true, true, false, false, false, Array.Empty<MenuNode>()),
            };
        }

        private MenuPopupWindow MakePopup(IReadOnlyList<MenuNode> rows, int depth)
        {
            var p = new MenuPopupWindow(rows, Icon, depth);
            p.RowInvoked += (s, node) => { Guard("RowInvoked", delegate { Invoke(node); }); };
            p.RowHovered += (s, e) => { Guard("RowHovered", delegate { OnRowHovered(e); }); };
            _popups.Add(p);
            return p;
        }

        private void OnRowHovered(RowHoverEventArgs e)
        {
            // Hovering any row closes every popup deeper than its own, even a row with no
            // children.
            CloseDeeperThan(e.Depth);
            if (!e.Node.IsParent || !e.Node.Enabled) return;

            var rows   = _model.Children(e.Node.Id);
            // The child opens on the same side as its parent popup, so a chain of submenus keeps
            // one direction.
            var parent = _popups.LastOrDefault(x => x.Depth == e.Depth);
            var child  = MakePopup(rows, e.Depth + 1);
            child.ShowAt(_target, e.RowScreenRect.Left + 4, e.RowScreenRect.Top - 6, int.MinValue,
                /*rightX*/ e.RowScreenRect.Right - 4, /*opensRight*/ parent?.OpensRight ?? false);
        }

        private void CloseDeeperThan(int depth)
        {
            for (int i = _popups.Count - 1; i >= 0; i--)
            {
                // The list is walked from the end so that RemoveAt does not shift entries that are
                // still to be checked.
                if (_popups[i].Depth <= depth) continue;
                // Guarded per popup, so one failing close does not leave deeper ones open.
                try { _popups[i].Close(); }
                catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.CloseDeeperThan"); }
                // The popup leaves the list even if its Close threw, so a failed popup is never
                // closed twice.
                _popups.RemoveAt(i);
            }
        }

        // ---- invoke ---------------------------------------------------------
        private void Invoke(MenuNode node)
        {
            CloseAll(true);
            if (node.Id == ClassicRowId) { if (_cb.SwitchToClassic != null) _cb.SwitchToClassic(); return; }
            // Picking the modern row only closes the menu; no command reaches the model.
            if (node.Id == ModernRowId)  return;                       // already here

            // Straight through the same model the classic bar uses.
            _model.Invoke(node.Id);

            // The host window gets the focus back so its keyboard works again after the command.
            if (_target != IntPtr.Zero) Native.SetForegroundWindow(_target);
        }

        /// <summary>
        /// Arrows, Enter and Esc while a menu is open — see <see cref="MenuKeyWatch"/>. Esc
        /// peels one level. Left and Right move across the strip, or into and out of submenus.
        /// </summary>
        private bool OnKey(MenuKey key)
        {
            try
            {
                // With only the mega card open, keys drive the card.
                if (_mega != null && _popups.Count == 0) return OnMegaKey(key);
                // While a flyout sits beside the mega card, Esc or Right only closes the flyout
                // and leaves the card open.
                if (_mega != null && (key == MenuKey.Escape || key == MenuKey.Right)) { CloseDeeperThan(0); _flyoutFor = null; return true; }
                if (_popups.Count == 0) return false;
                var panel = _popups[_popups.Count - 1];
                switch (key)
                {
                    case MenuKey.Escape:
                        if (panel.Depth > 0) CloseDeeperThan(panel.Depth - 1);
                        else CloseAll();
                        return true;
                    case MenuKey.Down:  panel.MoveFocus(1);  return true;
                    case MenuKey.Up:    panel.MoveFocus(-1); return true;
                    case MenuKey.Enter: panel.InvokeFocused(); return true;
                    case MenuKey.Left:
                        // Left moves to the next entry on the strip and Right to the previous one,
                        // so the strip order runs right to left. At the strip's last entry Left
                        // stays where it is.
                        if (panel.Depth == 0 && _body.OpenIndex >= 0) { int n = _body.OpenIndex + 1; if (n < _body.Count) OpenEntry(n); return true; }
                        if (panel.FocusedNode != null && panel.FocusedNode.IsParent) { panel.InvokeFocused(); return true; }
                        return true;
                    case MenuKey.Right:
                        if (panel.Depth > 0) { CloseDeeperThan(panel.Depth - 1); return true; }
                        if (_body.OpenIndex > 0) OpenEntry(_body.OpenIndex - 1);
                        return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // A key that fails returns false, so it is passed on and not swallowed.
                if (_cb.Log != null) _cb.Log(ex, "ModernMenu.OnKey " + key);
                return false;
            }
        }

        private bool OnMegaKey(MenuKey key)
        {
            var card = _mega == null ? null : _mega.Page;
            switch (key)
            {
                case MenuKey.Escape: CloseAll(); return true;
                case MenuKey.Down:  if (card != null) card.Move(1);  return true;
                case MenuKey.Up:    if (card != null) card.Move(-1); return true;
                case MenuKey.Enter: if (card != null) card.Activate(); return true;
                case MenuKey.Left:  if (_body.OpenIndex >= 0 && _body.OpenIndex + 1 < _body.Count) OpenEntry(_body.OpenIndex + 1); return true;
                case MenuKey.Right: if (_body.OpenIndex > 0) OpenEntry(_body.OpenIndex - 1); return true;
            }
            return false;
        }

        private bool IsOurs(IntPtr h)
        {
            var hwnds = new List<IntPtr> { StripHwnd };
            if (_mega != null) hwnds.Add(_mega.Hwnd);
            foreach (var p in _popups) hwnds.Add(p.Hwnd);
            return Native.IsWithin(h, hwnds.ToArray());
        }
        /// <summary>Closes everything, the mega card with its close animation.</summary>
        public void CloseAll()
        {
            CloseAll(false);
        }
        /// <param name="instant">Close the mega card without its close animation.</param>
        public void CloseAll(bool instant)
        {
            // The watches go first, so a click or key that arrives while the menu is closing is
            // not handled twice.
            if (_clicks != null) { _clicks.Dispose(); _clicks = null; }
            if (_keys != null)   { _keys.Dispose();   _keys   = null; }
            _hoverOpened = -1;
            CloseDeeperThan(-1);
            _flyoutFor = null;
            if (_mega != null)
            {
                // After Dispose the second argument is false, so the Hidden handler does not keep
                // the closed card as a spare.
                try { _mega.CloseAnimated(instant, !_disposed); } catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.CloseMega"); }
                _mega = null;
                _megaIndex = -1;
            }
            // An open mark left on the strip is cleared even if nothing else was open.
            if (_body.OpenIndex >= 0) _body.SetOpen(-1);
        }

        private System.Windows.Media.ImageSource Icon(MenuNode n)
        {
            System.Windows.Media.ImageSource s;
            if (_icons.TryGetValue(n.Id, out s)) return s;
            System.Windows.Media.ImageSource icon = null;
            try
            {
                icon = MenuPopupWindow.FromPng(MenuIcons.Png(n.Icon));
            }
            catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.Icon " + n.Id); }
            // A failed icon is also cached, as null, so a bad image is loaded and logged only once
            // per id.
            _icons[n.Id] = icon;
            return icon;
        }

        /// <summary>A paint or a click must never reach the host as an unhandled exception.</summary>
        private void Guard(string what, Action a)
        {
            // After Dispose every guarded callback is dropped, so late WPF or timer events never
            // reach a closed controller.
            if (_disposed) return;
            try { a(); }
            catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu." + what); }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // The keeper first, then the menus, the panels and the strip.
            try { if (_keeper != null) _keeper.Dispose(); }
            catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.Dispose keeper"); }
            _keeper = null;
            try { CloseAll(true); } catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.Dispose"); }
            try { if (_spare != null) _spare.Close(); } catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.Dispose spare"); }
            _spare = null;
            // A copy of the keys is walked because each Close fires Closed, which removes the
            // panel from _panelKeys.
            foreach (var w in new List<MegaPanelWindow>(_panelKeys.Keys))
                try { w.Close(); } catch (Exception) { }
            try { if (_strip != null) _strip.Dispose(); }
            catch (Exception ex) { if (_cb.Log != null) _cb.Log(ex, "ModernMenu.Dispose strip"); }
            _strip = null;
        }

        /// <summary>
        /// Writes every node's id, text and state into the shape key <see cref="ShapeKey"/> builds.
        /// </summary>
        private static void FeedShape(IReadOnlyList<MenuNode> nodes, System.Text.StringBuilder sb)
        {
            foreach (MenuNode n in nodes)
            {
                sb.Append('|').Append(n.Id).Append('\u0001')
                  .Append(n.Text).Append(n.Available ? 'a' : '-').Append(n.Enabled ? 'e' : '-').Append(n.Checked ? 'c' : '-');
                // Children are wrapped in parentheses so a node's children and its following
                // siblings give different keys.
                if (n.Children.Count > 0) { sb.Append('('); FeedShape(n.Children, sb); sb.Append(')'); }
            }
        }

        private void PreCacheIcons(IReadOnlyList<MenuNode> nodes)
        {
            foreach (MenuNode n in nodes) { Icon(n); PreCacheIcons(n.Children); }
        }
    }
}
