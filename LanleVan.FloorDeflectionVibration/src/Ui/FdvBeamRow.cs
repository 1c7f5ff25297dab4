/*
 * Builds one display row for a beam from its mapping and its steel check result. The constructor
 * copies the beam's identity fields and composes a kind text. If the beam was checked, it formats
 * stage 1, live load and total deflections with their limits and deflection/limit ratios, adds the
 * frequency values, and puts together a verdict and verdict kind. The ratios then feed MaxRatio
 * and the bar widths and kinds, which are scaled by FdvRow constants, and Severity ranks verdict
 * kinds for ordering.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Evaluation;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    public sealed class FdvBeamRow
    {
        /// <summary>
        /// Placeholder text for every cell the constructor does not fill; the property initializers
        /// default to it, so unchecked beams still show something.
        /// </summary>
        public const string Dash = "—";
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the user's locale.
        /// </summary>
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        public FdvBeamRow(BeamMapping m, SteelBeamResult r)
        {
            Mapping = m;
            Result = r;
            var b = m.Beam;
            Name = b.DisplayName;
            Section = b.Section;
            Story = b.Story;
            Label = b.Label;

            // With no analysis input the kind comes only from the beam's composite flag; a beam
            // that is composite in the model but was analysed as non-composite gets a separate
            // note; otherwise the mapping's own text is used.
            Kind = m.Input == null ? (b.CompositeDesign ? "مختلط" : "فولادی")
                : b.CompositeDesign && !m.Input.Composite ? "فولادی (مختلط در مدل)"
                : m.KindText;
            // A cantilever suffix replaces the span count; N interior supports mean N+1 spans, so
            // two supports show 3.
            if (b.Cantilever) Kind += "، طره"; else
            {
                var sup = m.Input?.InteriorSupportsMm;
                if (sup != null && sup.Length > 0)
                    Kind += "، " + (sup.Length + 1).ToString(IC) + " دهانه";
            }
            // Millimetres to metres with two decimals, e.g. 6250 becomes "6.25".
            Span = (b.LengthMm / 1000.0).ToString("0.00", IC);
            Properties = string.Join("، ", m.Properties);

            // The early return leaves every result cell at Dash and every ratio null; the
            // mapping's reason takes precedence over the result's reason.
            if (m.Input == null || r == null || !r.Checked)
            {
                Verdict = "بررسی نشد: " + (m.Reason ?? (r != null ? Reason(r.Reason) : ""));
                VerdictKind = "notChecked";
                return;
            }
            // Composite input reports the result's ILater, otherwise the input's Is, in scientific
            // notation with up to three decimals.
            IText = (m.Input.Composite ? r.ILater : m.Input.Is).ToString("0.###E+0", IC);

            // Returns the first row whose check is any of the given kinds, or null, so either of
            // two alternative checks can fill the same column.
            SteelRow Pick(params SteelCheck[] c) => r.Rows.FirstOrDefault(x => c.Contains(x.Check));
            var s1 = Pick(SteelCheck.Stage1);
            var lv = Pick(SteelCheck.LiveStage, SteelCheck.LiveStage2);
            var tl = Pick(SteelCheck.Total, SteelCheck.Total2); // مرحله‌ای دو «خیز کل» دارد
            (string I, string L, double? R) Cell(SteelRow row)
            {
                // Yields deflection text, limit text and ratio; a missing row gives dashes, and a
                // waiting row shows its limit with no deflection or ratio. For example, deflection
                // 12.0 against limit 20.0 gives ratio 0.6.
                if (row == null) return ("—", "—", null);
                var lim = row.Limit.ToString("0.0", IC);
                return row.Status == SteelRowStatus.Waiting
                    ? ("—", lim, null)
                    : (row.Deflection.ToString("0.0", IC), lim, row.Deflection / row.Limit);
            }
            (Stage1, Stage1Limit, Stage1Ratio) = Cell(s1);
            (Live, LiveLimit, LiveRatio) = Cell(lv);
            (Total, TotalLimit, TotalRatio) = Cell(tl);
            // Set from the row's existence, not its status, so a waiting stage 1 row still counts.
            HasStage1 = s1 != null;

            if (r.FrequencyStatus != FrequencyStatus.NotChecked)
            {
                DeltaIs = r.DeltaIs.ToString("0.00", IC);
                Frequency = r.Frequency.ToString("0.00", IC);
                FrequencyMin = r.FrequencyMinimum.ToString("0.0", IC);
                // Inverted (minimum over actual) so that, like the deflection ratios, it grows
                // toward failure: a minimum of 8 Hz with an actual of 10 Hz gives 0.8.
                FreqRatio = r.FrequencyMinimum / r.Frequency; // تا حد عبور < 1
                FrequencyValue = r.Frequency;
                DeltaIsValue = r.DeltaIs;
                FrequencyMinValue = r.FrequencyMinimum;
            }
            // CaseLimit is grouped with OutOfScope here, so it also caps the counted ratio and
            // changes the bar kind.
            OutOfScope = r.FrequencyStatus == FrequencyStatus.OutOfScope || r.FrequencyStatus == FrequencyStatus.CaseLimit;

            // The order of these additions is the order the failures appear in the verdict.
            var failed = new List<string>();
            if (s1?.Status == SteelRowStatus.Fail) failed.Add("مرحله 1");
            if (tl?.Status == SteelRowStatus.Fail) failed.Add("خیز کل");
            if (lv?.Status == SteelRowStatus.Fail) failed.Add("خیز آنی بار زنده");
            if (r.FrequencyStatus == FrequencyStatus.Fail) failed.Add("فرکانس");
            Verdict = failed.Count == 0 ? "قبول" : "مردود: " + string.Join("، ", failed);
            // The waiting note is appended whether the beam passed or failed.
            var waiting = r.AnyRowWaiting;
            if (waiting) Verdict += "؛ مرحله 1 و جمع مراحل منتظر بار حین ساخت";
            if (r.FrequencyStatus == FrequencyStatus.OutOfScope) Verdict += "؛ فرکانس کمتر از حداقل، ولی با تیغه تا سقف خارج از دامنه بند است";
            if (r.FrequencyStatus == FrequencyStatus.NotChecked) Verdict += "؛ فرکانس بررسی نشد: " + FdvRow.ReasonText(r.FrequencyReason);
            // Any failure gives fail; otherwise waiting rows or an unchecked or out-of-scope
            // frequency give attention. CaseLimit alone can still be pass.
            VerdictKind = failed.Count > 0 ? "fail"
                : waiting || r.FrequencyStatus == FrequencyStatus.NotChecked || r.FrequencyStatus == FrequencyStatus.OutOfScope
                    ? "attention" : "pass";
        }

        /// <summary>
        /// Unlisted reasons map to an empty string.
        /// </summary>
        public static string Reason(SteelNotChecked r) => r switch
        {
            SteelNotChecked.UnspecifiedLiveFraction => "سهم دائمی بار زنده تعیین نشده",
            SteelNotChecked.UnspecifiedConstructionLoad => "بار حین ساخت تعیین نشده",
            SteelNotChecked.InvalidInput => "ورودی نامعتبر",
            _ => ""
        };

        public BeamMapping Mapping { get; }
        public SteelBeamResult Result { get; }
        public string Name { get; }
        public string Story { get; }
        public string Label { get; }
        public string Section { get; }
        public string Kind { get; }
        public string Span { get; }
        public string Properties { get; }
        public string IText { get; } = Dash;
        public bool HasStage1 { get; }
        public string Stage1 { get; } = Dash;
        public string Stage1Limit { get; } = Dash;
        public string Live { get; } = Dash;
        public string LiveLimit { get; } = Dash;
        public string Total { get; } = Dash;
        public string TotalLimit { get; } = Dash;
        public string DeltaIs { get; } = Dash;
        public string Frequency { get; } = Dash;
        public string FrequencyMin { get; } = Dash;
        public string Verdict { get; }
        public string VerdictKind { get; }
        /// <summary>فرکانس خارج از دامنهٔ بند: قبول از نظر آن، ولی نسبت و میله آن را بردار متفاوتی می‌کشند.</summary>
        public bool OutOfScope { get; }
        public double? Stage1Ratio { get; }
        public double? LiveRatio { get; }
        public double? TotalRatio { get; }
        public double? FreqRatio { get; }
        public double? FrequencyValue { get; }
        public double? DeltaIsValue { get; }
        public double? FrequencyMinValue { get; }

        /// <summary>فرکانس خارج از دامنه بند رد نمی‌کند و برای دسته‌بندی/رتبه آن پیمایش می‌شود.</summary>
        public double? FreqRatioCounted => FreqRatio.HasValue && OutOfScope ? Math.Min(FreqRatio.Value, 1) : FreqRatio;

        /// <summary>
        /// Largest of the non-null ratios, using the capped frequency ratio; null when the beam has
        /// no ratios at all.
        /// </summary>
        public double? MaxRatio
        {
            get
            {
                var all = new List<double>();
                foreach (var r in new double?[] { Stage1Ratio, LiveRatio, TotalRatio, FreqRatioCounted })
                    if (r.HasValue) all.Add(r.Value);
                return all.Count == 0 ? (double?)null : all.Max();
            }
        }

        public double Stage1Bar => Bar(Stage1Ratio);
        public double LiveBar => Bar(LiveRatio);
        public double TotalBar => Bar(TotalRatio);
        /// <summary>
        /// Uses the raw FreqRatio, unlike MaxRatio, so an out-of-scope frequency still draws its
        /// actual length.
        /// </summary>
        public double FreqBar => Bar(FreqRatio);
        public string Stage1BarKind => FdvRow.BarKind(Stage1Ratio);
        public string LiveBarKind => FdvRow.BarKind(LiveRatio);
        public string TotalBarKind => FdvRow.BarKind(TotalRatio);
        /// <summary>فرکانس خارج از دامنه بند میله‌اش پر نمی‌شود و با همین نشانگر متفاوت است.</summary>
        public string FreqBarKind => OutOfScope && FreqRatio > 1 ? "near" : FdvRow.BarKind(FreqRatio);
        /// <summary>
        /// Clamps the ratio to the range 0 to BarFullRatio, then scales it linearly to BarPx
        /// pixels; a null ratio draws nothing.
        /// </summary>
        static double Bar(double? r) => r.HasValue ? Math.Min(Math.Max(r.Value, 0), FdvRow.BarFullRatio) / FdvRow.BarFullRatio * FdvRow.BarPx : 0;

        /// <summary>
        /// Ranks verdict kinds for sorting; unknown or null kinds rank 0, below pass.
        /// </summary>
        public static int Severity(string kind) => kind switch { "fail" => 3, "attention" => 2, "pass" => 1, _ => 0 };
    }
}
