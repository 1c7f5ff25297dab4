/*
 * Wraps one stack result, or one storey of it, as a bindable grid row that turns the objects'
 * capacities, demands and trigger ratios into display text and a verdict. ForStorey builds a
 * storey row from a one-object stack; its two ticks live on the parent stack row, and it re-raises
 * every property whenever the parent raises any. A stack row's tick setters raise ConfirmedChanged
 * or DetailChanged for the owner, while SetDetailSilently changes the tick without them. Every
 * value is recomputed from Stack on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;
using LanleVan.OrthogonalAxialCheck.Evaluation;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// One grid row: a column stack, or one storey of it. Capacity is the smallest over the
    /// storeys, force the largest, and each ratio the largest single-storey ratio.
    /// </summary>
    public sealed class OacRow : INotifyPropertyChanged
    {
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;
        private const string Dash = "—";

        // A storey row follows its stack row's ticks.
        private readonly OacRow _parent;
        private bool _confirmed;
        private bool _detail;

        public OacRow(StackResult stack, bool confirmed, bool? detail, OacUnits units, bool isEd5)
            : this(stack, confirmed, detail, units, isEd5, null) { }

        private OacRow(StackResult stack, bool confirmed, bool? detail, OacUnits units, bool isEd5, OacRow parent)
        {
            Stack = stack ?? throw new ArgumentNullException(nameof(stack));
            Units = units ?? OacUnits.Default;
            IsEd5 = isEd5;
            // _confirmed and _parent are set before the detail default below, because IsRequired
            // reads IsConfirmed through them.
            _confirmed = confirmed;
            _parent = parent;
            // With nothing saved, the required columns are the ones detailed.
            _detail = detail ?? IsRequired;
            // An empty property name tells bindings that every property may have changed, so a
            // storey row redraws its ticks and verdict when its stack row changes.
            if (parent != null) parent.PropertyChanged += (s, e) => Raise(string.Empty);
        }

        /// <summary>The row of one storey of a stack; its ticks are the stack's.</summary>
        public static OacRow ForStorey(OacRow row, ObjectResult o)
            => new OacRow(new StackResult(row.Label, new[] { o }), row.IsConfirmed, row.DetailInReport, row.Units, row.IsEd5, row)
            { _storey = o.Column.Story ?? "" };

        /// <summary>
        /// Set only on storey rows, through ForStorey's initialiser, and never null there; on a
        /// stack row it stays null, so StoreyOrCount shows a storey count instead.
        /// </summary>
        private string _storey;

        public StackResult Stack { get; }
        public OacUnits Units { get; }
        public bool IsEd5 { get; }
        public string Label => Stack.Label;

        /// <summary>The engineer's «در تقاطع» tick.</summary>
        public bool IsConfirmed
        {
            get => _parent?.IsConfirmed ?? _confirmed;
            set
            {
                // A storey row has no tick of its own: the write goes to the stack row, which
                // raises the events once, and the storey row hears of it through the handler added
                // in the constructor.
                if (_parent != null) { _parent.IsConfirmed = value; return; }
                // An unchanged value returns early, so no event fires for a set that changes
                // nothing.
                if (_confirmed == value) return;
                _confirmed = value;
                ConfirmedChanged?.Invoke(this, EventArgs.Empty);
                // The empty name is needed because the tick also changes IsRequired, VerdictKind
                // and VerdictText.
                Raise(string.Empty);
            }
        }

        /// <summary>The «گزارش جزئیات» tick.</summary>
        public bool DetailInReport
        {
            get => _parent?.DetailInReport ?? _detail;
            set
            {
                if (_parent != null) { _parent.DetailInReport = value; return; }
                if (_detail == value) return;
                _detail = value;
                DetailChanged?.Invoke(this, EventArgs.Empty);
                Raise(nameof(DetailInReport));
            }
        }

        /// <summary>Sets the detail tick without telling the owner, which saves the list itself.</summary>
        public void SetDetailSilently(bool value)
        {
            if (_parent != null) { _parent.SetDetailSilently(value); return; }
            if (_detail == value) return;
            _detail = value;
            // DetailChanged is not raised here, so the owner is not told; the grid still
            // refreshes.
            Raise(nameof(DetailInReport));
        }

        public event EventHandler ConfirmedChanged;
        public event EventHandler DetailChanged;

        public Verdict StackVerdict => Stack.Verdict;
        public bool IsRequired => IsConfirmed && StackVerdict == Verdict.Required;
        /// <summary>True when some end of a column of the stack meets lateral members along both axes.</summary>
        public bool IsProposed => Stack.Objects.Any(o => o.Column.Proposal?.IsProposed == true);

        /// <summary>The stack's largest ratio; NaN when the stack was not checked.</summary>
        public double MaxRatio => StackVerdict == Verdict.NotChecked ? double.NaN : Stack.MaxRatio;
        /// <summary>Within 1 % of the 0.20 limit, where rounding could change the verdict.</summary>
        public bool IsMargin => !double.IsNaN(MaxRatio) && Math.Abs(MaxRatio - TriggerResult.Limit) < 0.01 * TriggerResult.Limit;

        /// <summary>
        /// An unticked row reads as not required whatever the stack's verdict: a stack with verdict
        /// Required but no tick gives "notRequired".
        /// </summary>
        public string VerdictKind => !IsConfirmed ? "notRequired"
            : StackVerdict == Verdict.Required ? "required"
            : StackVerdict == Verdict.NotRequired ? "notRequired" : "notChecked";

        public string VerdictText => !IsConfirmed ? "الزامی نیست (در تقاطع نیست)"
            : StackVerdict == Verdict.Required ? "الزامی"
            : StackVerdict == Verdict.NotRequired ? "الزامی نیست"
            : "بررسی نشد: " + NotCheckedReason();

        private string NotCheckedReason()
        {
            // The reason comes from the first not-checked object: its capacity message when
            // capacity was not computed, otherwise the axis whose demand is missing, X tested
            // first.
            var o = Stack.Objects.FirstOrDefault(x => x.Trigger.Verdict == Verdict.NotChecked);
            if (o == null) return "ستونی خوانده نشد";
            if (!o.Capacity.IsComputed) return o.Capacity.NotComputed;
            return "نیروی زلزله امتداد " + (o.X == null ? "X" : "Y") + " خوانده نشد";
        }

        /// <summary>
        /// On a stack row this counts distinct storey names: objects on storeys 1, 2 and 2 give
        /// "2".
        /// </summary>
        public string StoreyOrCount => _storey ?? Stack.Objects.Select(o => o.Column.Story).Distinct().Count().ToString(IC);
        public string Sections => string.Join(", ", Stack.Objects.Select(o => o.Column.SectionName).Distinct());

        /// <summary>
        /// Objects whose capacity was not computed are left out; the smallest of the rest is shown,
        /// or a dash when none remain.
        /// </summary>
        private IEnumerable<AxialCapacity> Computed => Stack.Objects.Select(o => o.Capacity).Where(c => c.IsComputed);
        public string PhiPnc => Computed.Any() ? Units.ForceText(Computed.Min(c => c.PhiPncN)) : Dash;
        public string PhiPnt => Computed.Any() ? Units.ForceText(Computed.Min(c => c.PhiPntN)) : Dash;
        public string DemandX => Force(o => o.X);
        public string DemandY => Force(o => o.Y);

        private string Force(Func<ObjectResult, DirectionalDemand> pick)
        {
            // Missing demands are skipped and the largest magnitude is shown; with none, a dash.
            var d = Stack.Objects.Select(pick).Where(x => x != null).ToList();
            return d.Count == 0 ? Dash : Units.ForceText(d.Max(x => x.MagnitudeN));
        }

        public double RatioXcValue => Largest(t => t.RatioXc);
        public double RatioXtValue => Largest(t => t.RatioXt);
        public double RatioYcValue => Largest(t => t.RatioYc);
        public double RatioYtValue => Largest(t => t.RatioYt);
        public string RatioXc => Ratio(RatioXcValue);
        public string RatioXt => Ratio(RatioXtValue);
        public string RatioYc => Ratio(RatioYcValue);
        public string RatioYt => Ratio(RatioYtValue);

        private double Largest(Func<TriggerResult, double> pick)
        {
            // NaN ratios are dropped: 0.12, NaN and 0.18 give 0.18; when every ratio is NaN the
            // result is NaN, which Ratio shows as a dash.
            var v = Stack.Objects.Select(o => pick(o.Trigger)).Where(x => !double.IsNaN(x)).ToList();
            return v.Count == 0 ? double.NaN : v.Max();
        }

        /// <summary>
        /// Three decimals in the invariant culture: 0.1834 shows as "0.183".
        /// </summary>
        private static string Ratio(double v) => double.IsNaN(v) ? Dash : v.ToString("0.000", IC);

        /// <summary>The case of the largest ratio, and the storey it is on.</summary>
        public string GoverningCaseCell => Governing()?.Case ?? Dash;
        public string GoverningStoryCell => Governing()?.Story ?? Dash;

        private (string Case, string Story)? Governing()
        {
            (string, string)? best = null;
            // Each object gives one ratio per axis, the larger of compression and tension. X at
            // 0.15 and NaN gives 0.15 and Y at 0.21 and 0.19 gives 0.21, so Y governs with its
            // demand's case and the object's storey. An axis whose two ratios are both NaN comes
            // out as negative infinity and never beats top. The strict comparison keeps the first
            // of equal ratios, and with no axis found the cells show a dash.
            double top = double.NegativeInfinity;
            foreach (var o in Stack.Objects)
                foreach (var (ratio, demand) in new[] { (Math.Max(Nan0(o.Trigger.RatioXc), Nan0(o.Trigger.RatioXt)), o.X),
                                                        (Math.Max(Nan0(o.Trigger.RatioYc), Nan0(o.Trigger.RatioYt)), o.Y) })
                    if (demand != null && !double.IsNaN(ratio) && ratio > top) { top = ratio; best = (demand.GoverningCase, o.Column.Story); }
            return best;
        }

        // NaN sorts below every ratio so the other sense can govern.
        private static double Nan0(double v) => double.IsNaN(v) ? double.NegativeInfinity : v;

        public event PropertyChangedEventHandler PropertyChanged;
        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
