using System;
using System.Linq;

namespace Dalnoro.FeatureKit.Report.Word
{
    /// <summary>
    /// Color / header / footer configuration applied to a generated Word report: the numbered shades 1 to 5, whether the header and
    /// footer are shown, and the footer text.
    /// </summary>
    public sealed class WordTheme
    {
        /// <summary>
        /// The five default shade colors, darkest to lightest.
        /// </summary>
        public static readonly string[] DefaultShades = new[] { "222A35", "323C50", "8496B0", "C4D0E2", "E4E9F0" };

        /// <summary>
        /// Hex (6-digit, no leading #) color for numbered shade n, 1 to 5, falling back to DefaultShades[n-1] when unset or malformed.
        /// </summary>
        public string Shade(int n)
        {
            // Shades may be null or shorter than n, so a missing entry reads as null and falls
            // back to the default rather than throwing.
            var raw = Shades != null && n >= 1 && n <= Shades.Length ? Shades[n - 1] : null;
            // A null entry becomes empty, and surrounding spaces and leading '#' are dropped, so "
            // #c4d0e2" yields "c4d0e2".
            string s = (raw ?? "").Trim().TrimStart('#');
            // Accepted values are uppercased ("c4d0e2" gives "C4D0E2"), and any other length or
            // non-hex character uses the default.
            return s.Length == 6 && s.All(System.Uri.IsHexDigit) ? s.ToUpperInvariant() : DefaultShades[n - 1];
        }

        /// <summary>
        /// Starts as five nulls, so every shade reads as its default until set.
        /// </summary>
        public string[] Shades { get; set; } = new string[5];

        public bool ShowHeader { get; set; } = true;

        public bool ShowFooter { get; set; } = true;

        public string FooterText { get; set; }
    }
}
