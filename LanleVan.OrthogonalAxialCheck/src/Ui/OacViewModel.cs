/*
 * Holds the settings and results of a column axial-ratio check window, saves each setting to an
 * IOacProjectStore under a "V5_OAC_" key, and turns a loaded HarvestResult into grid rows,
 * per-floor rows, chart bars, notices and a status badge. The constructor reads the saved settings
 * and calls Rebuild. Load supplies the harvest, builds the case ticks and rebuilds. Rebuild
 * re-evaluates every column and refills the row collections, then RefreshSummary rebuilds notices,
 * bars and badge, may record a verdict, and raises a change for all properties. Settings that only
 * affect notices and badge call RefreshSummary alone, while rho values and case ticks re-evaluate
 * through Rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Evaluation;
using LanleVan.OrthogonalAxialCheck.Harvest;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// Provides the state and logic that the WPF window (OacBody) binds to.
    /// No WPF dependencies; uses standard INotifyPropertyChanged.
    /// </summary>
    public sealed class OacViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every number shown or stored is formatted with this culture, so the decimal separator
        /// does not follow the machine's regional settings.
        /// </summary>
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        public const string SpectralLabel = "طیفی: علامت نامعلوم";
        public const string PerStoreyLabel = "طبقه به طبقه";
        public const string PerStoreyTip =
            "هر ستون در هر طبقه جداگانه سنجیده می\u200Cشود: نمودار نسبت هر طبقه را نشان می\u200Cدهد و گروه ایتبس فقط طبقاتی را می\u200Cگیرد که در همان طبقه الزامی شده\u200Cاند";
        public const string AllDetailTip = "همه ستون\u200Cها را برای گزارش جزئیات علامت بزنید یا علامت همه را بردارید";

        /// <summary>
        /// Order matters: Ed4IrregularityNames pairs indexes 0 to 3 with the four ED4 flags, and
        /// index 4 with _nonParallel.
        /// </summary>
        public static readonly string[] Ed4Names = { "نامنظمی هندسی",
                                                 "نامنظمی پیچشی",
                                                 "نامنظمی در دیافراگم",
                                                 "نامنظمی خارج از صفحه",
                                                 "سیستم\u200Cهای غیر موازی" };

        /// <summary>
        /// Every setting change is written here straight away, so the window reopens with the last
        /// choices.
        /// </summary>
        private readonly IOacProjectStore _store;
        /// <summary>
        /// Null until Load is called; many properties test it to tell "no model yet" apart from
        /// "model with no results".
        /// </summary>
        private HarvestResult _harvest;

        // ---- parameters ----
        private bool _nonParallel;
        private bool _cantilever;
        private bool _showChart;
        // طبقه به طبقه: each column is judged on its own floor
        private bool _perStorey;
        /// <summary>
        /// Read from the store only when the edition is ED4; under ED5 they stay false and
        /// WholeBuilding ignores them.
        /// </summary>
        private bool _ed4Geometric, _ed4Torsional, _ed4Diaphragm, _ed4OutOfPlane;
        /// <summary>
        /// Start from the resolved RhoXValue/RhoYValue; the RhoX/RhoY setters change only these
        /// copies, so the source texts can tell edited values from resolved ones.
        /// </summary>
        private double _rhoX;
        private double _rhoY;
        /// <summary>
        /// Names of load cases the engineer unticked. The same set is read by evaluation, the case
        /// ticks, the case lists and the notices, and is changed in place by OnCaseTicked.
        /// </summary>
        private readonly HashSet<string> _excluded;
        private OacUnits _units;

        // ---- results (refreshed by Rebuild) ----
        public ObservableCollection<OacCaseChoice> CaseChoicesX { get; } = new ObservableCollection<OacCaseChoice>();
        public ObservableCollection<OacCaseChoice> CaseChoicesY { get; } = new ObservableCollection<OacCaseChoice>();
        public ObservableCollection<OacRow> StoreyRows { get; } = new ObservableCollection<OacRow>();
        /// <summary>
        /// Built only in per-storey mode; otherwise Empty.
        /// </summary>
        public OacStoreyMap StoreyMap { get; private set; } = OacStoreyMap.Empty;
        public ObservableCollection<OacRow> Rows { get; } = new ObservableCollection<OacRow>();
        public ObservableCollection<OacNotice> Notices { get; } = new ObservableCollection<OacNotice>();
        public ObservableCollection<OacBar> Bars { get; } = new ObservableCollection<OacBar>();

        /// <summary>Whether the fifth edition (ED5) or the fourth (ED4) applies. Set at construction.</summary>
        public bool IsEd5 { get; }
        public bool IsEd4 { get => !IsEd5; }

        /// <summary>Edition digit for display strings, e.g. "۵" or "۴".</summary>
        public string EditionDigit { get => IsEd5 ? "۵" : "۴"; }

        /// <summary>
        /// The store must not be null. The rho values are resolved before being copied into
        /// _rhoX/_rhoY, and Rebuild runs last because it reads every field; with no harvest yet it
        /// yields only notices and the "noModel" state.
        /// </summary>
        public OacViewModel(IOacProjectStore store, bool isEd5)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
            IsEd5 = isEd5;

            if (isEd5)
            {
                RhoXValue = RhoValue.Resolve(store, "PhroXCbx");
                RhoYValue = RhoValue.Resolve(store, "PhroYCbx");
                TorsionLevel = TorsionalLevel.Read(store);
            }
            else
            {
                RhoXValue = RhoValue.ResolveEd4(store, "PhroXCbx");
                RhoYValue = RhoValue.ResolveEd4(store, "PhroYCbx");
                // Only the exact text "1" counts as on; a missing or any other value reads as off.
                _ed4Geometric = store.Read("V5_OAC_Ed4Geometric") == "1";
                _ed4Torsional = store.Read("V5_OAC_Ed4Torsional") == "1";
                _ed4Diaphragm = store.Read("V5_OAC_Ed4Diaphragm") == "1";
                _ed4OutOfPlane = store.Read("V5_OAC_Ed4OutOfPlane") == "1";
            }

            _rhoX = RhoXValue.Value;
            _rhoY = RhoYValue.Value;
            _nonParallel = store.Read("V5_OAC_NonParallel") == "1";
            _cantilever = store.Read("V5_OAC_CantileverColumns") == "1";
            _units = OacUnits.FromKey(store.Read("V5_OAC_Units"));
            _perStorey = store.Read("V5_OAC_PerStorey") == "1";
            _excluded = ExcludedCases.Read(store);
            Rebuild();
        }

        // ---- units ----
        public OacUnits Units
        {
            get => _units;
            set
            {
                // Null is ignored, and so is the same instance, checked by reference. Rebuild runs
                // without recompute, so a unit change refreshes the display but does not record a
                // verdict.
                if (value == null || ReferenceEquals(value, _units)) return;
                _units = value;
                _store.Write("V5_OAC_Units", value.Key);
                Rebuild();
                Raise(nameof(Units)); Raise(nameof(UnitIndex)); Raise(nameof(UnitsHint));
                Raise(nameof(CapacityTip)); Raise(nameof(DemandTip));
            }
        }
        public int UnitIndex
        {
            // Returns -1 when the current units are not found in OacUnits.All.
            get => OacUnits.All.ToList().IndexOf(_units);
            // Indexes outside the list are ignored and leave the units unchanged.
            set { if (value >= 0 && value < OacUnits.All.Count) Units = OacUnits.All[value]; }
        }
        public System.Collections.Generic.IReadOnlyList<string> UnitChoices { get; } =
            OacUnits.All.Select(u => u.Name).ToList();
        public string UnitsHint
        {
            get => "همه ستون\u200Cها «در تقاطع» علامت دارند؛ تیک ستونی را بردارید که در محل تقاطع دو یا چند سیستم مقاوم لرزه\u200Cای نیست. نیروها به "
                + _units.ForceWord + "؛ ظرفیت و نیروی هر ردیف کمترین و بیشترین مقدار در طبقات آن ستون و هر نسبت بیشینه یک طبقه است.";
        }
        public string CapacityTip => "کمترین ظرفیت طراحی در طبقات این ستون، به "
            + _units.ForceWord + "؛ نسبت هر طبقه با ظرفیت همان طبقه محاسبه می\u200Cشود";
        public string DemandTip => "بیشترین نیروی محوری زلزله در طبقات این ستون، به "
            + _units.ForceWord + " (با ضریب نامعینی)؛ نسبت هر طبقه با نیروی همان طبقه محاسبه می\u200Cشود";

        // ---- computed display properties ----
        public string Title => "کنترل ضابطه 20 درصد ظرفیت محوری ستون برای الزامی شدن 100-30";
        public string Subtitle => "برای ستون\u200Cهایی که در محل تقاطع دو یا چند سیستم مقاوم لرزه\u200Cای قرار دارند، نیروی محوری زلزله هر امتداد با ظرفیت محوری فشاری و کششی ستون مقایسه می\u200Cشود";
        /// <summary>
        /// Only the file name, without its folder; ModelFile keeps the full path.
        /// </summary>
        public string ModelName => _harvest == null ? "" : Path.GetFileName(_harvest.ModelFile);
        public string ModelFile => _harvest == null ? "" : _harvest.ModelFile;

        public RhoValue RhoXValue { get; }
        public RhoValue RhoYValue { get; }
        public int? TorsionLevel { get; }

        public string TorsionText => TorsionalLevel.Text(TorsionLevel);
        public string CasesX => Cases(CaseDirection.X);
        public string CasesY => Cases(CaseDirection.Y);

        // The ticks replace the text list: one tick per case the engine uses in that direction.
        public bool HasCaseChoicesX => CaseChoicesX.Count > 0;
        public bool HasCaseChoicesY => CaseChoicesY.Count > 0;
        // Shown when a model is loaded but no case could be offered as a tick.
        public bool CasesXAsText => _harvest != null && !HasCaseChoicesX;
        public bool CasesYAsText => _harvest != null && !HasCaseChoicesY;

        public bool HasExcludedCases => ExcludedCaseNames.Count > 0;
        public IReadOnlyList<string> ExcludedCaseNames
        {
            get
            {
                if (_harvest == null) return Array.Empty<string>();
                // For each direction, the cases the engine would use with nothing excluded minus
                // those it uses with the exclusions applied. For example, X using {EX, EXN} with
                // EXN excluded yields EXN. The X and Y results are joined one after the other.
                return new[] { CaseDirection.X, CaseDirection.Y }.SelectMany(d =>
                    CaseSelection.Used(_harvest.Cases, d)
                        .Except(CaseSelection.Used(_harvest.Cases, d, _excluded))
                        .Select(c => c.Name)).ToList();
            }
        }

        /// <summary>True when the direction's forces are read from a spectral case.</summary>
        public bool IsSpectralX => _harvest != null && CaseSelection.IsSpectral(_harvest.Cases, CaseDirection.X);
        public bool IsSpectralY => _harvest != null && CaseSelection.IsSpectral(_harvest.Cases, CaseDirection.Y);
        public bool HasOtherCases => OtherCases.Length > 0;
        public string OtherCases
        {
            get
            {
                if (_harvest == null) return "";
                // Cases whose direction did not read or that were not analysed, when they are static
                // or when not both directions have a static case.
                var extra = _harvest.Cases.Where(c =>
                    c.Direction == CaseDirection.Unknown || !c.Finished)
                    .Where(c => c.Source == CaseSource.Static || !(HasStatic(CaseDirection.X) && HasStatic(CaseDirection.Y)));
                return string.Join(", ", extra.Select(c => c.Name));
            }
        }
        /// <summary>
        /// Counts only finished static cases, so a static case that was not analysed does not make
        /// its direction covered.
        /// </summary>
        private bool HasStatic(CaseDirection d) => _harvest != null &&
            _harvest.Cases.Any(c => c.Finished && c.Source == CaseSource.Static && c.Direction == d);

        /// <summary>
        /// Zero, negative, NaN and unchanged values are ignored. A change re-evaluates every column
        /// and records a verdict, but the value is not written to the store here.
        /// </summary>
        public double RhoX { get => _rhoX; set { if (value > 0 && value != _rhoX) { _rhoX = value; Rebuild(recompute: true); } } }
        public double RhoY { get => _rhoY; set { if (value > 0 && value != _rhoY) { _rhoY = value; Rebuild(recompute: true); } } }

        /// <summary>
        /// Exact equality: typing the resolved value back in shows its original source text again.
        /// </summary>
        public string RhoXSourceText => _rhoX == RhoXValue.Value ? RhoXValue.SourceText : "ویرایش شده در این پنجره";
        public string RhoYSourceText => _rhoY == RhoYValue.Value ? RhoYValue.SourceText : "ویرایش شده در این پنجره";
        /// <summary>
        /// True only while a direction whose resolved value needs input still holds that value
        /// unchanged; editing it clears the flag for that direction.
        /// </summary>
        public bool RhoNeedsInput => (RhoXValue.NeedsInput && _rhoX == RhoXValue.Value)
                                     || (RhoYValue.NeedsInput && _rhoY == RhoYValue.Value);

        public bool NonParallel
        {
            get => _nonParallel;
            // Only notices and badge depend on this flag, so RefreshSummary is enough and the
            // columns are not re-evaluated.
            set { if (_nonParallel != value) { _nonParallel = value; _store.Write("V5_OAC_NonParallel", value ? "1" : "0"); RefreshSummary(); } }
        }
        public bool CantileverColumns
        {
            get => _cantilever;
            set { if (_cantilever != value) { _cantilever = value; _store.Write("V5_OAC_CantileverColumns", value ? "1" : "0"); RefreshSummary(); } }
        }
        public bool Ed4Geometric
        { get => _ed4Geometric; set => SetEd4(ref _ed4Geometric, value, "V5_OAC_Ed4Geometric"); }
        public bool Ed4Torsional
        { get => _ed4Torsional; set => SetEd4(ref _ed4Torsional, value, "V5_OAC_Ed4Torsional"); }
        public bool Ed4Diaphragm
        { get => _ed4Diaphragm; set => SetEd4(ref _ed4Diaphragm, value, "V5_OAC_Ed4Diaphragm"); }
        public bool Ed4OutOfPlane
        { get => _ed4OutOfPlane; set => SetEd4(ref _ed4OutOfPlane, value, "V5_OAC_Ed4OutOfPlane"); }

        /// <summary>
        /// Shared by the four ED4 setters: ignores unchanged values, saves "1" or "0" under the
        /// given key, and refreshes notices and badge.
        /// </summary>
        private void SetEd4(ref bool field, bool value, string key)
        {
            if (field == value) return;
            field = value;
            _store.Write(key, value ? "1" : "0");
            RefreshSummary();
        }

        /// <summary>Names of the ticked ED4 irregularities, used in the whole-building notice.</summary>
        public System.Collections.Generic.IReadOnlyList<string> Ed4IrregularityNames => new[]
        {
            (_ed4Geometric, Ed4Names[0]), (_ed4Torsional, Ed4Names[1]), (_ed4Diaphragm, Ed4Names[2]),
            (_ed4OutOfPlane, Ed4Names[3]), (_nonParallel, Ed4Names[4])
        }.Where(p => p.Item1).Select(p => p.Item2).ToList();

        /// <summary>When on, every column is checked on its own floor: the grid shows one row per column per floor, and an ETABS
        /// group takes only the floors of required columns that are not judged not required on that floor.</summary>
        public bool PerStorey
        {
            get => _perStorey;
            // StoreyRows are always filled by Rebuild, so switching modes needs no re-evaluation:
            // RefreshSummary rebuilds StoreyMap and the notices, and GridRows is raised because it
            // now returns the other collection.
            set
            {
                if (_perStorey == value) return;
                _perStorey = value;
                _store.Write("V5_OAC_PerStorey", value ? "1" : "0");
                RefreshSummary();
                Raise(nameof(GridRows));
                Raise(nameof(PerStorey));
            }
        }

        /// <summary>What the grid binds to: one row per stack, or one row per stack-storey.</summary>
        public IEnumerable<OacRow> GridRows => _perStorey ? StoreyRows : Rows;

        /// <summary>
        /// The bar chart shows one bar per column, so it is hidden when the grid lists columns
        /// floor by floor.
        /// </summary>
        public bool BarChartVisible => !_perStorey;
        public bool StoreyGridVisible => _perStorey;
        /// <summary>
        /// ED5 counts a torsion level of 1 or more (a missing level counts as 0), non-parallel
        /// systems or cantilever columns. ED4 counts any ticked irregularity or non-parallel
        /// systems and ignores the cantilever flag.
        /// </summary>
        public bool WholeBuilding { get => IsEd5
                ? (TorsionLevel ?? 0) >= 1 || _nonParallel || _cantilever
                : _ed4Geometric || _ed4Torsional || _ed4Diaphragm || _ed4OutOfPlane || _nonParallel; }
        /// <summary>
        /// GridVisible and ChartVisible both require at least one row, so with no results neither
        /// the grid nor the chart is shown.
        /// </summary>
        public bool HasRows => Rows.Count > 0;
        public bool ShowChart
        {
            get => _showChart;
            // Has no equality check: every set raises all four visibility properties, since
            // ShowTable, GridVisible and ChartVisible are derived from this field.
            set { _showChart = value; Raise(nameof(ShowChart)); Raise(nameof(ShowTable)); Raise(nameof(GridVisible)); Raise(nameof(ChartVisible)); }
        }
        public bool ShowTable { get => !_showChart; set => ShowChart = !value; }
        public bool GridVisible => HasRows && !_showChart;
        public bool ChartVisible => HasRows && _showChart;
        public int StackCount => Rows.Count;
        /// <summary>
        /// These counts read the current Rows each time they are asked for; only RequiredCount,
        /// DetailCount and the badge limit themselves to rows the engineer has ticked.
        /// </summary>
        public int CheckedCount => Rows.Count(r => r.StackVerdict != Engine.Verdict.NotChecked);
        public int ConfirmedCount => Rows.Count(r => r.IsConfirmed);
        public int RequiredCount => Rows.Count(r => r.IsConfirmed && r.StackVerdict == Engine.Verdict.Required);
        public int MarginCount => Rows.Count(r => r.IsMargin);
        public int DetailCount => Rows.Count(r => r.IsConfirmed && r.DetailInReport);
        /// <summary>
        /// Tri-state over ticked rows only: false when none are detailed (also when no row is
        /// ticked), true when all are, null when mixed. With 5 ticked rows and 2 detailed it
        /// returns null.
        /// </summary>
        public bool? AllDetail
        {
            get
            {
                var confirmed = Rows.Where(r => r.IsConfirmed).ToList();
                int n = confirmed.Count(r => r.DetailInReport);
                return n == 0 ? false : (n == confirmed.Count ? true : (bool?)null);
            }
            set
            {
                // Null, as from a three-state checkbox click, is ignored. Every row is set, ticked
                // or not, without firing DetailChanged, and the list is saved once instead of once
                // per row.
                if (value == null || Rows.Count == 0) return;
                foreach (var r in Rows) r.SetDetailSilently(value == true);
                DetailStacks.Write(_store, Rows.Where(r => r.DetailInReport).Select(r => r.Label));
                Raise(nameof(DetailCount)); Raise(nameof(AllDetail));
            }
        }
        /// <summary>
        /// Uses IsRequired, not the ticked-and-required test behind RequiredCount.
        /// </summary>
        public bool HasRequired => Rows.Any(r => r.IsRequired);

        /// <summary>
        /// Distinct ETABS object names of the columns of every required stack.
        /// Per storey, unless the whole building is required, floors judged not required are left out.
        /// </summary>
        public IReadOnlyList<string> RequiredObjectNames => Rows.Where(r => r.IsRequired)
            .SelectMany(r => r.Stack.Objects.Where(o => !_perStorey || WholeBuilding || o.Trigger.Verdict != Engine.Verdict.NotRequired)
                .Select(o => o.Column.Name))
            .Distinct(StringComparer.Ordinal).ToList();
        /// <summary>
        /// Rows without a ratio hold NaN and are skipped. DefaultIfEmpty gives NaN when nothing is
        /// left, which shows as a dash. Ratios 0.153, NaN and 0.2417 give "0.242".
        /// </summary>
        public string LargestRatio
        {
            get
            {
                // Rows without a ratio carry NaN and are skipped
                double m = Rows.Where(r => !double.IsNaN(r.MaxRatio)).Select(r => r.MaxRatio).DefaultIfEmpty(double.NaN).Max();
                return !double.IsNaN(m) ? m.ToString("0.000", IC) : "—";
            }
        }

        // ---- requests to the caller ----
        public event EventHandler RecomputeRequested;
        /// <summary>
        /// These only raise events for the hosting code; nothing happens when no handler is
        /// attached.
        /// </summary>
        public void RequestRecompute() => RecomputeRequested?.Invoke(this, EventArgs.Empty);
        public event EventHandler ReportRequested;
        public void RequestReport() => ReportRequested?.Invoke(this, EventArgs.Empty);
        public event EventHandler WordReportRequested;
        public void RequestWordReport() => WordReportRequested?.Invoke(this, EventArgs.Empty);
        public event EventHandler GroupRequested;
        public void RequestGroup() => GroupRequested?.Invoke(this, EventArgs.Empty);

        // ---- state ----
        public string State { get; private set; } = "noModel";
        public string BadgeKind { get; private set; } = "neutral";
        public string BadgeText { get; private set; } = "";

        /// <summary>
        /// Case choices are built before Rebuild so the ticks match the exclusions the evaluation
        /// uses. Rebuild runs with recompute, so under ED5 a verdict is recorded for the new model.
        /// A null harvest clears everything back to the no-model state.
        /// </summary>
        public void Load(HarvestResult harvest)
        {
            _harvest = harvest;
            BuildCaseChoices();
            Rebuild(recompute: true);
        }

        /// <summary>One tick per earthquake case the engine would use in each direction; cases the
        /// engineer excluded start unticked.</summary>
        private void BuildCaseChoices()
        {
            CaseChoicesX.Clear();
            CaseChoicesY.Clear();
            if (_harvest != null)
            {
                foreach (var (direction, list) in new[] { (CaseDirection.X, CaseChoicesX),
                                                         (CaseDirection.Y, CaseChoicesY) })
                {
                    // The cases still used after the exclusions are applied; a tick starts on
                    // exactly when its case is in this list, and every case the engine would use
                    // gets a tick.
                    var governing = CaseSelection.Used(_harvest.Cases, direction, _excluded);
                    foreach (var c in CaseSelection.Used(_harvest.Cases, direction))
                        list.Add(new OacCaseChoice(c.Name, direction, governing.Contains(c), OnCaseTicked));
                    LockLast(list);
                }
            }
            Raise(nameof(HasCaseChoicesX)); Raise(nameof(HasCaseChoicesY));
        }

        /// <summary>Keeps the last ticked case from being unticked, so at least one stays checked.</summary>
        private static void LockLast(IList<OacCaseChoice> list)
        {
            // With three ticked cases each can be unticked; with one, only that one is locked,
            // while unticked cases stay free to be ticked. With none ticked every tick stays free.
            int ticked = list.Count(c => c.Ticked);
            foreach (var c in list) c.CanUntick = !c.Ticked || ticked > 1;
        }

        /// <summary>Saves a case's tick and recomputes.</summary>
        private void OnCaseTicked(OacCaseChoice c)
        {
            // Called back by the choice after its tick changes: updates and saves the exclusion
            // set, relocks only that direction's list, then re-evaluates with the new set.
            if (c.Ticked) _excluded.Remove(c.Name); else _excluded.Add(c.Name);
            ExcludedCases.Write(_store, _excluded);
            LockLast(c.Direction == CaseDirection.X ? CaseChoicesX : CaseChoicesY);
            Rebuild(recompute: true);
        }

        private void Rebuild(bool recompute = false)
        {
            // Handlers are removed before the rows are dropped so discarded rows cannot call back
            // and save labels for the old results.
            foreach (var row in Rows) { row.ConfirmedChanged -= OnConfirmed; row.DetailChanged -= OnDetail; }
            Rows.Clear();
            Bars.Clear();
            StoreyRows.Clear();

            if (_harvest != null)
            {
                // A null detail list means nothing was saved yet; each row then gets null and
                // picks its own default.
                var untick = UntickedStacks.Read(_store);
                var detail = DetailStacks.Read(_store);
                var results = ColumnEvaluation.Evaluate(_harvest, _rhoX, _rhoY, null, _excluded);
                // NaturalKey pads every run of digits to ten places before an ordinal sort, so
                // "C2" becomes "C0000000002" and sorts before "C10" ("C0000000010").
                foreach (var s in results.OrderBy(s => NaturalKey(s.Label), System.StringComparer.Ordinal))
                {
                    var row = new OacRow(s, !untick.Contains(s.Label),
                        detail == null ? (bool?)null : detail.Contains(s.Label), _units, IsEd5);
                    row.ConfirmedChanged += OnConfirmed;
                    row.DetailChanged += OnDetail;
                    Rows.Add(row);
                    // The column's own floors in storey order, so Order shows the column's floors in sequence.
                    var order = OacStoreyMap.StoreyOrder(s.Objects).ToList();
                    // Objects are ordered by their floor's place in StoreyOrder, with a missing
                    // floor looked up as ""; ThenBy on the original index keeps objects on the
                    // same or an unlisted floor in their original order. An unlisted floor gets
                    // index -1 and comes first.
                    foreach (var o in s.Objects.Select((o, i) => (o, i))
                                               .OrderBy(p => order.IndexOf(p.o.Column.Story ?? ""))
                                               .ThenBy(p => p.i).Select(p => p.o))
                        StoreyRows.Add(OacRow.ForStorey(row, o));   // this column's own floors
                }
            }
            // The recompute flag decides whether RefreshSummary records a verdict.
            RefreshSummary(recompute);
            Raise(nameof(GridRows));
        }

        /// <summary>
        /// Saves which stacks the engineer unticked and refreshes the summary.
        /// </summary>
        private void OnConfirmed(object sender, EventArgs e)
        {
            // Saved labels of stacks that are not rows of this model keep their state.
            var rowLabels = new HashSet<string>(Rows.Select(r => r.Label), System.StringComparer.Ordinal);
            // Keeps saved labels that are not rows of this model and adds every current unticked
            // row. With {A, Z} saved and rows A (ticked) and B (unticked), the new list is {Z, B}.
            UntickedStacks.Write(_store, UntickedStacks.Read(_store).Where(l => !rowLabels.Contains(l))
                .Concat(Rows.Where(r => !r.IsConfirmed).Select(r => r.Label)));
            // With no saved detail list, the changed row takes the default: detailed when required.
            if (DetailStacks.Read(_store) == null && sender is OacRow fresh) fresh.SetDetailSilently(fresh.IsRequired);
            // Reticking a column changes the counts, the bars and the badge, so the summary is
            // rebuilt each time.
            RefreshSummary();
        }

        /// <summary>
        /// Rewrites the whole list from all rows. Once it has been saved, the list is no longer
        /// null, so OnConfirmed stops applying its default.
        /// </summary>
        private void OnDetail(object sender, EventArgs e)
        {
            DetailStacks.Write(_store, Rows.Where(r => r.DetailInReport).Select(r => r.Label));
            Raise(nameof(DetailCount)); Raise(nameof(AllDetail));
        }

        private void RefreshSummary(bool record = true)
        {
            // Bars are rebuilt here, not only in Rebuild, because each bar carries its row's
            // ticked state.
            Notices.Clear();
            Bars.Clear();
            foreach (var r in Rows) Bars.Add(new OacBar(r.Label, r.MaxRatio, r.IsConfirmed));
            StoreyMap = _perStorey ? OacStoreyMap.Build(Rows) : OacStoreyMap.Empty;

            // Both tests ignore exclusions, and the case ticks keep at least one case ticked in
            // each direction.
            bool anyX = _harvest != null && CaseSelection.Used(_harvest.Cases, CaseDirection.X).Count > 0;
            bool anyY = _harvest != null && CaseSelection.Used(_harvest.Cases, CaseDirection.Y).Count > 0;
            // No static case at all, but an analysed spectral case at an angle that
            // cannot be split into X and Y components.
            bool angled = _harvest != null && !anyX && !anyY
                && !_harvest.Cases.Any(c => c.Source == CaseSource.Static)
                && _harvest.Cases.Any(c => c.Finished && SpectrumDirection.IsAngled(c));

            // Checked before the model state, so an ED4 rho warning also appears with no model
            // loaded.
            if (!IsEd5 && (!RhoValue.IsEd4Value(_rhoX) || !RhoValue.IsEd4Value(_rhoY)))
                Notices.Add(new OacNotice("ضریب نامعینی در ویرایش 4 استاندارد 2800 فقط 1 یا 1.2 است؛ مقدار واردشده را بررسی کنید.", "warning"));

            // The branches are exclusive: no model, a model with no usable case in either
            // direction, or results in one or both directions. Each branch sets State and, where
            // it applies, the whole-building warning.
            if (_harvest == null)
            {
                State = "noModel";
                SetBadge("neutral", "هنوز محاسبه نشده است");
                if (WholeBuilding) Notices.Add(new OacNotice(WholeBuildingText(), "warning"));
            }
            else if (!anyX && !anyY)
            {
                State = "noAnalysis";
                if (WholeBuilding) Notices.Add(new OacNotice(WholeBuildingText(), "warning"));
                if (angled)
                {
                    Notices.Add(new OacNotice("مدل حالت استاتیکی زلزله ندارد و حالت\u200Cهای طیفی آن زاویه\u200Cدارند؛ نیروی طیفی زاویه\u200Cدار به مؤلفه\u200Cهای X و Y تجزیه نمی\u200Cشود. یک حالت طیفی در امتداد X و یک حالت در امتداد Y، با زاویه 0 درجه، تعریف و تحلیل کنید و «محاسبه» را بزنید.", "error"));
                    SetBadge("neutral", "بررسی نشد: طیف زاویه\u200Cدار");
                }
                else
                {
                    Notices.Add(new OacNotice("هیچ حالت بار زلزله تحلیل\u200Cشده\u200Cای در مدل یافت نشد؛ مدل را تحلیل کنید و «محاسبه» را بزنید.", "error"));
                    SetBadge("neutral", "بررسی نشد: نتایج تحلیل در دسترس نیست");
                }
            }
            else
            {
                // With results in only one direction, State becomes "oneDirection" and an error
                // notice names the missing direction.
                State = anyX && anyY ? "ok" : "oneDirection";
                if (State == "oneDirection")
                    Notices.Add(new OacNotice("در امتداد " + (anyX ? "Y" : "X") + " هیچ حالت بار زلزله تحلیل\u200Cشده\u200Cای یافت نشد؛ ستونی که در امتداد دیگر به 20 درصد ظرفیت برسد «الزامی» است و بقیه «بررسی نشد».", "error"));
                // A direction whose forces come from a spectral case gets a warning naming the
                // cases used after exclusions.
                foreach (var (direction, name) in new[] { (CaseDirection.X, "X"), (CaseDirection.Y, "Y") })
                    if (CaseSelection.IsSpectral(_harvest.Cases, direction))
                        Notices.Add(new OacNotice("امتداد " + name + " حالت استاتیکی زلزله ندارد؛ نیروی آن از حالت طیفی "
                            + string.Join(", ", CaseSelection.Used(_harvest.Cases, direction, _excluded).Select(c => c.Name))
                            + " خوانده شد. نیروی طیفی علامت ندارد و با کوچک\u200Cترین ظرفیت، فشاری یا کششی، مقایسه شد.", "warning"));
                if (HasExcludedCases)
                    Notices.Add(new OacNotice("حالت\u200Cهای بار " + string.Join(", ", ExcludedCaseNames) + " به انتخاب مهندس کنار گذاشته شدند و در پوش نیروی زلزله دیده نمی\u200Cشوند.", "warning"));
                if (WholeBuilding) Notices.Add(new OacNotice(WholeBuildingText(), "warning"));
                if (_perStorey) Notices.Add(new OacNotice(WholeBuilding
                        ? "طبقه به طبقه: چون ضابطه 100-30 برای کل سازه الزامی است، این گزینه گروه ایتبس را محدود نمی\u200Cکند."
                        : "طبقه به طبقه: هر ستون در هر طبقه جداگانه سنجیده شد و گروه ایتبس فقط طبقاتی از ستون\u200Cهای الزامی را می\u200Cگیرد که در همان طبقه الزامی شده\u200Cاند یا بررسی نشدند."
                        + (IsEd5 ? " شالوده ستونی که در هر طبقه\u200Cای الزامی شده باید با 100-30 طراحی شود." : ""), "warning"));

                // The badge follows the stacks the engineer has ticked
                int req = RequiredCount, confirmed = ConfirmedCount, notChecked = Rows.Count(r => r.IsConfirmed && r.StackVerdict == Engine.Verdict.NotChecked);
                // First match wins: whole building, then any required ticked column, then no
                // ticked column, then unchecked ticked columns, else pass. With 0 required, 12
                // ticked and 2 not checked, the badge is neutral and reports 2.
                if (WholeBuilding) SetBadge("fail", "100-30 برای کل سازه الزامی است");
                else if (req > 0) SetBadge("fail", "100-30 برای " + req.ToString(IC) + " ستون الزامی است");
                else if (confirmed == 0) SetBadge("neutral", "تیک «در تقاطع» همه ستون\u200Cها برداشته شده است");
                else if (notChecked > 0) SetBadge("neutral", "بررسی کامل نشد: " + notChecked.ToString(IC) + " ستون محل تقاطع بررسی نشد");
                else SetBadge("pass", "100-30 الزامی نیست");
            }

            // Information notices come after the state notices, so warnings and errors are listed
            // first.
            if (_harvest != null)
            {
                Notices.Add(new OacNotice("نیروی محوری زلزله: پوش حالت\u200Cهای بار هر امتداد در هر دو جهت (رفت و برگشت)، فقط مؤلفه\u200Cهای افقی و بدون مؤلفه قائم، ضرب در ضریب نامعینی همان امتداد. ظرفیت: ظرفیت طراحی فشاری و کششی ستون. ستونی که هر چهار نسبت آن کمتر از 0.20 باشد از ضابطه معاف است.", "info"));
                foreach (var note in _harvest.Notes) Notices.Add(new OacNotice(note, "info"));
                // Counts rows flagged as near the 0.20 limit.
                if (MarginCount > 0)
                    Notices.Add(new OacNotice(MarginCount.ToString(IC) + " ستون نسبتی نزدیک به 0.20 دارد (کمتر از 1 درصد فاصله)؛ گرد کردن اعداد می\u200Cتواند نتیجه را تغییر دهد. این ردیف\u200Cها با زمینه زرد مشخص شده\u200Cاند.", "warning"));
            }

            // A verdict is written only under ED5, with a model loaded, and when the caller asked
            // for it. RaiseAll then covers every derived property, including the badge set through
            // SetBadge.
            if (record && IsEd5 && _harvest != null) RecordVerdict();
            RaiseAll();
        }

        /// <summary>Writes a one-line verdict (counts, pass flag, largest ratio, date) to the project store.</summary>
        private void RecordVerdict()
        {
            // The line is "|" separated: required count (or -1 when the whole building is
            // required), ticked count, column count, a pass flag that is 1 only when every ticked
            // column was checked in both directions, the largest ratio text (a dash when none),
            // and the local time.
            int notChecked = Rows.Count(r => r.IsConfirmed && r.StackVerdict == Engine.Verdict.NotChecked);
            string line = string.Join("|", new[]
            {
                (WholeBuilding ? -1 : RequiredCount).ToString(IC),
                ConfirmedCount.ToString(IC),
                StackCount.ToString(IC),
                notChecked == 0 && State == "ok" ? "1" : "0",
                LargestRatio,
                DateTime.Now.ToString("yyyy-MM-dd HH:mm", IC)
            });
            _store.Write("V5_OAC_Verdict", line);
        }

        /// <summary>
        /// Raises no change itself; callers rely on the RaiseAll at the end of RefreshSummary.
        /// </summary>
        private void SetBadge(string kind, string text) { BadgeKind = kind; BadgeText = text; }

        /// <summary>
        /// The notice stating why 100-30 applies to the whole structure.
        /// </summary>
        private string WholeBuildingText() => (IsEd5
            ? "ساختمان نامنظم پیچشی (زیاد یا شدید) است، یا سیستم\u200Cهای غیر موازی یا سیستم ستون کنسولی دارد: ضابطه 100-30 برای کل سازه و شالوده آن الزامی است"
            : "ساختمان در پلان نامنظم است (" + string.Join("، ", Ed4IrregularityNames) + "): ضابطه 100-30 برای کل سازه الزامی است") + (HasRows ? " و جدول زیر فقط برای اطلاع است." : ".");
        /// <summary>
        /// An empty string with no model; a dash when the model has no used case in that direction
        /// after exclusions.
        /// </summary>
        private string Cases(CaseDirection d)
        {
            if (_harvest == null) return "";
            var s = string.Join(", ", CaseSelection.Used(_harvest.Cases, d, _excluded).Select(c => c.Name));
            return s.Length == 0 ? "—" : s;
        }

        // ---- helpers ----
        private static string NaturalKey(string label) =>
            System.Text.RegularExpressions.Regex.Replace(label ?? "", @"\d+", m => m.Value.PadLeft(10, '0'));

        public event PropertyChangedEventHandler PropertyChanged;
        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        /// <summary>
        /// An empty property name tells WPF bindings that every property of this object may have
        /// changed.
        /// </summary>
        private void RaiseAll() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }
}
