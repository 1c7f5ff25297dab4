using System;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace LanleVan.SettingsCenter.Model
{
    /// <summary>
    /// One doorway for colour text: six-digit hex with or without #, a known colour
    /// name, or R,G,B numbers, all read into the canonical six-digit uppercase form.
    /// </summary>
    public static class ColourHex
    {
        /// <summary>An exact canonical six-digit uppercase code, or null.</summary>
        public static string Normalise(string text)
        {
            // Null, empty or blank input all give null rather than throwing.
            if (text == null)
                return null;
            string raw = text.Trim();
            if (raw.Length == 0)
                return null;
            // With or without a leading #, six hex digits are the code itself; any
            // other text after a # is refused.
            string body = raw.StartsWith("#", StringComparison.Ordinal) ? raw.Substring(1) : raw;
            // "ff0000" and "#ff0000" both give "FF0000".
            if (body.Length == 6 && body.All(Uri.IsHexDigit))
                return body.ToUpperInvariant();
            // A # followed by anything but six hex digits is never read as a name or numbers.
            if (raw.StartsWith("#", StringComparison.Ordinal))
                return null;
            // A known colour name, else the number form: 255,0,0 is the same red as
            // FF0000, and a fourth leading number is an alpha that must be opaque.
            Color known = Color.FromName(raw);
            return known.IsKnownColor ? FromColor(known) : FromRgbText(raw);
        }

        private static string FromRgbText(string s)
        {
            // Three parts are R,G,B; four are A,R,G,B with A first.
            string[] parts = s.Split(',');
            if (parts.Length != 3 && parts.Length != 4)
                return null;
            var bytes = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!int.TryParse(parts[i].Trim(), NumberStyles.None,
                                  CultureInfo.InvariantCulture, out bytes[i])
                    || bytes[i] > 255)
                    return null;
            if (parts.Length == 4 && bytes[0] != 255)
                return null; // never transparent
            // The offset skips the alpha, so "255,10,20,30" and "10,20,30" give the same "0A141E".
            int offset = parts.Length - 3;
            return FromColor(Color.FromArgb(255, bytes[offset], bytes[offset + 1], bytes[offset + 2]));
        }

        /// <summary>A canonical six-digit uppercase hex, byte for byte (no trim,
        /// no alpha, no name).</summary>
        public static bool IsCanonical(string text) =>
            !(text is null) && text.Length == 6
            && text.All(c => (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F'));

        /// <summary>
        /// Alpha is dropped; only the three colour bytes are written.
        /// </summary>
        public static string FromColor(Color c) =>
            c.R.ToString("X2", CultureInfo.InvariantCulture)
            + c.G.ToString("X2", CultureInfo.InvariantCulture)
            + c.B.ToString("X2", CultureInfo.InvariantCulture);

        /// <summary>The opaque colour of a canonical code.</summary>
        public static Color ToColor(string hex)
        {
            // Lowercase or #-prefixed text throws; pass it through Normalise first.
            if (!IsCanonical(hex))
                throw new ArgumentException("not a canonical RRGGBB colour: " + hex, nameof(hex));
            int rgb = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb(255, (rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
        }
    }
}
