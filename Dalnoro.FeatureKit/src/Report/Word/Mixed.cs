using System.Collections.Generic;
using System.Linq;

namespace Dalnoro.FeatureKit.Report.Word
{
    /// <summary>What a segment of mixed text is: Persian (written right to left), a left-to-right
    /// island (numbers, names, formulas) or a clause number.</summary>
    public enum SegKind
    {
        Rtl,
        Ltr,
        Clause,
        /// <summary>Persian text; the name the first reports used.</summary>
        Text = Rtl
    }

    public readonly struct Seg
    {
        public Seg(SegKind kind, string value)
        {
            Kind = kind;
            // A null value is stored as an empty string, so Plain and the encoders never see null.
            Value = value ?? "";
        }

        public SegKind Kind { get; }

        public string Value { get; }
    }

    // Text that mixes Persian runs with left-to-right islands and clause references.
    public sealed class Mixed : IEnumerable<Seg>
    {
        readonly List<Seg> _parts = new List<Seg>();

        /// <summary>
        /// Each adder returns the same instance, so segments can be chained in order.
        /// </summary>
        public Mixed T(string s)
        {
            _parts.Add(new Seg(SegKind.Rtl, s ?? ""));
            return this;
        }

        public Mixed L(string s)
        {
            _parts.Add(new Seg(SegKind.Ltr, s ?? ""));
            return this;
        }

        public Mixed C(string s)
        {
            _parts.Add(new Seg(SegKind.Clause, s ?? ""));
            return this;
        }

        public Mixed Add(Mixed other)
        {
            // Copies the other text's parts into this one. The other Mixed is left as it was.
            _parts.AddRange(other._parts);
            return this;
        }

        /// <summary>
        /// Joins every part's value and drops the kinds, giving text without any isolation markup.
        /// </summary>
        public string Plain => string.Concat(_parts.Select(p => p.Value));

        public IEnumerator<Seg> GetEnumerator() => _parts.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
