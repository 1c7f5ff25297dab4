using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Evaluation;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// A pre-check warning or error — from the model scan, the sections, the
    /// evaluation, or the results.
    /// </summary>
    public sealed class FdvNotice
    {
        public FdvNotice(string text, bool isWarning = false, bool isError = false)
        {
            Text = text;
            IsWarning = isWarning;
            IsError = isError;
        }

        public string Text { get; }
        public bool IsWarning { get; }
        public bool IsError { get; }
    }

    public sealed class FdvRow
    {
        public const string Dash = "—";

        /// <summary>The width of a ratio bar drawn at full scale.</summary>
        public const double BarPx = 56;

        /// <summary>
        /// The largest ratio a bar draws at (1.5 x the limit). A ratio above it caps the bar.
        /// </summary>
        public const double BarFullRatio = 1.5;

        public string Story { get; }
        public string Label { get; }
        public StripInput? Input { get; }
        public StripResult? Result { get; }
        public PanelMapping? Mapping { get; internal set; }
        public FloorPanel? Panel { get; internal set; }

        public string Name => Story.Length == 0 ? Label : Story + " " + Label;
        public string Span { get; } = Dash;

        /// <summary>The text of the Support column.</summary>
        public string Support { get; internal set; } = Dash;

        public string Property { get; }
        public string System { get; }

        /// <summary>
        /// The tooltip of the Support column.
        /// </summary>
        public string? SupportTip { get; internal set; }

        /// <summary>Whether the slab is continuous over the support at the start of the span.</summary>
        public bool ContinuousAtStart { get; internal set; }

        /// <summary>Whether the slab is continuous over the support at the end of the span.</summary>
        public bool ContinuousAtEnd { get; internal set; }

        /// <summary>
        /// The panels along the strip's line, when it has any.
        /// </summary>
        public IReadOnlyList<string>? LinePanels { get; internal set; }

        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        public string DeltaLive { get; } = Dash;
        public string LimitLive { get; } = Dash;
        public string DeltaAfter { get; } = Dash;
        public string LimitAfter { get; } = Dash;
        public string DeltaIs { get; } = Dash;
        public string Frequency { get; } = Dash;
        public string FrequencyMin { get; } = Dash;
        public string Verdict { get; }
        public string VerdictKind { get; }
        public bool OutOfScope { get; }

        public double? LiveRatio { get; }
        public double? AfterRatio { get; }
        public double? FreqRatio { get; }

        // The checks in SI — kept alongside the formatted columns, so the chart needs no parsing back.
        public double? FrequencyValue { get; }
        public double? DeltaIsValue { get; }
        public double? FrequencyMinValue { get; }

        /// <summary>
        /// The frequency ratio as it counts toward the worst ratio — capped at 1 when the frequency
        /// check is out of scope. The uncapped <see cref="FreqRatio"/> is kept as well.
        /// </summary>
        public double? FreqRatioCounted => FreqRatio is { } r && OutOfScope ? Math.Min(r, 1.0) : FreqRatio;

        /// <summary>
        /// Worst of the checks with the frequency ratio uncapped, even when the frequency check is
        /// out of scope; null when no check produced a ratio.
        /// </summary>
        public double? MaxRatioTrue
        {
            get
            {
                var ratios = new[] { LiveRatio, AfterRatio, FreqRatio, Stage1Ratio }.Where(x => x.HasValue).Select(x => x!.Value).ToList();
                return ratios.Count == 0 ? (double?)null : ratios.Max();
            }
        }

        /// <summary>Worst of the checks, with the frequency ratio as counted.</summary>
        public double? MaxRatio
        {
            get
            {
                var ratios = new[] { LiveRatio, AfterRatio, FreqRatioCounted, Stage1Ratio }.Where(x => x.HasValue).Select(x => x!.Value).ToList();
                return ratios.Count == 0 ? (double?)null : ratios.Max();
            }
        }

        public double LiveBar => Bar(LiveRatio);
        public double AfterBar => Bar(AfterRatio);
        public double FreqBar => Bar(FreqRatio);
        public string LiveBarKind => BarKind(LiveRatio);
        public string AfterBarKind => BarKind(AfterRatio);
        /// <summary>
        /// An out-of-scope frequency over the limit is drawn as "near" rather than "over", matching
        /// the cap in FreqRatioCounted.
        /// </summary>
        public string FreqBarKind => OutOfScope && FreqRatio > 1 ? "near" : BarKind(FreqRatio);

        /// <summary>
        /// Scales a ratio onto the bar: negatives draw as 0 and anything above 1.5 draws full
        /// width; e.g. a ratio of 0.75 gives 0.75 / 1.5 x 56 = 28 px.
        /// </summary>
        private static double Bar(double? r) => r is null ? 0 : Math.Min(Math.Max(r.Value, 0), BarFullRatio) / BarFullRatio * BarPx;
        /// <summary>
        /// Above 1 is "over", above 0.9 up to 1 is "near", and 0.9 or below is "ok"; exactly 1.0
        /// still counts as "near".
        /// </summary>
        public static string BarKind(double? r) => r is null ? "none" : r.Value > 1 ? "over" : r.Value > 0.9 ? "near" : "ok";

        public FdvRow(string story, string label, string property, string system, StripInput input, StripResult r)
        {
            Story = story; Label = label; Input = input; Property = property; System = system; Result = r;
            Span = (input.SpanMm / 1000.0).ToString("0.00", IC);

            // Only a checked result has rows to show; the first live-load row feeds the live
            // columns and the first other row feeds the after-attachment columns, and any further
            // rows are not displayed.
            var live = r.Checked ? r.Rows.FirstOrDefault(x => DeflectionLimits.IsLiveRow(x.Row)) : null;
            var after = r.Checked ? r.Rows.FirstOrDefault(x => !DeflectionLimits.IsLiveRow(x.Row)) : null;
            if (live is not null)
            {
                DeltaLive = live.Deflection.ToString("0.0", IC);
                LimitLive = live.Limit.ToString("0.0", IC);
                // Deflection over limit, so 1 means the deflection sits exactly at its limit; e.g.
                // 12.0 / 16.0 gives 0.75.
                LiveRatio = live.Deflection / live.Limit;
            }
            if (after is not null)
            {
                DeltaAfter = after.Deflection.ToString("0.0", IC);
                LimitAfter = after.Limit.ToString("0.0", IC);
                AfterRatio = after.Deflection / after.Limit;
            }
            // Frequency columns stay as dashes when the result was not checked or the frequency
            // was not evaluated, and the ratios stay null.
            if (r.Checked && r.FrequencyStatus != FrequencyStatus.NotEvaluated)
            {
                DeltaIs = r.DeltaIs.ToString("0.00", IC);
                Frequency = r.Frequency.ToString("0.00", IC);
                FrequencyMin = r.FrequencyMinimum.ToString("0.0", IC);
                // Inverted relative to the deflection ratios: a frequency below its minimum pushes
                // the ratio above 1; e.g. a minimum of 8.0 over a frequency of 6.4 gives 1.25.
                FreqRatio = r.FrequencyMinimum / r.Frequency;
                FrequencyValue = r.Frequency;
                DeltaIsValue = r.DeltaIs;
                FrequencyMinValue = r.FrequencyMinimum;
            }
            // Set even when the frequency was not evaluated, so it depends only on the status.
            OutOfScope = r.FrequencyStatus == FrequencyStatus.OutOfScope
                      || r.FrequencyStatus == FrequencyStatus.OutOfScopeResidualLowFrequency;

            Verdict = VerdictText(r, live, after);
            // A passing strip whose frequency is out of scope or not evaluated is marked
            // "attention", not "pass"; the residual-low-frequency out-of-scope status is not
            // included here and can still read "pass".
            VerdictKind = !r.Checked ? "notChecked"
                        : !r.Passes ? "fail"
                        : r.FrequencyStatus is FrequencyStatus.OutOfScope or FrequencyStatus.NotEvaluated ? "attention"
                        : "pass";
        }

        /// <summary>A row built from its beams: it shows the governing beam's numbers.
        /// <see cref="SteelFormula"/> marks these rows.</summary>
        public FdvRow(string story, string label, string property, string system,
                      IReadOnlyList<FdvBeamRow> beams, string noBeamReason)
        {
            Story = story; Label = label; Property = property; System = system;
            Beams = beams; SteelFormula = true;

            // The governing beam: the most severe verdict first, then the worst ratio.
            var g = beams.Where(b => b.VerdictKind != "notChecked")
                         .OrderByDescending(b => FdvBeamRow.Severity(b.VerdictKind))
                         .ThenByDescending(b => b.MaxRatio ?? 0).FirstOrDefault();
            // No beam was checked: with no beams the caller's reason is shown, otherwise the first
            // beam's reason with its own "not checked" prefix removed so the prefix is not
            // repeated.
            if (g is null)
            { Verdict = "بررسی نشد: " + (beams.Count == 0 ? noBeamReason : beams[0].Verdict.Replace("بررسی نشد: ", "")); VerdictKind = "notChecked"; }
            else
            {
                Governing = g;
                // The checks to display: the governing beam's own.
                Span = g.Span; DeltaLive = g.Live; LimitLive = g.LiveLimit; LiveRatio = g.LiveRatio;
                DeltaAfter = g.Total; LimitAfter = g.TotalLimit; AfterRatio = g.TotalRatio;
                DeltaIs = g.DeltaIs; Frequency = g.Frequency; FrequencyMin = g.FrequencyMin;
                FreqRatio = g.FreqRatio; FrequencyValue = g.FrequencyValue; DeltaIsValue = g.DeltaIsValue;
                FrequencyMinValue = g.FrequencyMinValue; OutOfScope = g.OutOfScope;
                Stage1Ratio = g.Stage1Ratio;

                // Beams in the row that were not checked.
                int unChecked = beams.Count(b => b.VerdictKind == "notChecked");
                string 
                verdictKind = g.VerdictKind;
                
                var unCheckedSuffix = unChecked > 0 ? string.Format(CultureInfo.InvariantCulture, "؛ {0} تیر دیگر بررسی نشد", unChecked) : "";
                // A governing beam that passes does not make the row pass while other beams in it
                // went unchecked.
                if (verdictKind == "pass" && unChecked > 0) verdictKind = "attention";
                // The verdict names the governing beam and the beam count, then adds the beam's
                // own verdict and the unchecked-beam count.
                Verdict = "تیر " + g.Name + " (حاکم از " + beams.Count.ToString(CultureInfo.InvariantCulture) + " تیر): "
                        + g.Verdict + unCheckedSuffix;
                VerdictKind = verdictKind;
            }
        }

        /// <summary>The row's beams — null on a strip row.</summary>
        public IReadOnlyList<FdvBeamRow>? Beams { get; }

        /// <summary>The governing beam (<see cref="FdvRow(string, string, string, string, IReadOnlyList{FdvBeamRow}, string)"/>) — null when no beam was checked.</summary>
        public FdvBeamRow? Governing { get; }

        /// <summary>Set on rows built from beams.</summary>
        public bool SteelFormula { get; }

        // The governing beam's stage-1 ratio, when there is one.
        public double? Stage1Ratio { get; }

        /// <summary>A row that was not checked, with the reason.</summary>
        public FdvRow(string story, string label, string property, string system, string reason)
        {
            Story = story; Label = label; Property = property; System = system;
            Verdict = "بررسی نشد: " + reason;
            VerdictKind = "notChecked";
        }

        private static string VerdictText(StripResult r, RowResult? live, RowResult? after)
        {
            if (!r.Checked) return "بررسی نشد: " + ReasonText(r.Reason);

            var failed = new List<string>();
            if (live is not null && live.Status == RowStatus.Fails) failed.Add("خیز آنی بار زنده");
            if (after is not null && after.Status == RowStatus.Fails) failed.Add("خیز پس از اتصال");
            if (r.FrequencyStatus == FrequencyStatus.Fails) failed.Add("فرکانس");

            string text = failed.Count == 0 ? "قبول" : "مردود: " + string.Join("، ", failed);
            // The out-of-scope and not-evaluated notes replace a bare pass with a deflection-only
            // pass, so the frequency is not read as having passed.
            if (r.FrequencyStatus == FrequencyStatus.OutOfScope)
                text = (failed.Count == 0 ? "خیز قبول" : text) + "؛ فرکانس کم، ولی با تیغه تا سقف بند آن را شامل نمی\u200Cشود";
            if (r.FrequencyStatus == FrequencyStatus.NotEvaluated)
                text = (failed.Count == 0 ? "خیز قبول" : text) + "؛ فرکانس بررسی نشد: کاربری تعیین نشده";
            if (r.FrequencyGovernedBy is not null)
                text = text + "؛ فرکانس خط تیرچه از پانل " + r.FrequencyGovernedBy;
            return text;
        }

        /// <summary>
        /// Reasons without an entry here give an empty string, so the verdict ends right after its
        /// prefix.
        /// </summary>
        public static string ReasonText(NotCheckedReason reason) => reason switch
        {
            NotCheckedReason.SustainedLiveShareMissing => "سهم دائمی بار زنده تعیین نشده",
            NotCheckedReason.BottomReinforcementMissing => "آرماتور پایین تعیین نشده",
            NotCheckedReason.TopReinforcementMissing => "آرماتور بالای تکیه\u200Cگاه تعیین نشده",
            NotCheckedReason.OccupancyMissing => "کاربری تعیین نشده",
            NotCheckedReason.InvalidInput => "ورودی نامعتبر",
            NotCheckedReason.NegligibleBeamDeflection => "خیز تیر ناچیز است",
            _ => "",
        };
    }

    /// <summary>
    /// One panel as the plan draws it: the boundary polygon, the rays to its supports, and the band its
    /// check fell into.
    /// </summary>
    public sealed class PlanPanel
    {
        public FdvRow Row { get; }
        public double[] Xs { get; }
        public double[] Ys { get; }
        public IReadOnlyList<double[]> Supports { get; }
        public double[] Span { get; }
        public double? Ratio { get; }
        public string Band { get; }

        /// <summary>The ratio, or nothing.</summary>
        public string RatioText => Ratio is { } r ? r.ToString("0.00", CultureInfo.InvariantCulture) : "";

        /// <summary>
        /// The row must have its Panel set, or this throws.
        /// </summary>
        public PlanPanel(FdvRow row, double? ratio, double? bandRatio)
        {
            Row = row;
            Ratio = ratio;
            Band = BandOf(bandRatio);
            var panel = row.Panel!;
            Xs = panel.CornersX.ToArray();
            Ys = panel.CornersY.ToArray();
            Supports = panel.SupportSegments;
            Span = panel.SpanLine;
        }

        /// <summary>
        /// Bands are finer than the bar kinds: below 0.5 "low", below 0.9 "ok", up to 1.0 "near",
        /// up to 1.25 "over", and beyond that "far".
        /// </summary>
        public static string BandOf(double? r) =>
            r is null ? "none" : r.Value < 0.5 ? "low" : r.Value < 0.9 ? "ok" : r.Value <= 1.0 ? "near" : r.Value <= 1.25 ? "over" : "far";
    }

    /// <summary>
    /// One beam as the plan draws it: its axis chord and the band its check fell into.
    /// </summary>
    public sealed class PlanBeam
    {
        public FdvBeamRow Row { get; }
        public double X1 { get; }
        public double Y1 { get; }
        public double X2 { get; }
        public double Y2 { get; }
        public double? Ratio { get; }
        public string Band { get; }

        public PlanBeam(FdvBeamRow row, double? ratio)
        {
            Row = row;
            Ratio = ratio;
            Band = PlanPanel.BandOf(ratio);
            // The row must carry a mapping with a beam, or this throws.
            var b = row.Mapping!.Beam!;
            X1 = b.Xi; Y1 = b.Yi; X2 = b.Xj; Y2 = b.Yj;
        }
    }

    /// <summary>
    /// One point of the Δ<sub>is</sub>–f chart: the strip's Δ<sub>is</sub>, its frequency and its minimum frequency.
    /// </summary>
    public sealed class FdvChartPoint
    {
        public double DeltaIs { get; }
        public double F { get; }
        public double FMin { get; }
        public string Kind { get; }
        public string Label { get; }
        public bool Steel { get; }

        public FdvChartPoint(double deltaIs, double f, double fMin, string kind, string label, bool steel = false)
        {
            DeltaIs = deltaIs; F = f; FMin = fMin; Kind = kind; Label = label; Steel = steel;
        }
    }
}
