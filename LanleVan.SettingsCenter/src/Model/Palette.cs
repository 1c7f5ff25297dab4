using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.SettingsCenter.Model
{
    /// <summary>A named palette of five canonical six-digit hex colours.</summary>
    public sealed class Palette
    {
        public Palette(string id, string nameFa, params string[] codes)
        {
            // Exactly five colours; the codes are taken as given, not normalised.
            if (codes.Length != 5) throw new ArgumentException("a palette has five colours", nameof(codes));
            Id = id;
            NameFa = nameFa;
            Codes = codes;
        }

        public string Id { get; }

        /// <summary>The Persian display name.</summary>
        public string NameFa { get; }

        public IReadOnlyList<string> Codes { get; }
    }

    public static class Palettes
    {
        /// <summary>The reset target.</summary>
        public const string ResetId = "p2";

        /// <summary>
        /// The order of this list is the display order, from p7 down to p1.
        /// </summary>
        public static readonly IReadOnlyList<Palette> All = new[]
        {
            new Palette("p7", "سبز",      "375623", "538135", "A8D08D", "C5E0B3", "E2EFD9"),
            new Palette("p6", "نیلی",     "1F3864", "2F5496", "8EAADB", "B4C6E7", "D9E2F3"),
            new Palette("p5", "طلایی",    "7F6000", "BF9000", "FFD965", "FEE599", "FFF2CC"),
            new Palette("p4", "نارنجی",   "833C0B", "C55A11", "F4B083", "F7CBAC", "FBE5D5"),
            new Palette("p3", "آبی",      "1E4E79", "2E75B5", "9CC3E5", "BDD7EE", "DEEBF6"),
            new Palette("p2", "سرمه\u200Cای", "222A35", "323E4F", "8496B0", "ACB9CA", "D5DCE4"),
            new Palette("p1", "ذغالی",    "171616", "3A3838", "757070", "AEABAB", "D0CECE"),
        };

        public static Palette Find(string id) => All.FirstOrDefault(p => p.Id == id);

        /// <summary>The palette these five colours exactly are, or null for a custom one.</summary>
        public static Palette Match(IReadOnlyList<string> codes)
        {
            // Each code is normalised first, so "#222a35" still matches the stored "222A35".
            if (codes.Count != 5) return null;
            var norm = codes.Select(ColourHex.Normalise).ToArray();
            // Order matters: the same five colours in another order match no palette.
            return All.FirstOrDefault(p => p.Codes.SequenceEqual(norm));
        }
    }

    /// <summary>
    /// The palette setting's value: a palette, Custom or Mixed. The custom colours
    /// survive every switch, so choosing Custom shows the last custom set again.
    /// </summary>
    public sealed class PaletteValue : IEquatable<PaletteValue>
    {
        public const string Custom = "custom";
        public const string Mixed = "mixed";

        /// <summary>
        /// The choice must be Custom, Mixed or a known palette id; anything else throws.
        /// </summary>
        public PaletteValue(string choice, IReadOnlyList<string> custom, IReadOnlyList<string> mixed = null)
        {
            if (choice != Custom && choice != Mixed && Palettes.Find(choice) == null)
                throw new ArgumentException("unknown palette: " + choice, nameof(choice));
            // The custom five are required even when a palette is chosen, so they carry over.
            if (custom.Count != 5 || !custom.All(ColourHex.IsCanonical))
                throw new ArgumentException("five canonical RRGGBB colours", Custom);
            // Mixed stores its own colours; for any other choice they are dropped.
            if (choice == Mixed && (mixed == null || mixed.Count != 5 || !mixed.All(ColourHex.IsCanonical)))
                throw new ArgumentException("a mixed value carries the five stored colours", Mixed);
            Choice = choice;
            CustomCodes = custom.ToArray();
            MixedCodes = choice == Mixed ? mixed.ToArray() : null;
        }

        public string Choice { get; }

        /// <summary>The custom child list, kept for every palette, so switching to
        /// Custom shows what was chosen before instead of clearing it.</summary>
        public IReadOnlyList<string> CustomCodes { get; }

        /// <summary>The five colours a mixed value carries; null otherwise.</summary>
        public IReadOnlyList<string> MixedCodes { get; }

        /// <summary>The colours the five rows sit on right now.</summary>
        public IReadOnlyList<string> Effective =>
            Choice == Custom ? CustomCodes
            : Choice == Mixed ? MixedCodes
            : Palettes.Find(Choice).Codes;

        /// <summary>
        /// Leaving Mixed discards the mixed colours, so switching back to Mixed throws.
        /// </summary>
        public PaletteValue WithChoice(string choice) =>
            new PaletteValue(choice, CustomCodes, choice == Mixed ? MixedCodes : null);

        /// <summary>
        /// Editing one custom colour always switches the choice to Custom; an index outside 0 to 4
        /// throws.
        /// </summary>
        public PaletteValue WithCustom(int index, string hex)
        {
            string canon = ColourHex.Normalise(hex) ?? throw new ArgumentException("not a colour: " + hex, nameof(hex));
            var custom = CustomCodes.ToArray();
            custom[index] = canon;
            return new PaletteValue(Custom, custom);
        }

        public bool Equals(PaletteValue other) =>
            other != null
            && Choice == other.Choice
            && CustomCodes.SequenceEqual(other.CustomCodes)
            && (MixedCodes == null ? other.MixedCodes == null
                : other.MixedCodes != null && MixedCodes.SequenceEqual(other.MixedCodes));
        public override bool Equals(object obj) => Equals(obj as PaletteValue);
        /// <summary>
        /// The mixed colours are left out of the hash, which still agrees with Equals because equal
        /// values hash alike.
        /// </summary>
        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(
            Choice + "|" + string.Join(",", CustomCodes));

        public override string ToString() => Choice + " [" + string.Join(",", Effective) + "]";
    }
}
