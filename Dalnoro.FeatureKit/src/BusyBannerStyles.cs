using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dalnoro.FeatureKit.Ui.BannerLooks;

namespace Dalnoro.FeatureKit.Ui
{
    /// <summary>Catalogue of the look IDs: the Persian names are UI only, the english ids are
    /// what the banner setting stores.</summary>
    public static class BusyBannerStyles
    {
        public const string Default = "light";

        /// <summary>
        /// Each entry pairs the stored id with its display name and a factory; the order here is
        /// the order of Ids. Ids must stay lower-case and distinct, because Normalize lower-cases
        /// input and First takes the first match.
        /// </summary>
        private static readonly (string Id, string Persian, Func<BannerLook> Create)[] sAll =
        {
            ("light", "روشن", () => new LightLook()),
            ("aurora", "شفق", () => new AuroraLook()),
            ("liquid", "موج", () => new LiquidLook()),
            ("minimal", "باریک", () => new MinimalLook()),
            ("neon", "نئون", () => new NeonLook()),
            ("glass", "شیشه‌ای", () => new GlassLook()),
            ("slate", "تیره ساده", () => new SlateLook()),
        };

        public static IReadOnlyList<string> Ids { get; } = sAll.Select(s => s.Id).ToArray();
        /// <summary>
        /// Goes through Normalize, so an unknown id yields the Default look's name instead of
        /// throwing.
        /// </summary>
        public static string PersianName(string id) => sAll.First(s => s.Id == Normalize(id)).Persian;

        /// <summary>Unknown or empty is <see cref="Default"/> — a damaged setting stays usable.</summary>
        public static string Normalize(string id)
        {
            // A null id becomes empty, which no entry matches, so it falls back to Default.
            var v = (id ?? "").Trim().ToLowerInvariant();
            return sAll.Any(s => s.Id == v) ? v : Default;
        }

        /// <summary>One live look, owned by its view for the view's lifetime.</summary>
        internal static BannerLook CreateLook(string id) => sAll.First(s => s.Id == Normalize(id)).Create();

        /// <summary>A tile holding one live look, built with a sample text. Motion starts when the
        /// tile loads and stops when it unloads. Opaque looks get their own background colour;
        /// transparent looks get none.</summary>
        public static FrameworkElement CreatePreview(string id, double width = 468, double height = 39)
        {
            var look = CreateLook(id);
            look.Build("در حال انجام عملیات… لطفا صبر کنید…", width, height);
            // Left-to-right so the look lays out the same way it does inside the banner window,
            // whatever the flow direction of the settings page.
            var tile = new System.Windows.Controls.Grid
            {
                Width = width,
                Height = height,
                ClipToBounds = false,
                FlowDirection = System.Windows.FlowDirection.LeftToRight,
            };
            // A transparent look keeps no background, so the page behind it shows through, as the
            // desktop does behind the real banner.
            if (!look.NeedsTransparency)
                tile.Background = new System.Windows.Media.SolidColorBrush(look.OpaqueBackground);
            tile.Children.Add(look.Root);
            // Motion is tied to the tile's presence in a visual tree, so a preview removed from
            // the page stops its look.
            tile.Loaded += (s, e) => look.Start();
            tile.Unloaded += (s, e) => look.Stop();
            tile.Tag = look.Id;   // so the proof says which look this is
            return tile;
        }
    }
}
