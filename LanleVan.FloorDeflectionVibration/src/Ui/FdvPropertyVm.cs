/*
 * Builds the view model for one floor section's card. The constructor reads the first panel to
 * classify the floor system, decides whether the section can be computed, and fills Groups with
 * choice groups whose Picked handlers write back into the shared FloorSettings. Each accepted
 * edit, whether a picked choice, a typed number or a rebar preset, ends in Changed, which
 * re-derives a defaulted effective depth, notifies the owning FdvViewModel and raises every
 * property. The _defaulted key set records which inputs still hold defaults, and keys leave it as
 * the user answers or confirms. The owner feeds results back through Describe, SetLoads and
 * SetContinuousPanels, and takes a per-evaluation copy of the settings through Effective.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Evaluation;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    // One floor section's card: its panels, its settings and the choice groups that edit them.
    // Concrete rows carry the full set of groups; steel-deck and beams-only rows carry only
    // occupancy, partitions and, where beams are composite, shoring.
    public sealed class FdvPropertyVm : Observable
    {
        /// <summary>
        /// Invariant culture keeps decimal points in formatted numbers independent of the machine's
        /// locale.
        /// </summary>
        static readonly System.Globalization.CultureInfo IC = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Bottom-bar presets for one joist, in mm², each being the bar count times one bar's area,
        /// e.g. 2Φ12 gives 2 × 113.1 ≈ 226.19; PresetFor matches stored areas against these to
        /// within 0.01 mm².
        /// </summary>
        public static readonly (string Label, double AreaMm2)[] JoistBars = new[]
        {
            ("1Φ10", 78.54), ("1Φ12", 113.1), ("2Φ10", 157.08),
            ("1Φ14", 153.94), ("2Φ12", 226.19), ("2Φ14", 307.88),
            ("2Φ16", 402.12),
        };
        /// <summary>
        /// Slab presets per metre width: one bar's area times 1000 over the spacing, e.g. Φ10@150
        /// gives 78.54 × 1000 / 150 ≈ 523.6 mm².
        /// </summary>
        public static readonly (string Label, double AreaMm2)[] StripBars = new[]
        {
            ("Φ8@200", 251.33), ("Φ10@200", 392.7),
            ("Φ10@150", 523.6), ("Φ12@200", 565.49),
            ("Φ12@150", 753.98),
        };
        /// <summary>
        /// Label and value pairs for the occupancy group; Residential, the first option, is also
        /// the selection when the settings carry no occupancy.
        /// </summary>
        static readonly (string Label, object Value)[] OccupancyOptions =
        {
            ("مسکونی و اداری", Occupancy.Residential), ("تجاری و فروشگاه", Occupancy.Commercial),
            ("اجتماعات با صندلی ثابت", Occupancy.AssemblyFixedSeats),
            ("اجتماعات بدون صندلی ثابت", Occupancy.AssemblyNoFixedSeats),
            ("تعمیرگاه، سالن ژیمناستیک و ورزشی", Occupancy.WorkshopGymnasiumSport),
            ("پارکینگ", Occupancy.Parking),
        };
        /// <summary>
        /// Sentinel for the continuity option that takes support conditions from the model; the
        /// Continuity handler tells it apart from Continuity enum values by its type.
        /// </summary>
        public static readonly object FromModelChoice = "FromModel";

        /// <summary>
        /// Owning view model: supplies display units, is told after each edit through
        /// PropertyAnswered, and decides which card is expanded.
        /// </summary>
        readonly FdvViewModel _owner;
        /// <summary>
        /// Keys of inputs still holding defaults; the caller's set instance is kept, so removals
        /// made here are seen by the caller too.
        /// </summary>
        readonly HashSet<string> _defaulted;
        bool _expanded;

        public ObservableCollection<ChoiceGroup> Groups { get; } = new ObservableCollection<ChoiceGroup>();
        /// <summary>
        /// Filled by Describe; empty until it first runs.
        /// </summary>
        public string EcClauseText { get; private set; } = "";
        public string EModelText { get; private set; } = "";
        public string AsMinText { get; private set; } = "";

        internal FdvPropertyVm(FdvViewModel owner, string name,
            IReadOnlyList<FloorPanel> panels, FloorSettings settings, HashSet<string> defaulted,
            BeamsUnder beams = null)
        {
            _owner = owner;
            Name = name;
            Panels = panels;
            Settings = settings;
            _defaulted = defaulted;
            // The first panel stands for the whole section: kind, system, joist flags and depths
            // are read from it, so the panel list must not be empty.
            var first = panels[0];
            Kind = first.Kind;
            // Computable when at least one panel is in a released system and was harvested without
            // a reason.
            Computable = panels.Any(p => p.System != FloorSystem.NotInFirstRelease
                                         && p.NotHarvestedReason == null);
            Beams = beams ?? new BeamsUnder();
            IsSteelDeck = first.System == FloorSystem.SteelDeck;
            IsJoist = first.System == FloorSystem.JoistDeck;
            IsJoistFromEngineer = first.JoistFromEngineer;
            // Unfilled covers deck joists without concrete and engineer-sized joists over an
            // unfilled deck; both need a topping thickness and f′c typed in (see NeedText).
            IsUnfilled = first.Kind == FloorKind.DeckUnfilledJoist
                         || (first.JoistFromEngineer && first.Kind == FloorKind.DeckUnfilled);
            SystemText = first.JoistFromEngineer
                ? "تیرچه (ابعاد بر اساس نظر مهندس طراح) روی " + SystemName(first.Kind)
                : IsSteelDeck ? (first.Kind == FloorKind.DeckSolid ? "دال توپر روی تیر فولادی" : "عرشه فولادی")
                : SystemName(first.Kind);
            // For a section that cannot be computed, the distinct reasons are joined, with a
            // fallback text for panels that carry no reason of their own.
            ReasonText = Computable ? "" : string.Join("؛ ",
                panels.Select(p => p.NotHarvestedReason ?? "در نسخه بعد").Distinct());
            PanelCountText = panels.Count.ToString(IC) + " پانل";

            // Steel decks and rows answered only through the beams beneath them ask for
            // occupancy, partitions and, with composite beams, shoring.
            if (IsSteelDeck || (!Computable && Beams.Count > 0))
            {
                Groups.Add(Group("Occupancy", "کاربری", OccupancyOptions, settings.Occupancy ?? Occupancy.Residential));
                Groups.Add(Group("Partitions", "تیغه تا زیر سقف",
                    new[] { ("ندارد", (object)false), ("دارد", true) }, settings.FullHeightPartitions));
                // Shoring only matters for composite beams, so this group appears only on steel
                // decks with at least one composite beam.
                if (IsSteelDeck && Beams.Composite > 0)
                {
                    const string pk = "Shored"; const string pt = "شمع‌بندی دال";
                    var pv = new (string, object)[] { ("بدون شمع", false), ("با شمع", true) };
                    // Built directly rather than through Group: its selection falls back to the
                    // model's shoring flag, it counts as default exactly while Settings.Shored is
                    // null, and its handler leaves _defaulted alone.
                    var g = new ChoiceGroup(pk, pt, pv,
                        settings.Shored ?? Beams.EtabsShored,
                        settings.Shored == null);
                    g.Picked += (s, e) => { Settings.Shored = (bool)g.Selected; Changed(); };
                    Groups.Add(g);
                }
                // An empty preset group keeps BarPresets non-null for bindings on cards without
                // concrete inputs.
                BarPresets = new ChoiceGroup("BarPreset", "", new (string, object)[0], null, false);
                return;
            }
            if (!Computable)
            {
                BarPresets = new ChoiceGroup("BarPreset", "", new (string, object)[0], null, false);
                return;
            }

            // Only a member kind still at its default is overridden, so a kind the user picked is
            // kept.
            if (_defaulted.Contains("MemberKind") && panels.All(p =>
                    p.Loads.Any(l => l.PatternType == PanelLoadPattern.RoofLive)))
                settings.MemberKind = MemberKind.FlatRoof; // Roof-live loads on every panel imply a roof.

            Groups.Add(Group("Occupancy", "کاربری", OccupancyOptions, settings.Occupancy ?? Occupancy.Residential));
            Groups.Add(Group("MemberKind", "نوع عضو",
                new[] { ("کف", (object)MemberKind.GeneralFloor), ("بام مسطح", MemberKind.FlatRoof) }, settings.MemberKind));
            Groups.Add(Group("Attachment", "اجزای غیرسازه‌ای",
                new[] { ("متصل نیست", (object)Attachment.Free), ("متصل؛ آسیب نمی‌بیند", Attachment.NonStructural),
                        ("متصل؛ آسیب‌پذیر", Attachment.NonStructuralFragile) }, settings.Attachment));
            Groups.Add(Group("Partitions", "تیغه تا زیر سقف",
                new[] { ("ندارد", (object)false), ("دارد", true) }, settings.FullHeightPartitions));
            var supports = new List<(string, object)>
            {
                ("دو سر ساده", (object)Continuity.SimpleSimple), ("یک سر پیوسته", Continuity.FixedSimple),
                ("دو سر پیوسته", Continuity.FixedFixed), ("طره", Continuity.Cantilever),
            };
            // The from-model option is offered only for joists; slabs pick a fixed support
            // condition.
            if (IsJoist) supports.Add((FromModelLabel, FromModelChoice));
            // With ContinuityFromModel set, the sentinel is preselected, otherwise the stored enum
            // value.
            Groups.Add(Group("Continuity", IsJoist ? "تکیه‌گاه تیرچه" : "تکیه‌گاه دال",
                supports.ToArray(),
                IsJoist && settings.ContinuityFromModel ? (object)FromModelChoice : settings.Continuity));

            var presets = IsJoist ? JoistBars : StripBars;
            // Each option's value is its label, so the Picked handler looks the area up by label;
            // the preselection is the preset matching the stored As, and this group is never
            // marked default.
            BarPresets = new ChoiceGroup("BarPreset", "", presets.Select(b => (b.Label, (object)b.Label)),
                PresetFor(settings.AsBottom), false);
            // A picked rebar is the answer; the area box stays the editable truth.
            BarPresets.Picked += (s, e) =>
            {
                var b = presets.First(p => p.Label == (string)BarPresets.Selected);
                SetAs(b.AreaMm2);
            };

            // An engineer-sized joist starts from the model's rib width until a width is typed.
            if (IsJoistFromEngineer)
            {
                // A joist width still at its default follows the model's rib width, e.g. rib
                // widths of 120 at the top and 100 at the bottom give 110 mm.
                if (_defaulted.Contains("JoistBw")) Settings.JoistWidthMm = ModelRibWidth;
                // The rib weight choice is skipped for unfilled sections, leaving RibWeight null
                // and HasRibWeight false.
                if (!IsUnfilled)
                    RibWeight = Group("RibWeight", "وزن بتن تیرچه",
                        new[] { ("اضافه شود", (object)false), ("در بار مرده مدل هست", (object)true) },
                        settings.RibWeightInDeadLoad);
            }

            // Defaulted depths are set last, after the joist settings above, because DefaultD
            // reads the joist depth.
            if (_defaulted.Contains("d"))
                Settings.DBottomFromTop = DefaultD();
            // A defaulted top-bar depth starts at 25 mm from the top.
            if (_defaulted.Contains("dTop"))
                Settings.DTopFromTop = 25;
        }

        public bool IsSteelDeck { get; }
        public BeamsUnder Beams { get; }
        /// <summary>
        /// True for cards answered either through their own panels or through the beams beneath
        /// them.
        /// </summary>
        public bool HasAnswers => Computable || Beams.Count > 0;
        public bool ShowConcreteInputs => Computable && !IsSteelDeck;
        public bool ShoredEffective
        {
            // The user's shoring choice wins; null falls back to the model's shored flag.
            get => Settings.Shored ?? Beams.EtabsShored;
        }
        public string BeamsText
        {
            get
            {
                // With no beams, steel decks report that none were found and other cards show
                // nothing.
                if (Beams.Count == 0)
                    return IsSteelDeck ? "تیر فولادی زیر این عرشه یافت نشد" : "";
                var first = Panels[0];
                var slab = !IsSteelDeck ? "" : first.Kind == FloorKind.DeckSolid
                    ? string.Format(IC, "دال {0:0.#} میلی‌متری؛ ", first.SlabDepth)
                    : string.Format(IC, "دال {0:0.#} میلی‌متری روی کنگره {1:0.#} میلی‌متری در فاصله {2:0.#}؛ ",
                        first.SlabDepth, first.RibDepth, first.RibSpacing);
                // f′c is shown only for steel decks with a positive strength; the negated
                // comparison also drops NaN.
                var concreteText = !IsSteelDeck || !(first.FcMpa > 0) ? "" : string.Format(IC, "بتن f′c = {0:0.#} MPa؛ ", first.FcMpa);
                var count = string.Format(IC, "{0} تیر فولادی", Beams.Count)
                    + (Beams.Composite > 0 ? string.Format(IC, "، {0} با طراحی مختلط", Beams.Composite) : "");
                return slab + concreteText + count + (IsSteelDeck ? "؛ خود دال بررسی نمی‌شود: کنترل روی تیرها" : "؛ پاسخ‌های این کارت برای تیرهای فولادی زیر آن است");
            }
        }

        public bool IsJoistFromEngineer { get; }
        // Whether the joist concrete's weight is to be added or is already in the model's dead load.
        public ChoiceGroup RibWeight { get; }
        public bool HasRibWeight => RibWeight != null;
        // The model's rib width: the mean of its top and bottom widths.
        double ModelRibWidth => (Panels[0].RibWidthTop + Panels[0].RibWidthBottom) / 2.0;
        public string JoistDepthText
        {
            // Zero or less shows as an empty box, so the input reads as unanswered.
            get => Settings.JoistDepthMm > 0 ? Settings.JoistDepthMm.ToString("0.#", IC) : "";
            set => SetNum(value, "JoistH", v => Settings.JoistDepthMm = v);
        }
        public string JoistWidthText
        {
            get => Settings.JoistWidthMm > 0 ? Settings.JoistWidthMm.ToString("0.#", IC) : "";
            set => SetNum(value, "JoistBw", v => Settings.JoistWidthMm = v);
        }
        public bool JoistWidthIsDefault => IsJoistFromEngineer && _defaulted.Contains("JoistBw");
        public string JoistModelText
        {
            get
            {
                if (!IsJoistFromEngineer) return "";
                var first = Panels[0];
                var text = string.Format(IC,
                    "در مدل: ریب {0:0.#} میلی‌متری با عرض {1:0.#} در فاصله {2:0.#} میلی‌متر، فقط برای توزیع بار.",
                    first.RibDepth, ModelRibWidth, first.RibSpacing);
                // The same-name frame section is mentioned only when both its width and depth are
                // positive.
                if (first.SameNameFrameB > 0 && first.SameNameFrameD > 0)
                    text += string.Format(IC, " در مدل مقطع تیری با همین نام هست: عرض {0:0.#} و ارتفاع {1:0.#} میلی‌متر.",
                        first.SameNameFrameB, first.SameNameFrameD);
                return text;
            }
        }

        public string Name { get; }
        public IReadOnlyList<FloorPanel> Panels { get; }
        public FloorSettings Settings { get; }
        public FloorKind Kind { get; }
        public bool Computable { get; }
        public bool IsJoist { get; }
        public bool IsUnfilled { get; }
        public string SystemText { get; }
        public string ReasonText { get; }
        public string PanelCountText { get; }
        public ChoiceGroup BarPresets { get; }
        public IReadOnlyCollection<string> Defaulted => _defaulted;
        public bool IsExpanded
        {
            get => _expanded;
            // The toggle texts derive from IsExpanded, so they are raised along with it.
            set { _expanded = value; Raise(); Raise(nameof(ToggleText)); Raise(nameof(ToggleName)); }
        }
        public string ToggleText => IsExpanded ? "بستن" : "ورودی‌ها";
        public string ToggleName => IsExpanded ? "بستن ورودی‌های " + Name : "ورودی‌های " + Name;
        /// <summary>
        /// Passing null to the owner collapses this card and passing this expands it; a new Relay
        /// is made on each read.
        /// </summary>
        public ICommand ToggleCommand => new Relay(() => _owner.Expand(IsExpanded ? null : this));

        public string SummaryText
        {
            get
            {
                if (!HasAnswers) return "";
                // Steel-deck and beams-only cards summarise occupancy, shoring when that group
                // exists, and partitions; FullLabel needs each named group to exist with one
                // checked option.
                if (!ShowConcreteInputs)
                {
                    var steel = new List<string> { FullLabel("Occupancy") };
                    if (Groups.Any(g => g.Key == "Shored")) steel.Add(FullLabel("Shored"));
                    if (Settings.FullHeightPartitions) steel.Add("تیغه تا سقف");
                    return string.Join("، ", steel) + (AnyDefault ? "؛ برخی پیش‌فرض" : "");
                }
                var list = new List<string> { FullLabel("Occupancy"), FullLabel("Continuity") };
                // For engineer-sized joists the depth, or its absence, goes first in the list.
                if (IsJoistFromEngineer)
                    list.Insert(0, Settings.JoistDepthMm > 0
                        ? "ارتفاع تیرچه " + Settings.JoistDepthMm.ToString("0.#", IC) + " میلی‌متر"
                        : "بدون ابعاد تیرچه");
                if (Settings.FullHeightPartitions) list.Add("تیغه تا سقف");
                list.Add(Settings.AsBottom > 0
                    ? "As " + U.AreaText0(Settings.AsBottom) + " " + U.AreaUnit
                    : "بدون آرماتور پایین");
                return string.Join("، ", list) + (AnyDefault ? "؛ برخی پیش‌فرض" : "");
            }
        }
        public string BarsTitle => IsJoist ? "آرماتور پایین هر تیرچه" : "آرماتور پایین در هر متر";
        /// <summary>
        /// Top bars are asked for with any non-simple support, or with from-model continuity once
        /// at least one panel is continuous; from-model stores SimpleSimple, so only the second
        /// clause applies then.
        /// </summary>
        public bool ShowTopBars =>
            Computable && (Settings.Continuity != Continuity.SimpleSimple
                           || (Settings.ContinuityFromModel && ContinuousPanels > 0));

        public int ContinuousPanels => _continuousPanels;
        int _continuousPanels;
        /// <summary>
        /// Called by the owner with the number of panels having a continuous end; raises every
        /// property that depends on that count.
        /// </summary>
        internal void SetContinuousPanels(int n)
        {
            _continuousPanels = n;
            Raise(nameof(ContinuousPanels)); Raise(nameof(ShowTopBars));
            Raise(nameof(TopBarsMissing)); Raise(nameof(NeedText)); Raise(nameof(NeedsInput));
            Raise(nameof(ContinuityText)); Raise(nameof(HasContinuityText));
        }
        public bool HasContinuityText => ContinuityText.Length > 0;
        /// <summary>
        /// Three texts: no panel continuous, all of them (count at least the panel count), or some,
        /// e.g. 3 of 5 panels.
        /// </summary>
        public string ContinuityText =>
            !Computable || !Settings.ContinuityFromModel ? ""
            : _continuousPanels == 0
                ? "هیچ پانلی از این مقطع پانل تیرچه مجاور ندارد؛ همه دو سر ساده بررسی می‌شوند."
                : _continuousPanels >= Panels.Count
                    ? string.Format(IC,
                        "هر {0} پانل این مقطع دست‌کم یک سر پیوسته دارند؛ آرماتور بالای تکیه‌گاه برای آن‌ها لازم است.",
                        _continuousPanels)
                    : string.Format(IC,
                        "{0} پانل از {1} پانل این مقطع دست‌کم یک سر پیوسته دارند؛ آرماتور بالای تکیه‌گاه برای آن‌ها لازم است.",
                        _continuousPanels, Panels.Count);
        public const string FromModelLabel = "پیوسته به پانل‌های مجاور (از مدل)";
        public string TopBarsTitle => IsJoist
            ? "آرماتور بالای تکیه‌گاه هر تیرچه" : "آرماتور بالای تکیه‌گاه در هر متر";
        public const string TopBarsHint =
            "برای این تکیه‌گاه، آرماتور بالای تکیه‌گاه را وارد کنید؛ بدون آن پانل‌ها بررسی نمی‌شوند.";
        /// <summary>
        /// The negated comparison treats zero, negative and NaN areas alike as missing.
        /// </summary>
        public bool TopBarsMissing => ShowTopBars && !(Settings.AsTopSupport > 0);

        FdvUnits U => _owner.Units;
        public string AreaUnit => U.AreaUnit;
        public string StressUnit => U.StressUnit;
        public string LoadBarsTitle => "بارهای سرویس هر پانل (" + U.LoadUnit + ")، با یک مقیاس برای همه مقطع‌ها";

        public string AsText
        {
            get => Settings.AsBottom > 0 ? U.AreaText(Settings.AsBottom) : "";
            // The typed area is in display units and converted to mm² through SetAs; an unparsable
            // or negative entry changes nothing and re-raises AsText so the box shows the stored
            // value again.
            set { double v; if (TryNum(value, out v) && v >= 0) SetAs(U.AreaToMm2(v)); else Raise(nameof(AsText)); }
        }
        public string DText
        {
            get => Settings.DBottomFromTop.ToString("0.#", IC);
            set => SetNum(value, "d", v => Settings.DBottomFromTop = v);
        }
        public string AsTopText
        {
            get => Settings.AsTopSupport > 0 ? U.AreaText(Settings.AsTopSupport) : "";
            // Typed area in display units is stored in mm²; SetNum rejects unparsable or negative
            // text.
            set => SetNum(value, "AsTop", v => Settings.AsTopSupport = U.AreaToMm2(v));
        }
        public string DTopText
        {
            get => Settings.DTopFromTop.ToString("0.#", IC);
            set => SetNum(value, "dTop", v => Settings.DTopFromTop = v);
        }
        public string FyText
        {
            get => U.StressText(Settings.FyMpa, "0.#");
            // Typed stress in display units is stored in MPa.
            set => SetNum(value, "fy", v => Settings.FyMpa = U.StressToMpa(v));
        }
        public string ToppingText
        {
            get => Settings.ToppingMm > 0 ? Settings.ToppingMm.ToString("0.#", IC) : "";
            set => SetNum(value, "Topping", v => Settings.ToppingMm = v);
        }
        public string FcText
        {
            get => Settings.ConcreteFcMpa > 0 ? U.StressText(Settings.ConcreteFcMpa, "0.#") : "";
            set => SetNum(value, "Fc", v => Settings.ConcreteFcMpa = U.StressToMpa(v));
        }
        public bool DIsDefault => _defaulted.Contains("d");
        public bool FyIsDefault => _defaulted.Contains("fy");
        /// <summary>
        /// Only computable cards with concrete inputs can need input, since NeedText is empty
        /// otherwise.
        /// </summary>
        public bool NeedsInput => Computable && NeedText.Length > 0;
        public string NeedText
        {
            get
            {
                if (!ShowConcreteInputs) return "";
                var list = new List<string>();
                if (IsJoistFromEngineer && !(Settings.JoistDepthMm > 0)) list.Add("ارتفاع تیرچه");
                if (IsJoistFromEngineer && !(Settings.JoistWidthMm > 0)) list.Add("عرض جان تیرچه");
                // Unfilled sections need both topping and f′c; missing either adds the pair once.
                if (IsUnfilled && (!(Settings.ToppingMm > 0) || !(Settings.ConcreteFcMpa > 0)))
                    list.Add("ضخامت دال رویه و مقاومت بتن");
                if (!(Settings.AsBottom > 0)) list.Add("آرماتور پایین");
                if (ShowTopBars && !(Settings.AsTopSupport > 0)) list.Add("آرماتور بالای تکیه‌گاه");
                return list.Count == 0 ? "" : "تعیین نشده: " + string.Join("، ", list);
            }
        }
        /// <summary>
        /// The property pattern on RibWeight also yields false when it is null.
        /// </summary>
        public bool AnyDefault => Groups.Any(g => g.IsDefault) || DIsDefault || FyIsDefault
                                  || JoistWidthIsDefault || RibWeight is { IsDefault: true };

        // Residential/office and commercial occupancies count as ordinary buildings.
        public static bool IsOrdinary(Occupancy? o) =>
            o == Occupancy.Residential || o == Occupancy.Commercial;
        public bool OrdinaryRows => IsOrdinary(Settings.Occupancy);
        public string RowsHint => OrdinaryRows
            ? "برای ساختمان‌های متعارف مسکونی، اداری و تجاری، حد خیز آنی بار زنده کف و حد خیز پس از اتصال کافی است؛ نوع عضو و اجزای غیرسازه‌ای فقط در کاربری‌های دیگر حد را تغییر می‌دهند."
            : "حد خیز از نوع عضو (کف یا بام) و از اجزای غیرسازه‌ای متصل تعیین می‌شود.";

        public bool BelowAsMin { get; private set; }
        public SketchModel Sketch { get; private set; }

        static bool TryNum(string s, out double v) => NumberText.TryParse(s, out v);

        // A copy of the settings for one evaluation, with the given ψ and duration and the
        // effective shoring; the live settings stay editable underneath.
        internal FloorSettings Effective(double? psi, SustainedDuration duration) =>
            new FloorSettings
            {
                AsBottom = Settings.AsBottom, DBottomFromTop = Settings.DBottomFromTop,
                AsTopSupport = Settings.AsTopSupport, DTopFromTop = Settings.DTopFromTop, FyMpa = Settings.FyMpa,
                Psi = psi, Duration = duration,
                Occupancy = Settings.Occupancy, Continuity = Settings.Continuity,
                ContinuityFromModel = Settings.ContinuityFromModel, Attachment = Settings.Attachment,
                OrdinaryBuildingShortcut = IsOrdinary(Settings.Occupancy),
                FullHeightPartitions = Settings.FullHeightPartitions, MemberKind = Settings.MemberKind,
                ToppingMm = Settings.ToppingMm,
                ConcreteFcMpa = Settings.ConcreteFcMpa, ConcreteUnitWeightKgM3 = Settings.ConcreteUnitWeightKgM3,
                JoistDepthMm = Settings.JoistDepthMm, JoistWidthMm = Settings.JoistWidthMm,
                RibWeightInDeadLoad = Settings.RibWeightInDeadLoad,
                Shored = ShoredEffective
            };

        /// <summary>
        /// Fills the Ec, model E and As,min texts, the below-minimum flag and the section sketch
        /// from an evaluated mapping; a null mapping or input sets the texts to a dash and clears
        /// the flag and sketch.
        /// </summary>
        internal void Describe(PanelMapping m)
        {
            var input = m?.Input;
            if (input != null)
            {
                // Ec comes from f′c, the mapping's Ec rule and the concrete unit weight.
                double ec = ConcreteMaterial.Ec(input.FcMpa, input.EcRule, input.UnitWeightKgM3);
                EcClauseText = "Ec = " + U.ModulusText(ec) + " " + U.StressUnit;
                double modelE = Panels[0].ModelEMpa;
                // The model's E is shown only when positive and the section is filled; unfilled
                // sections show a dash.
                EModelText = modelE > 0 && !IsUnfilled
                    ? "E = " + U.ModulusText(modelE) + " " + U.StressUnit : "—";
                // Joists use the beam-or-joist minimum from f′c, fy, web width and d; slabs use
                // the one-way slab minimum from strip width and total height.
                double asMin = IsJoist
                    ? MinimumReinforcement.BeamOrJoist(input.FcMpa, input.FyMpa, input.Section.WebWidth, Settings.DBottomFromTop)
                    : MinimumReinforcement.OneWaySlab(input.Section.FlangeWidth, input.Section.Height);
                AsMinText = "As,min = " + U.AreaText0(asMin) + " " + U.AreaUnit;
                // Flagged only when an area has been entered; a zero As is reported as missing by
                // NeedText instead.
                BelowAsMin = Settings.AsBottom > 0 && Settings.AsBottom < asMin;
                Sketch = new SketchModel
                {
                    Bf = input.Section.FlangeWidth, Tf = input.Section.FlangeThickness,
                    Bw = input.Section.WebWidth, H = input.Section.Height,
                    D = Settings.DBottomFromTop, As = Settings.AsBottom,
                    IsStrip = !IsJoist,
                    AsLabel = Settings.AsBottom > 0 ? "As " + U.AreaText0(Settings.AsBottom) + " " + U.AreaUnit : null
                };
            }
            else { EModelText = AsMinText = EcClauseText = "—"; BelowAsMin = false; Sketch = null; }
            RaiseAll();
        }

        // Service loads per panel, grouped where self-weight, dead and live agree to two
        // decimals; the most common group comes first.
        public bool HasLoads => LoadGroups.Count > 0;
        public IReadOnlyList<LoadGroup> LoadGroups { get; private set; } = Array.Empty<LoadGroup>();
        /// <summary>
        /// Panels whose rounded loads match share one group, shown through its first member; equal
        /// counts are ordered by heavier total. E.g. own loads 3.001 and 3.004 with equal dead and
        /// live both round to 3.00 and form one group of two.
        /// </summary>
        internal void SetLoads(IEnumerable<LoadBreakdown> loads, double scaleKPa)
        {
            LoadGroups = loads
                .GroupBy(b => (Math.Round(b.OwnKPa, 2), Math.Round(b.DeadKPa, 2), Math.Round(b.LiveKPa, 2)))
                .OrderByDescending(g => g.Count()).ThenByDescending(g => g.First().TotalKPa)
                .Select(g => new LoadGroup(g.First(), g.Count(), scaleKPa, U)).ToList();
            Raise(nameof(LoadGroups));
            Raise(nameof(HasLoads));
        }

        // Accepts every default still standing on this card.
        internal void ConfirmAllDefaults()
        {
            // ToList takes a snapshot first, so the loop does not enumerate the live query while
            // Confirm runs.
            foreach (var g in Groups.Where(g => g.IsDefault).ToList()) g.Confirm();
            if (RibWeight != null && RibWeight.IsDefault) RibWeight.Confirm();
            // The non-short-circuit | makes every Remove run, and Changed fires once if any key
            // went; JoistBw is removed only for engineer-sized joists because && short-circuits.
            if (_defaulted.Remove("d") | _defaulted.Remove("fy") | _defaulted.Remove("dTop")
                | (IsJoistFromEngineer && _defaulted.Remove("JoistBw"))) Changed();
        }

        // Default effective depth: the total depth less 30 mm for a joist, 25 mm for a slab.
        double DefaultD()
        {
            var first = Panels[0];
            // The rib is the engineer's joist depth when sized by the engineer, otherwise the
            // model's rib depth.
            double rib = IsJoistFromEngineer ? Settings.JoistDepthMm : first.RibDepth;
            // Joist total depth is topping (unfilled) or slab plus rib; a slab uses its slab depth
            // alone.
            double top = IsJoist ? (IsUnfilled ? Settings.ToppingMm : first.SlabDepth) + rib : first.SlabDepth;
            // E.g. a 50 mm slab on a 200 mm rib gives 250 − 30 = 220 mm, a 150 mm slab gives 125
            // mm; the result never goes below zero.
            return Math.Max(top - (IsJoist ? 30 : 25), 0);
        }

        /// <summary>
        /// Makes a group marked default while its key is in _defaulted; picking writes the
        /// selection to the matching setting, drops the key and calls Changed.
        /// </summary>
        ChoiceGroup Group(string key, string title, (string Label, object Value)[] options, object selected)
        {
            var g = new ChoiceGroup(key, title, options, selected, _defaulted.Contains(key));
            g.Picked += (s, e) =>
            {
                switch (key)
                {
                    // Occupancy also refreshes the ordinary-building shortcut that Effective
                    // passes on.
                    case "Occupancy": Settings.Occupancy = (Occupancy)g.Selected; Settings.OrdinaryBuildingShortcut = IsOrdinary(Settings.Occupancy); break;
                    case "MemberKind": Settings.MemberKind = (MemberKind)g.Selected; break;
                    case "Attachment": Settings.Attachment = (Attachment)g.Selected; break;
                    case "Partitions": Settings.FullHeightPartitions = (bool)g.Selected; break;
                    case "Continuity":
                        // Any non-enum selection is the from-model sentinel, stored as
                        // SimpleSimple with ContinuityFromModel set.
                        if (g.Selected is Continuity c) { Settings.Continuity = c; Settings.ContinuityFromModel = false; }
                        else { Settings.Continuity = Continuity.SimpleSimple; Settings.ContinuityFromModel = true; }
                        break;
                    case "RibWeight": Settings.RibWeightInDeadLoad = (bool)g.Selected; break;
                }
                _defaulted.Remove(key);
                Changed();
            };
            return g;
        }

        /// <summary>
        /// An area of zero or less puts As back among the defaults; the preset display follows the
        /// new area.
        /// </summary>
        void SetAs(double v)
        {
            Settings.AsBottom = v;
            if (v > 0) _defaulted.Remove("As"); else _defaulted.Add("As");
            BarPresets.Show(PresetFor(v));
            Changed();
        }

        /// <summary>
        /// Accepts only non-negative numbers: applies the value, drops the field's default key and
        /// propagates; otherwise raises every property so bound boxes show the stored values again.
        /// </summary>
        void SetNum(string text, string field, Action<double> apply)
        {
            double v;
            if (TryNum(text, out v) && v >= 0) { apply(v); _defaulted.Remove(field); Changed(); }
            else RaiseAll();
        }

        // A defaulted d follows the section, so every change re-derives it.
        void Changed()
        {
            // Re-derived before the owner is notified, so the owner sees the depth that matches
            // the current section.
            if (_defaulted.Contains("d")) Settings.DBottomFromTop = DefaultD();
            _owner.PropertyAnswered(this);
            RaiseAll();
        }

        object PresetFor(double area)
        {
            var presets = IsJoist ? JoistBars : StripBars;
            // With no preset within 0.01 mm², FirstOrDefault yields a default tuple whose Label is
            // null, and that null is the selection.
            return presets.FirstOrDefault(b => Math.Abs(b.AreaMm2 - area) < 0.01).Label;
        }

        /// <summary>
        /// Label of the checked option in the group with this key.
        /// </summary>
        string FullLabel(string key) =>
            Groups.First(g => g.Key == key).Options.First(o => o.IsChecked).Label;

        // Persian name of a floor kind.
        public static string SystemName(FloorKind k)
        {
            // Kinds not listed fall to a generic label.
            switch (k)
            {
                case FloorKind.DeckFilledJoist: return "تیرچه روی عرشه با بتن";
                case FloorKind.DeckUnfilledJoist: return "تیرچه روی عرشه بدون بتن";
                case FloorKind.MembraneOneWay: return "دال یک‌طرفه";
                case FloorKind.Membrane: return "دال غشایی دوطرفه";
                case FloorKind.SlabShellThin: return "دال (المان پوسته نازک)";
                case FloorKind.SlabShellThick: return "دال (المان پوسته ضخیم)";
                case FloorKind.Ribbed: return "دال مجوف";
                case FloorKind.Waffle: return "دال وافل";
                case FloorKind.Drop: return "کتیبه ستون";
                case FloorKind.DeckFilled: return "عرشه با بتن";
                case FloorKind.DeckUnfilled: return "عرشه بدون بتن";
                case FloorKind.DeckSolid: return "دال توپر روی عرشه";
                default: return "نامشخص";
            }
        }
    }
}
