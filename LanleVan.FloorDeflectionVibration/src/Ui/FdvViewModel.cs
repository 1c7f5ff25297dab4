/*
 * Drives the floor deflection and vibration screen. LoadPanels takes the harvested floor panels
 * and optional steel beams, builds one FdvPropertyVm per floor property, and reads project and
 * per-property settings from the host. It then calls Recompute, which maps each panel to a strip
 * input, runs the strip and steel beam checks, joins joist panels into continuous lines, and
 * rebuilds Rows and BeamRows. Summarise then derives the badge, the need hint, the chart points
 * and the filtered views, while BuildStories and BuildPlan feed the floor plan. User answers come
 * back through PropertyAnswered, ProjectAnswered and ConstructionAnswered, each of which writes to
 * the host when there is one and recomputes everything. Apply replays the same answers from
 * "key=value" strings.
 */
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Evaluation;
using LanleVan.FloorDeflectionVibration.Harvest;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// View model of the floor deflection and vibration check: the questions per
    /// floor property, the panel and steel beam tables, the f–Δ chart and the
    /// floor plan. Texts are in Persian.
    /// </summary>
    public sealed class FdvViewModel : Observable
    {
        /// <summary>
        /// May be null. Every write below is guarded by a null check, and LoadPanels reads through
        /// an EmptyHost instead.
        /// </summary>
        private readonly Dalnoro.FeatureKit.Host.IFeatureHost _host;
        /// <summary>
        /// Set only by LoadPanels. While it is null, RecomputeBeams returns no beam rows and the
        /// beam table stays empty.
        /// </summary>
        private BeamHarvest _beamHarvest;                  // steel floor beams
        private bool _canCompute;
        private bool _pdfBusy;

        /// <summary>
        /// The four support labels that SupportOf chooses from by a strip's effective continuity.
        /// Simple is the fallback for any continuity not listed there.
        /// </summary>
        public const string SupportSimple = "ساده";
        public const string SupportOneEnd = "یک سر پیوسته";
        public const string SupportBothEnds = "دو سر پیوسته";
        public const string SupportCantilever = "طره";

        /// <summary>
        /// Pairs each harvested panel with the property card that owns it. LoadPanels fills it
        /// after Properties is built, and Recompute walks it in order, so rows keep the input panel
        /// order.
        /// </summary>
        private readonly List<(FloorPanel panel, FdvPropertyVm owner)> _panels = new List<(FloorPanel panel, FdvPropertyVm owner)>();
        // project-wide keys that still hold a default value.
        private readonly HashSet<string> _projectDefaulted = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// The Psi typed by the user. PsiValue reads it only when the selected Psi option is not a
        /// double, which is the case for the "other" choice.
        /// </summary>
        private string _psiOtherText = "";
        /// <summary>
        /// Resolves the panel names listed on each steel beam. Names missing from this map are
        /// dropped wherever beams are matched to panels.
        /// </summary>
        private readonly Dictionary<string, FloorPanel> _panelByName =
            new Dictionary<string, FloorPanel>(StringComparer.Ordinal);
        /// <summary>
        /// The construction load exactly as typed, in the current unit system. ConstructionKPa
        /// converts it to kN/m² on every read.
        /// </summary>
        private string _constructionText = "";
        /// <summary>
        /// The constructor replaces this with the system stored in the host.
        /// </summary>
        private FdvUnits _units = FdvUnits.Default;

        /// <summary>
        /// Built in the same order as FdvUnits.All, so the position UnitIndex reports lines up with
        /// an entry in this list.
        /// </summary>
        public IReadOnlyList<string> UnitChoices { get; } =
            FdvUnits.All.Select(u => u.Name).ToList();

        public ObservableCollection<FdvPropertyVm> Properties { get; } = new ObservableCollection<FdvPropertyVm>();

        public ObservableCollection<FdvBeamRow> BeamRows { get; } = new ObservableCollection<FdvBeamRow>();
        /// <summary>
        /// The subset of BeamRows that passes Filter. ApplyFilter rebuilds it.
        /// </summary>
        public ObservableCollection<FdvBeamRow> VisibleBeamRows { get; } = new ObservableCollection<FdvBeamRow>();
        /// <summary>
        /// BuildPlan replaces PlanPanels and PlanBeams with new lists and raises their change
        /// notices.
        /// </summary>
        public IReadOnlyList<PlanPanel> PlanPanels { get; private set; } = Array.Empty<PlanPanel>();
        public IReadOnlyList<PlanBeam> PlanBeams { get; private set; } = Array.Empty<PlanBeam>();

        public ObservableCollection<FdvRow> Rows { get; } = new ObservableCollection<FdvRow>();
        /// <summary>
        /// The subset of Rows that passes Filter. ApplyFilter rebuilds it after every Summarise.
        /// </summary>
        public ObservableCollection<FdvRow> VisibleRows { get; } = new ObservableCollection<FdvRow>();
        public ObservableCollection<FdvNotice> Notices { get; } = new ObservableCollection<FdvNotice>();
        /// <summary>
        /// Rebuilt by Summarise from the rows that have a frequency value.
        /// </summary>
        public IReadOnlyList<FdvChartPoint> ChartPoints { get; private set; } = Array.Empty<FdvChartPoint>();

        public ChoiceGroup Psi { get; }

        public ChoiceGroup Duration { get; }
        /// <summary>
        /// Set by Summarise to one of "neutral", "fail", "attention" or "pass".
        /// </summary>
        public string BadgeKind { get; private set; } = "neutral";

        public string BadgeText { get; private set; } = "";

        public ICommand ConfirmDefaultsCommand { get; }

        /// <summary>
        /// Summarise joins NeedTitle, a separator and NeedDetail into this text. All three are
        /// empty when nothing is waiting for input.
        /// </summary>
        public string NeedHint { get; private set; } = "";

        public string NeedTitle { get; private set; } = "";

        public string NeedDetail { get; private set; } = "";

        /// <summary>
        /// The choice groups are created before the unit system is read. Without a host, nothing
        /// the user picks is stored.
        /// </summary>
        public FdvViewModel(string modelName, Dalnoro.FeatureKit.Host.IFeatureHost host = null)
        {
            ModelName = modelName;
            _host = host;
            // Psi offers three fixed shares plus an "other" entry whose value is the string
            // "other". PsiValue tells the two kinds apart by type: a double is used directly,
            // anything else falls back to the typed text.
            Psi = new ChoiceGroup(
                "Psi", "سهم دائمی بار زنده",
                new[] { ("0.20", (object)0.20), ("0.25", 0.25), ("0.50", 0.50),
                        ("مقدار دیگر", (object)"other") },
                FdvProject.DefaultPsi, true);
            // Starts on Over5Years, which is also the value DurationValue falls back to.
            Duration = new ChoiceGroup(
                "Duration", "مدت بار دائمی",
                new[] { ("3 ماه", (object)SustainedDuration.Months3), ("6 ماه", SustainedDuration.Months6),
                        ("12 ماه", SustainedDuration.Months12), ("5 سال و بیشتر", SustainedDuration.Over5Years) },
                SustainedDuration.Over5Years, true);
            // a value the user picked is no longer a default.
            Psi.Picked += (s, e) => ProjectAnswered("Psi");
            Duration.Picked += (s, e) => ProjectAnswered("Duration");

            // Picking a view raises every Show* flag at once, so all panes refresh their
            // visibility together.
            View = new ChoiceGroup(
                "View", "",
                new[] { ("جدول", (object)"table"), ("تیرهای فولادی", (object)"beams"), ("نمودار f–Δ", (object)"chart"),
                        ("نقشه طبقه", (object)"plan") },
                "table", false);
            View.Picked += (s, e) =>
            {
                Raise("ShowTable"); Raise("ShowChart"); Raise("ShowPlan"); Raise("ShowBeams"); Raise("ShowFilter");
            };
            // Changing the metric only redraws the plan; the table rows are not recomputed.
            Metric = new ChoiceGroup(
                "Metric", "", new[] { ("بیشترین نسبت", (object)"max"), ("خیز", "deflection"), ("فرکانس", "frequency") }, "max", false);
            Metric.Picked += (s, e) => BuildPlan();

            // Starts empty with no selection. BuildStories replaces the whole group once panels
            // are loaded and attaches a fresh Picked handler to the new group.
            Story = new ChoiceGroup("Story", "طبقه", new (string, object)[0], null, false);
            // The filter keys are the same VerdictKind strings used by rows and beam rows. "all"
            // shows every row.
            Filter = new ChoiceGroup(
                "Filter", "",
                new[] { ("همه", (object)"all"), ("مردود", "fail"), ("نیازمند توجه", "attention"),
                        ("بررسی نشد", "notChecked") },
                "all", false);
            Filter.Picked += (s, e) => ApplyFilter();
            ConfirmDefaultsCommand = new Relay(ConfirmAllDefaults);

            // Without a host, host?.GetValue yields null, so FromKey receives null.
            _units = FdvUnits.FromKey(host?.GetValue(FdvProject.UnitsKey));
        }
        public FdvUnits Units
        {
            get => _units;
            set
            {
                // A null unit system or the one already in use is ignored, so no save or recompute
                // happens.
                if (value == null || ReferenceEquals(value, _units)) return;
                // The construction-load figure is given in the current system and
                // stored in the base unit, so a switch must re-read it to keep the
                // stored kN/m² the same.
                double? construction = ConstructionKPa;
                _units = value;
                // If the text did not parse, it is kept exactly as typed.
                _constructionText = construction.HasValue ? _units.LoadText(construction.Value) : _constructionText;
                _host?.SetValue(FdvProject.UnitsKey, value.Key);
                _host?.Flush("FloorDeflectionVibration units");
                Recompute();
                // An empty name is passed so that, under the usual INotifyPropertyChanged
                // convention, every binding refreshes after the unit switch.
                Raise("");
            }
        }
        public int UnitIndex
        {
            // IndexOf compares by equality against FdvUnits.All. The setter ignores out-of-range
            // positions, such as -1 from an empty selection.
            get => FdvUnits.All.ToList().IndexOf(_units);
            set { if (value >= 0 && value < FdvUnits.All.Count) Units = FdvUnits.All[value]; }
        }

        /// <summary>
        /// Rebuilt on each read, so it follows the current unit system.
        /// </summary>
        public string EsText => "Es = " + _units.ModulusText(ConcreteMaterial.DefaultEsMpa) + " " + _units.StressUnit;
        public string Title => "کنترل خیز و ارتعاش سقف";

        public string Subtitle => "خیز آنی و درازمدت و فرکانس طبیعی کف تیرچه\u200Cها، دال\u200Cهای یک\u200Cطرفه و عرشه\u200Cهای فولادی، از هندسه و بارهای مدل، بر پایه مبحث نهم و مبحث دهم";
        public string ModelName { get; }

        public bool HasProperties => Properties.Count > 0;

        // ---------------------------------------------------------------------
        public bool PsiIsOther => Equals(Psi.Selected, "other");

        public string PsiOtherText
        {
            get => _psiOtherText;
            // While "other" is selected, typed text counts as a project answer and is stored and
            // recomputed. Otherwise only the text binding is refreshed.
            set { _psiOtherText = value ?? ""; if (PsiIsOther) ProjectAnswered("Psi"); else Raise("PsiOtherText"); }
        }

        public double? PsiValue
        {
            get
            {
                // A double option always wins. Any other selection, including none, falls through
                // to the text, which must parse to a value in (0, 1]. For example "0.3" gives 0.3,
                // while "0" or "1.5" give null and make PsiNeedsInput true.
                if (Psi.Selected is double d) return d;
                return NumberText.TryParse(_psiOtherText, out double v) && v > 0 && v <= 1 ? v : (double?)null;
            }
        }

        public bool PsiNeedsInput => PsiValue == null;

        /// <summary>
        /// Flags only text that was typed but rejected. An empty box means input is still needed,
        /// but it is not shown as an error.
        /// </summary>
        public bool PsiOtherInvalid => PsiIsOther && PsiNeedsInput && _psiOtherText.Trim().Length > 0;

        public string PsiOtherHint => PsiOtherInvalid ? "عدد معتبر نیست؛ عددی بین صفر و یک بنویسید" : "بین صفر و یک";

        /// <summary>
        /// Only the Psi answer decides this; property cards report their own NeedsInput separately.
        /// </summary>
        public bool NeedsInput => PsiNeedsInput;

        public SustainedDuration DurationValue =>
        Duration.Selected is SustainedDuration p ? p : SustainedDuration.Over5Years;

        // ---------------------------------------------------------------------
        public ChoiceGroup View { get; }

        public ChoiceGroup Filter { get; }

        public bool ShowTable => Equals(View.Selected, "table");

        public bool ShowChart => Equals(View.Selected, "chart");

        public bool ShowPlan => Equals(View.Selected, "plan");

        public bool ShowBeams => Equals(View.Selected, "beams");

        /// <summary>
        /// The filter applies only to the table and beam views.
        /// </summary>
        public bool ShowFilter => ShowTable || ShowBeams;

        public bool HasBeams => BeamRows.Count > 0;

        public bool NoBeams => !HasBeams;

        public BeamHarvest BeamHarvest => _beamHarvest;

        public int BeamCount => BeamRows.Count;

        /// <summary>
        /// Each count rescans BeamRows on every read. These VerdictKind strings match the keys used
        /// by Filter.
        /// </summary>
        public int BeamFailCount => BeamRows.Count(r => r.VerdictKind == "fail");

        public int BeamAttentionCount => BeamRows.Count(r => r.VerdictKind == "attention");

        public int BeamPassCount => BeamRows.Count(r => r.VerdictKind == "pass");

        public int BeamNotCheckedCount => BeamRows.Count(r => r.VerdictKind == "notChecked");

        public string BeamSummaryText => BeamRows.Count == 0 ? "تیر کف فولادی در مدل یافت نشد." :
        string.Format(IC, "{0} تیر کف فولادی: {1} مردود، {2} نیازمند توجه، {3} قبول، {4} بررسی نشد",
                      BeamCount, BeamFailCount, BeamAttentionCount, BeamPassCount, BeamNotCheckedCount);

        /// <summary>
        /// True only when beams exist but the filter hides all of them, which the view
        /// distinguishes from having no beams at all.
        /// </summary>
        public bool BeamFilterIsEmpty => HasBeams && VisibleBeamRows.Count == 0;

        // ---------------------------------------------------------------------
        public string ConstructionText
        {
            get => _constructionText;
            // Null becomes empty text. ConstructionAnswered then stores the value and recomputes.
            set { _constructionText = value ?? ""; ConstructionAnswered(); }
        }

        public double? ConstructionKPa
        {
            get
            {
                // Unparsable or negative text gives null. Zero is accepted as a real answer, so
                // "0" gives 0 kPa.
                return NumberText.TryParse(_constructionText, out double v) && v >= 0
                       ? _units.LoadToKPa(v) : (double?)null;
            }
        }

        public bool ShowConstruction { get; private set; }

        /// <summary>
        /// True only when the construction card is shown, no valid value has been entered, and at
        /// least one beam result reports a row waiting for it. Summarise uses this to build the
        /// need hint.
        /// </summary>
        public bool ConstructionNeeded =>
        ShowConstruction && ConstructionKPa == null &&
        BeamRows.Any(r => r.Result?.AnyRowWaiting == true);

        /// <summary>
        /// Empty text is not invalid; only text that was typed but rejected is.
        /// </summary>
        public bool ConstructionInvalid => _constructionText.Trim().Length > 0 && ConstructionKPa == null;


        // ---------------------------------------------------------------------
        public ChoiceGroup Story { get; private set; }

        public ChoiceGroup Metric { get; }

        // ---------------------------------------------------------------------
        public FdvRow SelectedRow { get; private set; }

        public bool HasSelection => SelectedRow != null;

        /// <summary>
        /// A null row is ignored. The plan switches story only when the row has a harvested panel
        /// and its story is one of the options; the owning property card is then expanded.
        /// </summary>
        public void SelectPanel(FdvRow row)
        {
            if (row == null) return;
            SelectedRow = row;
            if (row.Panel != null && !Equals(Story.Selected, row.Story) &&
                Story.Options.Any(o => Equals(o.Value, row.Story)))
            { Story.Show(row.Story); BuildPlan(); }
            Raise(nameof(SelectedRow)); Raise(nameof(HasSelection));
            ShowPropertyOf(row);
        }
        /// <summary>
        /// Stories are ordered by the highest panel elevation in each, so the top story comes
        /// first. The default selection is the story of the row with the largest MaxRatio, falling
        /// back to the top story; it is null when there are no panels.
        /// </summary>
        private void BuildStories()
        {
            // highest story first
            var stories = _panels.GroupBy(x => x.panel.Story)
                   .OrderByDescending(g => g.Max(x => x.panel.Elevation)).Select(g => g.Key).ToList();
            // Example: with ratios 0.8 on S2 and 1.3 on S1, S1 is selected first.
            string worst = Rows.Where(r => r.MaxRatio.HasValue && r.Panel != null)
                               .OrderByDescending(r => r.MaxRatio.Value).Select(r => r.Story).FirstOrDefault();
            Story = new ChoiceGroup("Story", "طبقه", stories.Select(s => (s, (object)s)), worst ?? stories.FirstOrDefault(), false);
            Story.Picked += (s, e) => BuildPlan();
            Raise(nameof(Story));
        }

        /// <summary>
        /// Reads the current Story and Metric and rebuilds both plan lists. A missing metric is
        /// treated as "max".
        /// </summary>
        private void BuildPlan()
        {
            string story = Story.Selected as string; string metric = Metric.Selected as string ?? "max";
            // Fewer than three corner points cannot outline an area, so such panels are left off
            // the plan.
            PlanPanels = Rows.Where(r => r.Panel != null && r.Story == story && r.Panel.CornersX.Count >= 3)
                             .Select(r => new PlanPanel(r, MetricOf(r, metric, false), MetricOf(r, metric, true))).ToList();
            PlanBeams = BeamRows.Where(b => b.Mapping.Beam.Story == story)
                                .Select(b => new PlanBeam(b, BeamMetric(b, metric))).ToList();
            Raise(nameof(PlanPanels)); Raise(nameof(PlanBeams)); Raise(nameof(AnyContinuousEnd));
        }
        /// <summary>
        /// Returns the largest non-null ratio for the metric, or null if there is none. Example:
        /// LiveRatio 0.6, AfterRatio 0.9 and FreqRatio 1.2 give 1.2 for "max", 0.9 for "deflection"
        /// and 1.2 for "frequency".
        /// </summary>
        private static double? MetricOf(FdvRow r, string metric, bool counted)
        {
            // A counted ratio is capped at 1 when the frequency check is out of scope. Both variants
            // are passed to each plan panel.
            double? f = counted ? r.FreqRatioCounted : r.FreqRatio;
            var ratios = metric == "frequency" ? new double?[] { f }
                       : metric == "deflection" ? new double?[] { r.LiveRatio, r.AfterRatio }
                       : new double?[] { r.LiveRatio, r.AfterRatio, f };
            var values = ratios.Where(x => x.HasValue).Select(x => x.Value).ToList();
            return values.Count == 0 ? (double?)null : values.Max();
        }
        /// <summary>
        /// Works like MetricOf but always uses the counted frequency ratio. Its deflection ratios
        /// are Stage1Ratio, LiveRatio and TotalRatio.
        /// </summary>
        private static double? BeamMetric(FdvBeamRow b, string metric)
        {
            double? f = b.FreqRatioCounted;
            var ratios = metric == "frequency" ? new double?[] { f }
                       : metric == "deflection" ? new double?[] { b.Stage1Ratio, b.LiveRatio, b.TotalRatio }
                       : new double?[] { b.Stage1Ratio, b.LiveRatio, b.TotalRatio, f };
            var values = ratios.Where(x => x.HasValue).Select(x => x.Value).ToList();
            return values.Count == 0 ? (double?)null : values.Max();
        }
        public bool HasNeedHint => NeedHint.Length > 0;

        /// <summary>
        /// A new Relay is created each time this property is read.
        /// </summary>
        public ICommand GoToNeedCommand => new Relay(() =>
        {
            // Takes the first property in Properties order that still needs input.
            FdvPropertyVm first = Properties.FirstOrDefault(x => x.NeedsInput);
            if (first != null) Expand(first);
        });

        public bool HasGoToNeed => Properties.Any(x => x.NeedsInput);

        public string GoToNeedText
        {
            get { FdvPropertyVm first = Properties.FirstOrDefault(x => x.NeedsInput); return first != null ? "رفتن به «" + first.Name + "»" : ""; }
        }
        public bool CanCompute
        {
            get => _canCompute;
            // Raises the change notice on every set, even when the value is unchanged.
            set { _canCompute = value; Raise(); }
        }


        // ---------------------------------------------------------------------
        /// <summary>Applies one user action, given as "ConfirmAll" or as "key=value".</summary>
        /// <remarks>Unknown keys throw rather than being ignored.</remarks>
        public void Apply(string action)
        {
            // A null action throws. Otherwise the action is either "ConfirmAll" or split at its
            // first '='.
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (action == "ConfirmAll")
            {
                ConfirmAllDefaults();
                return;
            }

            // Only the first '=' splits the action, so the value may itself contain '='. For
            // example "Construction=1.5" gives the key "Construction" and the value "1.5".
            int cut = action.IndexOf('=');
            if (cut < 0) throw new ArgumentException("no '=' in " + action);
            string key = action.Substring(0, cut), value = action.Substring(cut + 1);

            // Property keys take the form "P:name:field". The name runs to the last colon, so
            // "P:S1:A:fy" gives the property "S1:A" and the field "fy". A key with no second colon
            // gives a negative length, and Substring throws.
            if (key.StartsWith("P:", StringComparison.Ordinal))
            {
                int colon = key.LastIndexOf(':');
                string prop = key.Substring(2, colon - 2), field = key.Substring(colon + 1);
                // First throws when no property has that name.
                FdvPropertyVm p = Properties.First(x => x.Name == prop);
                switch (field)
                {
                    case "As": p.AsText = value; break;
                    case "d": p.DText = value; break;
                    case "fy": p.FyText = value; break;
                    case "AsTop": p.AsTopText = value; break;
                    case "dTop": p.DTopText = value; break;
                    case "Topping": p.ToppingText = value; break;
                    case "Fc": p.FcText = value; break;
                    case "JoistH": p.JoistDepthText = value; break;
                    case "JoistBw": p.JoistWidthText = value; break;
                    case "RibWeight":
                        // Throws ArgumentException when the property has no own-weight question,
                        // that is when RibWeight is null.
                        Choose(p.RibWeight ?? throw new ArgumentException("no own-weight question on " + prop), value);
                        break;
                    default:
                        // Any other field is taken as the key of one of the property's choice
                        // groups. First throws when no group matches.
                        Choose(p.Groups.First(g => g.Key == field), value);
                        break;
                }
            }
            else switch (key)
                {
                    case "Psi": Choose(Psi, value); break;
                    // "other" is selected first, so the text that follows is taken as the project
                    // Psi answer.
                    case "PsiOther": Choose(Psi, "other"); PsiOtherText = value; break;
                    case "Duration": Choose(Duration, value); break;
                    case "View": Choose(View, value); break;
                    case "Filter": Choose(Filter, value); break;
                    case "Expand": Expand(Properties.First(x => x.Name == value)); break;
                    case "Story": Choose(Story, value); break;
                    case "Metric": Choose(Metric, value); break;
                    case "Select": SelectPanel(Rows.First(r => r.Name == value)); break;
                    case "Construction": ConstructionText = value; break;
                    case "Units": Units = FdvUnits.FromKey(value); break;
                    default: throw new ArgumentException("unknown action " + action);
                }
        }

        /// <summary>
        /// An option matches if its invariant string equals the value or, for double options, if
        /// the value parses to the same number. So both "0.5" and "0.50" find 0.50. First throws
        /// when nothing matches.
        /// </summary>
        private static void Choose(ChoiceGroup g, string value)
        {
            g.Options.First(x => string.Equals(Convert.ToString(x.Value, IC), value, StringComparison.Ordinal)
                                 || (x.Value is double d && double.TryParse(value, NumberStyles.Float, IC, out double v) && d == v)).IsChecked = true;
        }

        public int PanelCount => Rows.Count;

        public bool HasRows => Rows.Count > 0;

        public bool PdfBusy
        {
            get => _pdfBusy;
            // Repeated sets with the same value are ignored. Otherwise CanSavePdf is raised
            // alongside PdfBusy.
            set { if (_pdfBusy == value) return; _pdfBusy = value; Raise(); Raise(nameof(CanSavePdf)); }
        }

        /// <summary>
        /// No save while there is nothing to save, and none while one is already
        /// running.
        /// </summary>
        public bool CanSavePdf => HasRows && !PdfBusy;

        /// <summary>
        /// Every verdict except "notChecked" counts as checked, including fail and attention.
        /// </summary>
        public int CheckedCount => Rows.Count(r => r.VerdictKind != "notChecked");

        public int PassCount => Rows.Count(r => r.VerdictKind == "pass");

        public int FailedCount => Rows.Count(r => r.VerdictKind == "fail");

        public int AttentionCount => Rows.Count(r => r.VerdictKind == "attention");

        public int NotCheckedCount => Rows.Count(r => r.VerdictKind == "notChecked");

        public string MinFrequencyText
        {
            get
            {
                // NaN stands for no values here, so an empty table shows "—". Frequencies 7.4 and
                // 9.1 give "7.40".
                double best = Rows.Where(r => r.FrequencyValue.HasValue).Select(r => r.FrequencyValue.Value)
                                  .DefaultIfEmpty(double.NaN).Min();
                return double.IsNaN(best) ? "—" : best.ToString("0.00", IC);
            }
        }

        public string MaxRatioText
        {
            get
            {
                double worst = Rows.Where(r => r.MaxRatio.HasValue).Select(r => r.MaxRatio.Value)
                                   .DefaultIfEmpty(double.NaN).Max();
                return double.IsNaN(worst) ? "—" : worst.ToString("0.00", IC);
            }
        }

        // ---------------------------------------------------------------------


        public bool AnyDefault => (Psi.IsDefault || Duration.IsDefault) ||
                                  Properties.Any(p => p.HasAnswers && p.AnyDefault);

        /// <summary>Loads strips that carry no panel name.</summary>
        public void Load(IEnumerable<(string Story, StripInput Input)> strips)
        {
            // Each strip is passed on with a null panel name.
            if (strips == null) throw new ArgumentNullException(nameof(strips));
            Load(strips.Select(s => (s.Story, (string)null, s.Input)));
        }

        /// <summary>Loads editable strips; a null input is an unusable panel kept as a row.</summary>
        public void Load(IEnumerable<(string Story, string Panel, StripInput Input)> items)
        {
            // Builds rows straight from StripCheck results without touching Properties or _panels.
            // A later Recompute clears these rows and rebuilds them from _panels.
            if (items == null) throw new ArgumentNullException(nameof(items));
            Rows.Clear();
            foreach (var (story, panel, input) in items)
                Rows.Add(input == null
                    ? new FdvRow(story, panel ?? "", "", "", "")
                    : new FdvRow(story, panel ?? "", "", "", input, StripCheck.Run(input)));
            Summarise();
        }

        /// <summary>Loads the grouped panels read from the model and derives one section per property plus the table.</summary>
        public void LoadPanels(IReadOnlyList<FloorPanel> panels, BeamHarvest beams = null)
        {
            if (panels == null) throw new ArgumentNullException(nameof(panels));

            // Clears all per-load state, so a second call replaces the earlier load rather than
            // adding to it.
            Properties.Clear(); _panels.Clear(); Notices.Clear();
            _projectDefaulted.Clear(); _panelByName.Clear();
            // If two panels share a name, the later one wins.
            foreach (FloorPanel p in panels) _panelByName[p.Name] = p;
            _beamHarvest = beams;
            // project-wide starting values, and which of them are still defaults.
            Dalnoro.FeatureKit.Host.IFeatureHost host = _host ?? new EmptyHost();
            // Reads the project-wide values and collects the keys that still came from defaults.
            FloorSettings project = FdvProject.Read(host, "", out HashSet<string> defaultedKeys);
            if (defaultedKeys.Contains(nameof(FloorSettings.Psi))) _projectDefaulted.Add("Psi");
            if (defaultedKeys.Contains(nameof(FloorSettings.Duration))) _projectDefaulted.Add("Duration");
            double share = project.Psi ?? FdvProject.DefaultPsi;
            // Only these three exact shares map to fixed options. Any other share, such as 0.3,
            // goes into the other text in round-trip form, here "0.3".
            if (share == 0.20 || share == 0.25 || share == 0.50) Psi.Show(share);
            else
            { _psiOtherText = share.ToString("R", IC); Psi.Show("other"); }
            Duration.Show(project.Duration);
            Psi.MarkDefault(_projectDefaulted.Contains(nameof(FloorSettings.Psi)));
            Duration.MarkDefault(_projectDefaulted.Contains(nameof(FloorSettings.Duration)));

            double? construction = FdvProject.ReadConstruction(host);
            // The stored value is in kPa. For the kgf/cm system it is converted through LoadText;
            // otherwise the raw kPa figure is shown in round-trip form.
            _constructionText = construction == null ? "" :
                _units.IsKgfCm ? _units.LoadText(construction.Value) : construction.Value.ToString("R", IC);
            // steel beams touching the panels of each floor property
            var beamsUnder = new Dictionary<string, BeamsUnder>(StringComparer.Ordinal);
            // For each beam, every distinct property among the panels it sits on or in counts
            // once. EtabsShored starts true and turns false when any composite beam lacks "Yes".
            // Example: three beams, two composite, one marked "Yes" and one "No", give Count 3,
            // Composite 2 and EtabsShored false.
            foreach (SteelBeam g in beams?.Beams ?? new List<SteelBeam>())
            {
                foreach (string prop in g.PanelsOn.Concat(g.PanelsIn).Where(_panelByName.ContainsKey)
                                          .Select(n => _panelByName[n].Property).Distinct(StringComparer.Ordinal))
                {
                    if (!beamsUnder.TryGetValue(prop, out BeamsUnder tally))
                        beamsUnder[prop] = tally = new BeamsUnder { EtabsShored = true };
                    tally.Count++;
                    if (g.CompositeDesign)
                    {
                        tally.Composite++;
                        if (g.ShoredInEtabs != "Yes") tally.EtabsShored = false;
                    }
                }
            }
            // With no composite beams the rule cannot apply, so no shoring claim.
            foreach (BeamsUnder tally in beamsUnder.Values) if (tally.Composite == 0) tally.EtabsShored = false;
            // The construction card is shown only when at least one composite beam touches a
            // steel-deck panel.
            ShowConstruction = (beams?.Beams ?? new List<SteelBeam>()).Any(b =>
                b.CompositeDesign && b.PanelsOn.Concat(b.PanelsIn).Any(n =>
                    _panelByName.TryGetValue(n, out FloorPanel slab) && slab.System == FloorSystem.SteelDeck));

            // Properties whose panels are all out of the first release or not harvested are sorted
            // last. OrderBy is stable, so the rest keep their input order.
            foreach (var group in panels.GroupBy(p => p.Property).OrderBy(g => g.All(
                p => p.System == FloorSystem.NotInFirstRelease ||
                     p.NotHarvestedReason != null) ? 1 : 0))
            {
                // Each property's stored settings, with the keys that are still defaulted, seed
                // its card.
                FloorSettings inherited = FdvProject.Read(host, group.Key, out HashSet<string> keys);
                var vm = new FdvPropertyVm(this, group.Key, group.ToList(), inherited, keys,
                                           beamsUnder.TryGetValue(group.Key, out BeamsUnder b) ? b : null);
                Properties.Add(vm);
            }

            // Property names are unique because they are GroupBy keys, so ToDictionary cannot meet
            // a duplicate.
            var owner = Properties.ToDictionary(p => p.Name, StringComparer.Ordinal);
            foreach (FloorPanel p in panels) _panels.Add((p, owner[p.Property]));

            if (panels.Count == 0)
                Notices.Add(new FdvNotice(
                    "هیچ سقفی در مدل یافت نشد: سطحی با جهت طراحی «کف» در مدل نیست.", false, true));
            else
            {
                // One panel can count in both figures if it has a direct load and a load set.
                int withLoads = panels.Count(p => p.Loads.Any(l => l.Route == "direct"));
                int through = panels.Count(p => p.Loads.Any(l => l.Route.StartsWith("set:", StringComparison.Ordinal)));
                Notices.Add(new FdvNotice(string.Format(IC,
                    "بارهای سطحی از مدل خوانده شد: {0} پانل با بار مستقیم و {1} پانل با مجموعه بار؛ بارها بر پایه نوع الگوی بار جمع شده\u200Cاند، نه نام آن.",
                    withLoads, through), false, false));
            }

            // A harvest that carried a reason means the beams were not checked at all.
            if (beams != null && beams.Beams.Count > 0)
            {
                // A harvest that carries a reason gets a warning notice instead of the count
                // notice.
                if (beams.ResultsReason != null)
                    Notices.Add(new FdvNotice("تیرهای کف فولادی بررسی نشدند: " + beams.ResultsReason, true, false));
                else
                    Notices.Add(new FdvNotice(string.Format(IC,
                        "لنگر {0} تیر کف فولادی از نتایج تحلیل مدل خوانده شد، با جمع حالت\u200Cهای بار خطی بر پایه نوع الگو: مرده، مرده اضافی، زنده و برف؛ مدل تغییر داده نشد.",
                        beams.Beams.Count), false, false));
            }

            // Recompute must run before BuildStories, because the default story comes from the
            // worst row. BuildPlan then draws the new story.
            Raise(nameof(HasProperties));
            Recompute();
            BuildStories();
            BuildPlan();

            // The first card still needing input is expanded, or else the first computable one. If
            // it is null, Expand collapses every card.
            FdvPropertyVm first = Properties.FirstOrDefault(p => p.NeedsInput) ??
                                  Properties.FirstOrDefault(p => p.Computable);
            Expand(first);
        }

        /// <summary>The property card that is currently expanded.</summary>
        public FdvPropertyVm Expanded { get; private set; }

        public void Expand(FdvPropertyVm p)
        {
            // Only the chosen card opens, and only if it has answers. A null argument collapses
            // all cards without reading HasAnswers.
            foreach (FdvPropertyVm x in Properties) x.IsExpanded = ReferenceEquals(x, p) && p.HasAnswers;
            Expanded = p;
            Raise(nameof(Expanded));
        }

        public void ShowPropertyOf(FdvRow row)
        {
            if (row == null) return;
            FdvPropertyVm p = Properties.FirstOrDefault(x => x.Name == row.Property);
            // Cards without answers are never expanded.
            if (p != null && p.HasAnswers) Expand(p);
        }

        /// <summary>
        /// Psi and Duration are always passed as defaulted keys in the property write, on top of
        /// the card's own defaulted keys. The project values are written separately by
        /// ProjectAnswered.
        /// </summary>
        internal void PropertyAnswered(FdvPropertyVm p)
        {
            if (_host != null)
            {
                var defaulted = new HashSet<string>(p.Defaulted, StringComparer.Ordinal)
                { nameof(FloorSettings.Psi), nameof(FloorSettings.Duration) };
                FdvProject.Write(_host, p.Name, p.Settings, defaulted);
            }

            Recompute();
        }

        private void ConstructionAnswered()
        {
            // Stores ConstructionKPa, which is null when the text is empty or invalid.
            if (_host != null) FdvProject.WriteConstruction(_host, ConstructionKPa);
            Raise(nameof(ConstructionText));
            Raise(nameof(ConstructionInvalid));
            Recompute();
        }

        private void ProjectAnswered(string key)
        {
            // The key stops counting as a default. WriteProject receives only the answered value;
            // the other argument is null.
            _projectDefaulted.Remove(key);
            if (_host != null)
                FdvProject.WriteProject(_host, key == nameof(Psi) ? PsiValue : null,
                                        key == nameof(Duration) ? DurationValue : (SustainedDuration?)null);
            Raise(nameof(PsiIsOther)); Raise(nameof(PsiNeedsInput)); Raise(nameof(PsiOtherText));
            Raise(nameof(PsiOtherInvalid)); Raise(nameof(PsiOtherHint));
            Recompute();
        }
        /// <summary>
        /// Confirms the project groups and every card with answers, then refreshes AnyDefault.
        /// </summary>
        private void ConfirmAllDefaults()
        {
            Psi.Confirm(); Duration.Confirm();
            foreach (FdvPropertyVm p in Properties.Where(p => p.HasAnswers)) p.ConfirmAllDefaults();
            Raise(nameof(AnyDefault));
        }

        /// <summary>
        /// Rebuilds everything from _panels in this order: beams, then panel mappings, joist lines,
        /// strip checks, line frequencies, rows, plan, descriptions and load bars, and finally
        /// Summarise.
        /// </summary>
        public void Recompute()
        {
            Rows.Clear();
            double? psi = PsiValue;
            Dictionary<string, List<FdvBeamRow>> beamsUnder = RecomputeBeams(psi);
            var described = new HashSet<FdvPropertyVm>();
            var breakdowns = new Dictionary<FdvPropertyVm, List<LoadBreakdown>>();
            var maps = new List<(FloorPanel, FdvPropertyVm, PanelMapping)>();
            foreach (var (panel, owner) in _panels)
            {
                // Each panel is mapped with its owner's settings combined with the current Psi and
                // duration.
                PanelMapping map = PanelMapper.Map(panel, owner.Effective(psi, DurationValue));
                LoadBreakdown breakdown = LoadBreakdown.Of(map, psi);
                // Panels without a load breakdown add nothing to their owner's load list.
                if (breakdown != null)
                {
                    if (!breakdowns.TryGetValue(owner, out List<LoadBreakdown> items)) breakdowns[owner] = items = new List<LoadBreakdown>();
                    items.Add(breakdown);
                }
                // Each computable property is described once, from its first panel that has a
                // strip input.
                if (owner.Computable && !described.Contains(owner) && map.Input != null) { owner.Describe(map); described.Add(owner); }
                maps.Add((panel, owner, map));
            }

            // Joist lines are built before the checks so each strip knows its
            // neighbours; the line frequency is applied after the checks ran.
            ContinuityMap join = BuildJoistLines(maps);
            var results = new Dictionary<FloorPanel, StripResult>();
            foreach (var (pan, _, map) in maps)
                if (map.Input != null && pan.System != FloorSystem.SteelDeck) results[pan] = StripCheck.Run(map.Input);
            ApplyLineFrequencies(join, maps, results);

            foreach (var (panel, owner, map) in maps)
            {
                // There are three cases: a harvested steel deck lists its beams, a mapped panel
                // shows its strip result, and anything else shows the mapping's reason.
                FdvRow row = panel.System == FloorSystem.SteelDeck && panel.NotHarvestedReason == null
                    ? new FdvRow(panel.Story, panel.Label, panel.Property, owner.SystemText,
                                 beamsUnder.TryGetValue(panel.Name, out List<FdvBeamRow> under) ? (IReadOnlyList<FdvBeamRow>)under : Array.Empty<FdvBeamRow>(),
                                 "عرشه بدون تیر فولادی در لبه یا میان آن: بررسی نمی\u200Cشود")
                    : map.Input != null ? new FdvRow(panel.Story, panel.Label, panel.Property, owner.SystemText, map.Input, results[panel])
                    : new FdvRow(panel.Story, panel.Label, panel.Property, owner.SystemText, map.Reason ?? "");
                row.Panel = panel;
                row.Mapping = map;
                if (map.Input != null && panel.System != FloorSystem.SteelDeck)
                {
                    row.Support = SupportOf(map.Input, panel, join).Support;
                    row.SupportTip = SupportOf(map.Input, panel, join).Tip;
                    // A panel counts as continuous at an end only when it lies on a joist line and
                    // has a neighbour on that side.
                    row.ContinuousAtStart = map.Input.Line != null && join.NeighbourAtStart(panel) != null;
                    row.ContinuousAtEnd = map.Input.Line != null && join.NeighbourAtEnd(panel) != null;
                    if (map.Input.Line != null && join.LineOf(panel) is (var line, _))
                        row.LinePanels = line.Select(q => q.Story + " " + q.Label).ToList();
                }

                Rows.Add(row);
            }

            // Re-points the selection to the new row with the same name, or to null if that row no
            // longer exists.
            if (SelectedRow != null) SelectedRow = Rows.FirstOrDefault(r => r.Name == SelectedRow.Name);
            BuildPlan();
            // A computable property with no usable strip is described without one.
            foreach (FdvPropertyVm p in Properties.Where(p => p.Computable && !described.Contains(p)))
                p.Describe(null);

            // The largest total load across all breakdowns, or 1.0 when there are none. Every
            // property receives this same reference value.
            double peak = breakdowns.Values.SelectMany(l => l).Select(b => b.TotalKPa).DefaultIfEmpty(1.0).Max();
            foreach (FdvPropertyVm p in Properties)
                p.SetLoads(breakdowns.TryGetValue(p, out List<LoadBreakdown> items) ? items : new List<LoadBreakdown>(), peak);
            Summarise();
        }

        /// <summary>
        /// Only panels of joist properties that take continuity from the model, with a strip input
        /// and a JoistDeck system, are joined. Returns null when there are none.
        /// </summary>
        private ContinuityMap BuildJoistLines(List<(FloorPanel panel, FdvPropertyVm owner, PanelMapping map)> maps)
        {
            List<(FloorPanel panel, FdvPropertyVm owner, PanelMapping map)> joists =
                maps.Where(x => x.owner.IsJoist && x.owner.Settings.ContinuityFromModel && x.map.Input != null &&
                                x.panel.System == FloorSystem.JoistDeck).ToList();
            var lines = new Dictionary<FdvPropertyVm, int>();
            ContinuityMap join = null;
            if (joists.Count > 0)
            {
                Dictionary<FloorPanel, StripInput> byPanel = joists.ToDictionary(x => x.panel, x => x.map.Input);
                join = ContinuityMap.Build(joists.Select(x => x.panel));
                foreach (IReadOnlyList<FloorPanel> line in join.Lines)
                {
                    // Every panel on a line gets the span and load arrays of the whole line, plus
                    // its own index in that line.
                    double[] spans = line.Select(p => byPanel[p].SpanMm).ToArray();
                    double[] deads = line.Select(p => byPanel[p].WDead).ToArray();
                    double[] lives = line.Select(p => byPanel[p].WLive).ToArray();
                    for (int i = 0; i < line.Count; i++)
                        byPanel[line[i]].Line = new JoistLine(spans, deads, lives, i);
                }

                // Counts, per property, the panels that ended up on a line.
                foreach (var x in joists.Where(z => join.LineOf(z.panel).HasValue)) lines[x.owner] = lines.TryGetValue(x.owner, out int n) ? n + 1 : 1;
            }

            // Every property is told its count; properties without joist lines get 0.
            foreach (FdvPropertyVm p in Properties) p.SetContinuousPanels(lines.TryGetValue(p, out int n) ? n : 0);
            return join;
        }

        /// <summary>Gives every checked panel of a joist line the lowest own frequency of that line.</summary>
        private static void ApplyLineFrequencies(ContinuityMap map, List<(FloorPanel panel, FdvPropertyVm owner, PanelMapping map)> maps,
                                                 Dictionary<FloorPanel, StripResult> results)
        {
            // A null map means no joist lines were built.
            if (map == null) return;
            Dictionary<FloorPanel, StripInput> sameWork = maps.Where(x => x.map.Input != null).ToDictionary(x => x.panel, x => x.map.Input);
            foreach (IReadOnlyList<FloorPanel> line in map.Lines)
            {
                // Only checked panels whose frequency was computed take part.
                List<FloorPanel> these = line.Where(p => results.TryGetValue(p, out StripResult r) && r.Checked &&
                                                         r.FrequencyStatus != FrequencyStatus.NotComputed).ToList();
                if (these.Count == 0) continue;
                // Example: own frequencies of 9.1, 7.4 and 8.0 give every one of the three panels
                // 7.4, labelled with that panel's story and label.
                FloorPanel weakest = these.OrderBy(p => results[p].FrequencyOwn).First();
                foreach (FloorPanel p in these) StripCheck.ApplyLineFrequency(results[p], results[weakest].FrequencyOwn, weakest.Story + " " + weakest.Label,
                          sameWork[p].FullHeightPartitions);
            }
        }

        public bool AnyContinuousEnd => Rows.Any(r => r.ContinuousAtStart || r.ContinuousAtEnd);

        /// <summary>
        /// The support label comes from the strip's effective continuity. The tip lists the
        /// neighbours, as in "continuous to panel S1 P2 and S1 P4", and is null off a line.
        /// </summary>
        private static (string Support, string Tip) SupportOf(StripInput x, FloorPanel p, ContinuityMap map)
        {
            string kind = StripCheck.Effective(x) switch
            {
                Continuity.OneContinuousEnd => SupportOneEnd,
                Continuity.BothContinuousEnds => SupportBothEnds,
                Continuity.Cantilever => SupportCantilever,
                _ => SupportSimple
            };
            if (map == null || x.Line == null) return (kind, null);
            string side = string.Join(" و ", new[] { map.NeighbourAtStart(p), map.NeighbourAtEnd(p) }
                .Where(q => q != null).Select(q => q.Story + " " + q.Label));
            return (kind, "پیوسته به پانل " + side);
        }

        // ---------------------------------------------------------------------
        private Dictionary<string, List<FdvBeamRow>> RecomputeBeams(double? psi)
        {
            // Clears BeamRows and returns, keyed by panel name, the beam rows that touch each
            // panel.
            BeamRows.Clear();
            var beamsUnder = new Dictionary<string, List<FdvBeamRow>>(StringComparer.Ordinal);
            if (_beamHarvest == null) return beamsUnder;
            Dictionary<string, FdvPropertyVm> byProp = Properties.ToDictionary(p => p.Name, StringComparer.Ordinal);
            foreach (SteelBeam beam in _beamHarvest.Beams)
            {
                List<FloorPanel> panels = beam.PanelsOn.Concat(beam.PanelsIn).Where(_panelByName.ContainsKey)
                                              .Select(n => _panelByName[n]).ToList();
                List<FdvPropertyVm> owners = panels.Select(t => t.Property).Distinct(StringComparer.Ordinal)
                                                   .Where(byProp.ContainsKey).Select(n => byProp[n]).ToList();
                // The beam settings follow the settings this beam's own panels use.
                IEnumerable<FdvPropertyVm> deckOwners = panels.Where(t => t.System == FloorSystem.SteelDeck)
                                                              .Select(t => t.Property).Distinct(StringComparer.Ordinal)
                                                              .Where(byProp.ContainsKey).Select(n => byProp[n]);
                // The beam's settings come from every owning property, and separately from the
                // owners of its steel-deck panels.
                BeamSettings settings = BeamMapper.SettingsFor(owners.Select(x => x.Effective(psi, DurationValue)),
                                                               deckOwners.Select(x => x.Effective(psi, DurationValue)),
                                                               psi, ConstructionKPa);
                BeamMapping mapping = BeamMapper.Map(beam, _panelByName, settings);
                // A beam whose mapping has no input gets a row with a null result.
                SteelBeamResult result = mapping.Input == null ? null : SteelBeamCheck.Run(mapping.Input);
                var row = new FdvBeamRow(mapping, result);
                BeamRows.Add(row);
                foreach (FloorPanel panel in panels)
                {
                    if (!beamsUnder.TryGetValue(panel.Name, out List<FdvBeamRow> list))
                        beamsUnder[panel.Name] = list = new List<FdvBeamRow>();
                    list.Add(row);
                }
            }

            return beamsUnder;
        }

        private void Summarise()
        {
            // Sets the badge with this precedence: no panels, then none checked, then any fail,
            // then any attention, and otherwise pass. Example: 10 panels, 8 checked, 1 failing and
            // 2 unchecked give a fail badge "1 of 8" followed by the note for 2 unchecked panels.
            int panels = PanelCount, checkedN = CheckedCount, failed = FailedCount, attention = AttentionCount,
                notChecked = NotCheckedCount;

            string uncheckedNote = notChecked > 0 ? string.Format(IC, "؛ {0} پانل بررسی نشد", notChecked) : "";
            if (panels == 0)
            { BadgeKind = "neutral"; BadgeText = "سقفی برای بررسی نیست"; }
            else if (checkedN == 0)
            { BadgeKind = "neutral"; BadgeText = string.Format(IC, "هیچ پانلی بررسی نشد ({0} پانل)", panels); }
            else if (failed > 0)
            { BadgeKind = "fail"; BadgeText = string.Format(IC, "مردود: {0} پانل از {1} پانل بررسی\u200Cشده", failed, checkedN) + uncheckedNote; }
            else if (attention > 0)
            {
                BadgeKind = "attention";
                BadgeText = string.Format(IC, "{0} پانل نیازمند توجه از {1} پانل بررسی\u200Cشده؛ بقیه قبول", attention, checkedN) + uncheckedNote;
            }
            else
            { BadgeKind = "pass"; BadgeText = string.Format(IC, "همه {0} پانل بررسی\u200Cشده قبول", checkedN) + uncheckedNote; }

            var blocking = Properties.Where(p => p.NeedsInput).ToList();
            // The construction hint shows only when no card blocks. Otherwise, if some panels are
            // unchecked and cards are waiting for input, it names the one waiting card or counts
            // them.
            var needNote = ConstructionNeeded && blocking.Count == 0
                ? ("تیرهای مختلط بدون شمع منتظر بار حین ساخت\u200Cاند", ": ",
                   "مبحث دهم آن را نام می\u200Cبرد ولی مقداری چاپ نمی\u200Cکند؛ مقدار را در کارت «بار حین ساخت» وارد کنید (صفر هم پاسخ است).")
                : notChecked > 0 && blocking.Count > 0
                    ? blocking.Count == 1
                        ? (string.Format(IC, "پانل\u200Cهای «{0}» بررسی نشدند، چون {1} است", blocking[0].Name,
                                         blocking[0].NeedText.Replace("تعیین نشده: ", "") + " تعیین نشده"),
                           "؛ ", "یکی از گزینه\u200Cها را انتخاب یا مقدار را وارد کنید.")
                        : (string.Format(IC, "{0} مقطع سقف منتظر ورودی است", blocking.Count),
                           "؛ ", "در هر کارت، ورودی\u200Cهای «تعیین نشده» را کامل کنید.")
                    : ("", "", "");
            NeedTitle = needNote.Item1;
            NeedDetail = needNote.Item3;
            NeedHint = needNote.Item1 + needNote.Item2 + needNote.Item3;
            // The x value is back-computed as (18/f)² when a frequency governor is set, so f = 6
            // gives 9. Otherwise it is DeltaIsValue.
            ChartPoints = Rows.Where(r => r.FrequencyValue.HasValue)
                .Select(r => new FdvChartPoint(r.Result?.FrequencyGovernedBy != null ?
                    System.Math.Pow(18.0 / r.FrequencyValue.Value, 2) : r.DeltaIsValue.Value,
                                               r.FrequencyValue.Value, r.FrequencyMinValue.Value,
                                               r.OutOfScope ? "outOfScope" : FdvRow.BarKind(r.FreqRatio),
                                               r.Name,
                                r.SteelFormula))
                .ToList();
            ApplyFilter();
            RaiseAll();
        }

        public bool FilterIsEmpty => HasRows && VisibleRows.Count == 0;

        /// <summary>
        /// An unset filter is treated as "all". Rows and beam rows are filtered by the same key.
        /// </summary>
        private void ApplyFilter()
        {
            VisibleRows.Clear();
            string key = Filter.Selected as string ?? "all";
            foreach (FdvRow r in Rows) if (key == "all" || r.VerdictKind == key) VisibleRows.Add(r);

            VisibleBeamRows.Clear();
            foreach (FdvBeamRow b in BeamRows) if (key == "all" || b.VerdictKind == key) VisibleBeamRows.Add(b);
            Raise(nameof(VisibleRows));
            Raise(nameof(FilterIsEmpty));
            Raise(nameof(VisibleBeamRows));
            Raise(nameof(BeamFilterIsEmpty));
        }

        // ---------------------------------------------------------------------


        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;


        /// <summary>A host that remembers nothing, for tests and standalone use; settings are not stored.</summary>
        private sealed class EmptyHost : Dalnoro.FeatureKit.Host.IFeatureHost
        {
            public ETABSv1.cSapModel Model => null;

            public string ModelPath => "";

            public bool ProjectBehavesAsEd5 => true;
            public string ReportFolder => "";

            public string GetValue(string key) => null;

            public void SetValue(string key, string value)
            {
            }

            public void Flush(string context)
            {
            }

            public void Notify(string title, string body, bool warn)
            {
            }

            public bool Confirm(string title, string message) => false;

            public void LogError(Exception ex, string context)
            {
            }

            public Dalnoro.FeatureKit.Report.Word.WordTheme ReportTheme => null;

            public bool OpenWordReportUnasked => false;
        }
    }
}
