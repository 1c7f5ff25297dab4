using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using LanleVan.ModernMenu.Ui;
using Application = System.Windows.Application;

namespace LanleVan.ModernMenu.Stage
{
    /// <summary>
    /// Gets WPF ready inside the host's process, and holds the menu's theme: the resource keys the
    /// strip and the popups look up. Each view merges <see cref="Theme"/> into its own resources, so
    /// the menu's keys never meet another part's keys of the same name.
    /// </summary>
    public static class MenuStage
    {
        public static readonly Color Accent = Tint.Hex("#1BA1E2");

        private static ResourceDictionary s_theme;

        /// <summary>
        /// Call once on the host's UI thread before the menu is built: makes sure a WPF
        /// Application exists (it never shuts down by itself) and that the thread has a
        /// synchronization context, which the strip's resampling posts its results to.
        /// </summary>
        public static void Ready()
        {
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        /// <summary>The menu's fonts and brushes, built once from <see cref="Tint"/>.</summary>
        public static ResourceDictionary Theme
        {
            get
            {
                if (s_theme != null) return s_theme;
                var d = new ResourceDictionary();
                d["PersianFont"] = Tint.Persian;
                d["LatinFont"]   = Tint.Latin;
                d["Ink"]         = Tint.Frozen(Tint.Ink);
                d["Hint"]        = Tint.Frozen(Tint.Hint);
                d["Muted"]       = Tint.Frozen(Tint.Muted);
                d["Line"]        = Tint.Frozen(Tint.Line);
                d["White"]       = Tint.Frozen(Tint.White);
                d["Band"]        = Tint.Frozen(Tint.Slate);
                d["Accent"]      = Tint.Frozen(Accent);
                // The soft fill and its caption are the ones an open tab with an accent gets.
                d["AccentSoft"]  = Tint.Frozen(Tint.Alpha(Accent, 0.10));
                d["AccentInk"]   = Tint.Frozen(Tint.Mix(Accent, Tint.Dark, 0.75));
                d["AccentDark"]  = Tint.Frozen(Tint.Mix(Accent, Tint.Dark, 0.60));
                s_theme = d;
                return d;
            }
        }
    }
}
