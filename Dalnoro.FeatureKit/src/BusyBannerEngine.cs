using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;

namespace Dalnoro.FeatureKit.Ui
{
    /// <summary>How the banner window behaves; the default is the safe one.</summary>
    [Flags]
    public enum BusyBannerVariant
    {
        None = 0,
        /// <summary>The window may take the foreground: no WS_EX_NOACTIVATE, activated on show.</summary>
        ActivateOnShow = 1,
        /// <summary>A fade-out hides the window even when a newer show or hide came after it.</summary>
        NoFadeGuard = 2,
    }

    /// <summary>
    /// Owns the banner's own STA thread and its dispatcher loop. The view is built there, drawn
    /// DPI-unaware at the old WinForms size, and shown, hidden and closed there, so a busy UI
    /// thread never stops the banner from moving.
    /// </summary>
    internal sealed class BusyBannerEngine : IDisposable
    {
        private readonly string _styleId;
        private readonly Action<Exception, string> _log;
        private readonly Thread _thread;
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim();
        private Dispatcher _dispatcher;
        private BusyBannerView _view;

        internal BusyBannerEngine(string text, string styleId, BusyBannerVariant variant = BusyBannerVariant.None,
            System.Drawing.Rectangle? placement = null, Action<Exception, string> log = null)
        {
            Text = text ?? "";
            Variant = variant;
            Placement = placement;
            _styleId = BusyBannerStyles.Normalize(styleId);
            _log = log;
            _thread = new Thread(Loop) { IsBackground = true, Name = "DalnoroBusyBanner" };
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            // The view exists (or failed and said so) before the first Show is queued.
            _ready.Wait();
        }

        /// <summary>The banner sentence.</summary>
        internal string Text { get; }
        internal BusyBannerVariant Variant { get; }
        /// <summary>An exact screen rectangle that overrides the computed place.</summary>
        internal System.Drawing.Rectangle? Placement { get; }
        /// <summary>The DPI awareness the banner thread had before it was pinned unaware.</summary>
        internal int ThreadStartAwareness { get; set; }
        /// <summary>True when the view could not be built (no WPF or user32 here).</summary>
        internal bool Broken => _view == null;

        /// <summary>Logs and never throws.</summary>
        internal void SafeLog(Exception ex, string context)
        {
            try { _log?.Invoke(ex, "BusyBanner " + context); } catch { }
        }

        internal void Show(IntPtr anchor) => Post(() => _view.ShowAt(anchor), "show");

        /// <summary>Fades out; <paramref name="hidden"/> runs on the banner thread once hidden.</summary>
        internal void Hide(Action hidden = null) => Post(() => _view.BeginHide(hidden ?? (() => { })), "hide");

        internal void HideNow() => Post(() => _view.HideNow(), "hide now");

        public void Dispose()
        {
            if (_dispatcher == null) return;
            try { Close(); }
            catch (Exception ex) { SafeLog(ex, "dispose"); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Close()
        {
            var d = _dispatcher;
            _dispatcher = null;
            if (_view != null) d.Invoke(new Action(() => _view.CloseNow()));
            d.InvokeShutdown();
            _thread.Join(2000);
        }

        private void Post(Action work, string context)
        {
            var d = _dispatcher;
            if (d == null || _view == null) return;
            d.BeginInvoke(new Action(() =>
            {
                try { work(); } catch (Exception ex) { SafeLog(ex, context); }
            }));
        }

        private void Loop()
        {
            // WPF and user32 live in their own methods, so a machine without them fails inside
            // these catches and not when this method is compiled.
            try { Build(); }
            catch (Exception ex) { SafeLog(ex, "start"); _dispatcher = null; _view = null; }
            finally { _ready.Set(); }
            if (_dispatcher == null) return;
            try { RunDispatcher(); }
            catch (Exception ex) { SafeLog(ex, "loop"); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Build()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            Native.PinThreadUnaware(this);
            _view = new BusyBannerView(this, _styleId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunDispatcher() => Dispatcher.Run();
    }

    /// <summary>
    /// The banner as the program uses it: shown under the product menu during analysis and long
    /// operations, in the look the "BusyBannerStyle" setting names. Calls never throw; a banner
    /// that cannot be drawn is logged and stays away.
    /// </summary>
    public sealed class BusyBanner : IDisposable
    {
        private readonly Action<Exception, string> _log;
        private readonly BusyBannerVariant _variant;
        private BusyBannerEngine _engine;
        private string _style, _engineStyle;
        // Once a banner could not be built it is not tried again, so the log says it once.
        private bool _unavailable;

        /// <param name="styleId">One of <see cref="BusyBannerStyles.Ids"/>; unknown gives the default look.</param>
        public BusyBanner(string styleId, Action<Exception, string> log = null,
            BusyBannerVariant variant = BusyBannerVariant.None)
        {
            _style = BusyBannerStyles.Normalize(styleId);
            _log = log;
            _variant = variant;
        }

        /// <summary>The look; a change takes effect at the next <see cref="Show"/>.</summary>
        public string Style
        {
            get => _style;
            set => _style = BusyBannerStyles.Normalize(value);
        }

        /// <summary>Shows <paramref name="text"/> at the top right of the work area of
        /// <paramref name="anchor"/> (the host's main window). A new text or look builds a new
        /// banner; the same one only re-shows.</summary>
        public void Show(string text, IntPtr anchor)
        {
            if (_unavailable) return;
            try
            {
                if (_engine == null || _engine.Text != (text ?? "") || _engineStyle != _style)
                {
                    _engine?.Dispose();
                    _engine = new BusyBannerEngine(text, _style, _variant, null, _log);
                    _engineStyle = _style;
                    if (_engine.Broken) { _unavailable = true; return; }
                }
                _engine.Show(anchor);
            }
            catch (Exception ex) { _log?.Invoke(ex, "BusyBanner show"); }
        }

        public void Hide()
        {
            try { _engine?.Hide(); }
            catch (Exception ex) { _log?.Invoke(ex, "BusyBanner hide"); }
        }

        public void Dispose()
        {
            try { _engine?.Dispose(); }
            catch (Exception ex) { _log?.Invoke(ex, "BusyBanner dispose"); }
            _engine = null;
        }
    }
}
