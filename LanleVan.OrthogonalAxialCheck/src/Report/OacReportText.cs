/*
 * Builds the Persian wording, column orders and code citations for the axial-capacity report. The
 * constants and the Mixed citation builders supply fixed headings and clause references. Methods
 * such as TriggersIntroFor, Inputs and MethodFor read an OacViewModel and pick 5th- or 4th-edition
 * wording by vm.IsEd5. SteelLines, SteelILines, ConcreteLines and DemandLine turn a section, its
 * AxialCapacity, a demand and OacUnits into KvLine rows, each holding a label, a value and a
 * citation. Stack headers and cells follow one left-to-right order, and a perStorey flag removes
 * the governing-storey column from the groups and the cells alike.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;
using LanleVan.OrthogonalAxialCheck.Evaluation;
using LanleVan.OrthogonalAxialCheck.Harvest;
using LanleVan.OrthogonalAxialCheck.Ui;
using Dalnoro.FeatureKit.Report.Word;

namespace LanleVan.OrthogonalAxialCheck.Report
{
    /// <summary>Persian text, fixed column orders and the code citations of the Word report and the in-app drill-downs.</summary>
    public static class OacReportText
    {
        /// <summary>The code name of the report on the 5th edition.</summary>
        public const string C2800 = "استاندارد 2800 ویرایش 5";

        /// <summary>
        /// The 4th-edition counterpart of C2800, with the same form and a different edition number.
        /// </summary>
        public const string C2800Ed4 = "استاندارد 2800 ویرایش 4";

        public const string DocTitle = "کنترل ضابطه 20 درصد ظرفیت محوری ستون";
        public const string ModelLabel = "مدل";
        public const string DateLabel = "تاریخ";
        public const string RunningHeader = "کنترل ستون\u200cهای محل تقاطع";

        public const string BuildingHeading = "نتیجه برای ساختمان";
        public const string InputsHeading = "داده\u200cها و روش";
        public const string ExcludedCasesLabel = "حالت\u200cهای کنار گذاشته شده به انتخاب مهندس";
        public const string StacksHeading = "همه ستون\u200cها";

        public const string ColumnWord = "ستون ";

        public const string NotCheckedPrefix = "بررسی نشد: ";
        /// <summary>
        /// Three headers, one for each text argument of the TriggerLine entries that Triggers
        /// builds; the fourth argument, the nullable flag, has no header of its own.
        /// </summary>
        public static readonly string[] TriggerHeaders = { "حالت", "شرط", "در این پروژه" };
        public const string SteelHeading = "ظرفیت محوری (فولاد)";
        public const string ConcreteHeading = "ظرفیت محوری (بتن)";
        public const string DemandHeading = "نیروی محوری زلزله";
        public const string RatiosHeading = "نسبت\u200cها";

        public const string DirX = "امتداد X";
        public const string DirY = "امتداد Y";

        public const string ModeFlexural22 = "کمانش خمشی حول محور ۲۲ (ضعیف)";
        public const string ModeFlexural33 = "کمانش خمشی حول محور ۳۳ (قوی)";
        public const string ModeTorsional = "کمانش پیچشی حول محور طولی";

        // The stack-table column groups and their sub-headers.
        public static readonly (string Group, string[] Sub)[] StackGroups =
        {
            ("ظرفیت", new[] { "فشاری", "کششی" }),
            ("حداکثر نیروی زلزله", new[] { "X", "Y" }),
            ("نسبت نیروی محوری به ظرفیت", new[] { "X فشاری", "X کششی", "Y فشاری", "Y کششی" }),
            ("حالت حاکم", new[] { "الگوی بار", "طبقه" }),
        };

        /// <summary>
        /// Two trailing headers placed after the stack groups; StackLtrCells produces no cells for
        /// them.
        /// </summary>
        public static readonly string[] StackTailHeaders = { "در تقاطع", "نتیجه" };

        /// <summary>
        /// Three ratio-table headers, of which the first is the empty string.
        /// </summary>
        public static readonly string[] RatioHeaders = { "", "فشاری", "کششی" };
        /// <summary>
        /// Four labels in the same order as the ratio cells RatioXc, RatioXt, RatioYc and RatioYt
        /// in StackLtrCells, and as the sub-headers of the third StackGroups entry.
        /// </summary>
        public static readonly string[] BarLabels = { "X فشاری", "X کششی", "Y فشاری", "Y کششی" };

        public const string SketchCaption = "پلان اتصال\u200cها در انتهای حاکم ستون: تیر گیردار خط پر، تیر مفصلی خط\u200cچین با دایره مفصل، مهاربند خط دوتایی، دیوار نوار پهن.";
        /// <summary>
        /// The 0.16 and 0.20 thresholds appear here only as caption text; nothing in this class
        /// applies them.
        /// </summary>
        public const string BarsCaption = "چهار نسبت در برابر خط\u200cچین 0.20: سبز کمتر از 0.16، زرد تا 0.20، قرمز از 0.20 به بالا.";

        // Numbers are always written with the invariant culture.
        public static string F(double v, string fmt) => double.IsNaN(v) ? "—" : v.ToString(fmt, IC);
        /// <summary>
        /// Used by F and by every numeric ToString in this class, so decimal points and digits
        /// never follow the machine's locale. F also prints a dash for NaN instead of "NaN".
        /// </summary>
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        // Code citations of the seismic standard, 5th and 4th edition.
        public static Mixed Std(string clause) => new Mixed().T("استاندارد 2800 ویرایش 5، بند ").C(clause);

        /// <summary>
        /// Mirrors Std with the 4th-edition prefix; C marks the clause number so that it sits apart
        /// from the running text.
        /// </summary>
        public static Mixed Std4(string clause) => new Mixed().T("استاندارد 2800 ویرایش 4، بند ").C(clause);

        /// <summary>
        /// Like every expression-bodied Mixed property here, this returns a new instance on each
        /// read. Callers such as TriggersIntro keep appending with T, L, C or Add, and without a
        /// fresh instance those appends would pile up on one shared object.
        /// </summary>
        public static Mixed Heading => new Mixed()
            .T("کنترل ضابطه 20 درصد ظرفیت محوری ستون برای الزامی شدن ").L("100-30");

        /// <summary>
        /// Clause and equation citations for the steel drill-down rows. Each row is a chain of T
        /// text runs and C clause runs.
        /// </summary>
        public static Mixed SteelCompression => new Mixed().T("مبحث ۱۰، بند ").C("۱۰-۲-۴-۳").T(" و رابطه ").C("۱۰-۲-۴-۴");
        public static Mixed SteelTorsional => new Mixed().T("مبحث ۱۰، بند ").C("۱۰-۲-۴-۴").T(" (الف) و رابطه ").C("۱۰-۲-۴-۵");
        public static Mixed SteelModes => new Mixed().T("مبحث ۱۰، جدول ").C("۱۰-۲-۴-۱").T(" حالت ۱");
        public static Mixed SteelTension => new Mixed().T("مبحث ۱۰، بند ").C("۱۰-۲-۳-۴").T(" (الف)");
        public static Mixed SteelLimits => new Mixed().T("مبحث ۱۰، جدول ").C("۱۰-۲-۲-۲").T("؛ پهنا: بند ").C("۱۰-۲-۲-۴");
        public static Mixed SteelFlangeLimit => new Mixed().T("مبحث ۱۰، جدول ").C("۱۰-۲-۲-۱").T(" حالت ۱؛ پهنا: بند ").C("۱۰-۲-۲-۳");
        public static Mixed SteelWebLimit => new Mixed().T("مبحث ۱۰، جدول ").C("۱۰-۲-۲-۲").T(" حالت ۵؛ ارتفاع: بند ").C("۱۰-۲-۲-۴");
        public static Mixed ConcreteCompression => new Mixed().T("مبحث ۹، رابطه\u200cهای ").C("۹-۸-۵").T(" و ").C("۹-۸-۶").T("؛ ضریب کاهش: جدول ").C("۹-۷-۲");
        public static Mixed ConcreteTension => new Mixed().T("مبحث ۹، بند ").C("۹-۸-۳-۴-۱").T(" و رابطه ").C("۹-۸-۷").T("؛ سقف تنش تسلیم: جدول ").C("۹-۴-۴").T("؛ ضریب کاهش: جدول ").C("۹-۷-۲");

        /// <summary>The report's date stamp.</summary>
        public static string Date(DateTime now) => now.ToString("yyyy/MM/dd HH:mm", IC);

        /// <summary>Section 3's opening paragraph on the 5th edition; the 4th edition's is cited at 3-1-4.</summary>
        public static Mixed TriggersIntro => Std("3-6-2").T(
            " در چهار حالت زیر، اثر زلزله دو امتداد متعامد باید با هم دیده شود: با اعمال زلزله در امتدادی که بیشترین اثر را ایجاد کند، یا با جمع 100 درصد نیروی زلزله هر امتداد با 30 درصد امتداد عمود. «الزامی» در این گزارش به همین معناست:");

        /// <summary>
        /// The 5th edition reuses TriggersIntro, which cites 3-6-2 and introduces four cases. Other
        /// editions cite 3-1-4 and introduce two cases, which matches the two-line list that
        /// Triggers returns for them.
        /// </summary>
        public static Mixed TriggersIntroFor(OacViewModel vm) => vm.IsEd5
            ? TriggersIntro
            : Std4("3-1-4").T(
                " در دو حالت زیر، اثر زلزله دو امتداد عمود بر هم باید با هم دیده شود: با اعمال زلزله در امتدادی که بیشترین اثر را ایجاد کند، یا با ترکیب 100 درصد نیروی زلزله هر امتداد با 30 درصد امتداد عمود. «الزامی» در این گزارش به همین معناست:");

        /// <summary>
        /// An empty list yields a fixed sentence in place of names. Otherwise the names are joined
        /// with the Persian comma, so a list of A and B reads "A، B".
        /// </summary>
        private static string Ed4Here(OacViewModel vm) => vm.Ed4IrregularityNames.Count == 0
            ? "هیچ نامنظمی در پلان علامت نخورده است"
            : string.Join("، ", vm.Ed4IrregularityNames);

        /// <summary>Section 3's lines as the project reads them.</summary>
        public static IReadOnlyList<TriggerLine> Triggers(OacViewModel vm) => !vm.IsEd5 ? new[]
        {
            new TriggerLine("الف", "ساختمان نامنظم در پلان: نامنظمی هندسی، پیچشی، در دیافراگم یا خارج از صفحه، یا سیستم\u200cهای غیر موازی",
                Ed4Here(vm), vm.WholeBuilding),
            new TriggerLine("ب", "ستون\u200cهای واقع در محل تقاطع دو یا چند سیستم مقاوم باربر جانبی، مگر بار محوری ناشی از زلزله در هر یک از دو امتداد کمتر از 20 درصد ظرفیت بار محوری ستون باشد",
                "موضوع این گزارش: " + vm.RequiredCount.ToString(IC) + " ستون از " + vm.ConfirmedCount.ToString(IC) + " ستون محل تقاطع",
                vm.RequiredCount > 0),
        } : new[]
        {
            new TriggerLine("الف", "نامنظمی پیچشی زیاد یا شدید، یا سیستم\u200cهای مقاوم غیر موازی",
                vm.TorsionText + (vm.NonParallel ? "؛ سیستم\u200cهای غیر موازی: بله" : "؛ سیستم\u200cهای غیر موازی: خیر"),
                (vm.TorsionLevel ?? 0) >= 1 || vm.NonParallel),
            new TriggerLine("ب", "ستون\u200cهای واقع در محل تقاطع دو یا چند سیستم مقاوم لرزه\u200cای، مگر نیروی محوری زلزله هر امتداد کمتر از 20 درصد ظرفیت محوری باشد",
                "موضوع این گزارش: " + vm.RequiredCount.ToString(IC) + " ستون از " + vm.ConfirmedCount.ToString(IC) + " ستون محل تقاطع",
                vm.RequiredCount > 0),
            new TriggerLine("پ", "دیوارهای متشکل از قاب سبک فولادی سردنورد و دیوارهای برشی متقاطع", "در این کنترل بررسی نشد", null),
            new TriggerLine("ت", "سیستم ستون کنسولی", vm.CantileverColumns ? "بله" : "خیر", vm.CantileverColumns),
        };

        /// <summary>The building's summary lines, label and value.</summary>
        public static IReadOnlyList<(string Label, string Value)> Summary(OacViewModel vm) => new[]
        {
            ("ستون", vm.StackCount.ToString(IC)),
            ("بررسی\u200cشده", vm.CheckedCount.ToString(IC)),
            ("در تقاطع", vm.ConfirmedCount.ToString(IC)),
            ("الزامی", vm.RequiredCount.ToString(IC)),
            ("بیشینه نسبت", vm.LargestRatio),
            ("گزارش جزئیات", vm.DetailCount.ToString(IC)),
        };

        /// <summary>Where the drill-down section starts, told as how many columns were ticked for details.</summary>
        public static string DetailNote(OacViewModel vm) => vm.DetailCount == 0
            ? "جزئیات محاسبات هیچ ستونی انتخاب نشده است؛ برای افزودن، ستون را در ستون «گزارش جزئیات» پنجره تیک بزنید."
            : "جزئیات محاسبات " + vm.DetailCount.ToString(IC) + " ستون انتخاب\u200cشده («گزارش جزئیات» در پنجره؛ پیش\u200cفرض: ستون\u200cهای الزامی) در ادامه آمده است.";

        /// <summary>The inputs table's rows, label and value.</summary>
        public static IReadOnlyList<(string Label, Mixed Value)> Inputs(OacViewModel vm)
        {
            // The X and Y case rows are always present, X first. A spectral direction gets a
            // suffix noting that its sign is unknown.
            var rows = new List<(string, Mixed)>
            {
                ("حالت\u200cهای بار زلزله امتداد X", new Mixed().L(vm.CasesX).T(vm.IsSpectralX ? " طیفی: علامت نامعلوم" : "")),
                ("حالت\u200cهای بار زلزله امتداد Y", new Mixed().L(vm.CasesY).T(vm.IsSpectralY ? " طیفی: علامت نامعلوم" : "")),
            };
            // Added only when cases were excluded, so in that case the row sits between the Y
            // cases and the redundancy rows.
            if (vm.HasExcludedCases) rows.Add((ExcludedCasesLabel, new Mixed().L(string.Join(", ", vm.ExcludedCaseNames))));

            // "0.0##" keeps at least one decimal and at most three. For example, 1 prints "1.0",
            // 1.2 prints "1.2" and 1.23456 prints "1.235". The source text follows in parentheses.
            rows.Add(("ضریب نامعینی امتداد X", new Mixed().L(vm.RhoX.ToString("0.0##", IC)).T(" (" + vm.RhoXSourceText + ")")));
            rows.Add(("ضریب نامعینی امتداد Y", new Mixed().L(vm.RhoY.ToString("0.0##", IC)).T(" (" + vm.RhoYSourceText + ")")));
            return rows;
        }

        /// <summary>The method lines on the 5th edition.</summary>
        public static IReadOnlyList<Mixed> Method => new[]
        {
            new Mixed().T("نیروی محوری زلزله: فقط مؤلفه\u200cهای افقی، بدون مؤلفه قائم."),
            new Mixed().T("هر امتداد: پوش همه حالت\u200cهای بار آن امتداد، در هر دو جهت (رفت و برگشت؛ ").Add(Std("3-6-3")).T(")."),
            new Mixed().T("حالت\u200cهای استاتیکی زلزله خوانده می\u200cشوند؛ امتدادی که حالت استاتیکی ندارد از حالت\u200cهای طیفی با زاویه ").L("0")
                .T(" یا ").L("90").T(" درجه خوانده می\u200cشود. نیروی طیفی علامت ندارد و با کوچک\u200cترین ظرفیت، فشاری یا کششی، مقایسه می\u200cشود؛ طیف زاویه\u200cدار به مؤلفه\u200cها تجزیه نمی\u200cشود."),
            new Mixed().T("نیروی هر امتداد در ضریب نامعینی همان امتداد ضرب می\u200cشود (").Add(Std("3-5-1")).T(" و جدول ").C("3-2").T(")."),
            new Mixed().T("ظرفیت: ظرفیت طراحی فشاری و کششی ستون (با ضریب کاهش مقاومت)؛ کشش در همه ستون\u200cها کنترل می\u200cشود."),
            new Mixed().T("ستون فولادی: ضریب طول مؤثر 1 و طول مهارنشده برابر طول عضو؛ نیروی محوری: بیشینه در طول عضو."),
            new Mixed().T("ستونی که هر چهار نسبت آن کمتر از ").L("0.20").T(" باشد از ضابطه معاف است (").Add(Std("3-6-2")).T(" ب)."),
            new Mixed().T("همه ستون\u200cها «در تقاطع» فرض می\u200cشوند و مهندس تیک ستونی را که در محل تقاطع دو یا چند سیستم مقاوم لرزه\u200cای نیست برمی\u200cدارد؛ نتیجه فقط برای ستون\u200cهای «در تقاطع» معتبر است."),
        };

        /// <summary>
        /// Returns the method lines for the project's edition and rewrites the envelope line when
        /// the engineer has left some cases out.
        /// </summary>
        public static IReadOnlyList<Mixed> MethodFor(OacViewModel vm)
        {
            // MethodOfEdition returns the property Method on the 5th edition, which builds a new
            // array on each read.
            var baseLines = MethodOfEdition(vm);
            // With no excluded cases the edition's lines go out unchanged.
            if (!vm.HasExcludedCases) return baseLines;
            // Copies the lines into a list so that one entry can be replaced without changing the
            // array returned above.
            var lines = baseLines.ToList();
            // Index 1 holds the envelope line in both edition lists, so both must keep that line
            // second. The new text speaks only of the ticked cases and cites 3-6-3 on the 5th
            // edition or 3-1-5 otherwise.
            lines[1] = new Mixed().T("هر امتداد: پوش حالت\u200cهای بار تیک\u200cخورده آن امتداد، در هر دو جهت (رفت و برگشت؛ ")
                .Add(vm.IsEd5 ? Std("3-6-3") : Std4("3-1-5")).T(")؛ حالت\u200cهایی که مهندس کنار گذاشته در پوش دیده نمی\u200cشوند.");
            // The list keeps the same count and order as the base lines.
            return lines;
        }

        // The per-edition text: the 4th edition cites (3-1-4), (3-1-5) and (3-3-2).
        private static IReadOnlyList<Mixed> MethodOfEdition(OacViewModel vm) => vm.IsEd5 ? Method : new[]
        {
            new Mixed().T("نیروی محوری زلزله: فقط مؤلفه\u200cهای افقی، بدون مؤلفه قائم."),
            new Mixed().T("هر امتداد: پوش همه حالت\u200cهای بار آن امتداد، در هر دو جهت (رفت و برگشت؛ ").Add(Std4("3-1-5")).T(")."),
            new Mixed().T("حالت\u200cهای استاتیکی زلزله خوانده می\u200cشوند؛ امتدادی که حالت استاتیکی ندارد از حالت\u200cهای طیفی با زاویه ").L("0")
                .T(" یا ").L("90").T(" درجه خوانده می\u200cشود. نیروی طیفی علامت ندارد و با کوچک\u200cترین ظرفیت، فشاری یا کششی، مقایسه می\u200cشود؛ طیف زاویه\u200cدار به مؤلفه\u200cها تجزیه نمی\u200cشود."),
            new Mixed().T("نیروی هر امتداد در ضریب نامعینی همان امتداد ضرب می\u200cشود (").Add(Std4("3-3-2")).T("؛ ").L("1").T(" یا ").L("1.2").T(")."),
            new Mixed().T("ظرفیت: ظرفیت طراحی فشاری و کششی ستون (با ضریب کاهش مقاومت)؛ کشش در همه ستون\u200cها کنترل می\u200cشود."),
            new Mixed().T("ستون فولادی: ضریب طول مؤثر 1 و طول مهارنشده برابر طول عضو؛ نیروی محوری: بیشینه در طول عضو."),
            new Mixed().T("ستونی که هر چهار نسبت آن کمتر از ").L("0.20").T(" باشد از ضابطه معاف است (").Add(Std4("3-1-4")).T(")."),
            new Mixed().T("همه ستون\u200cها «در تقاطع» فرض می\u200cشوند و مهندس تیک ستونی را که در محل تقاطع دو یا چند سیستم مقاوم لرزه\u200cای نیست برمی\u200cدارد؛ نتیجه فقط برای ستون\u200cهای «در تقاطع» معتبر است."),
        };

        /// <summary>The Word stack table's lead headers in left-to-right order; a per-storey report names the storey instead of the storey count.</summary>
        public static string[] StackLeadHeaders(bool perStorey) => new[] { "ستون", perStorey ? "طبقه" : "تعداد طبقات", "مقطع" };

        /// <summary>The stack groups; a per-storey report drops the governing storey from the last group.</summary>
        public static (string Group, string[] Sub)[] StackGroupsFor(bool perStorey) => perStorey
            ? StackGroups.Take(StackGroups.Length - 1).Concat(new[] { ("حالت حاکم", new[] { "الگوی بار" }) }).ToArray()
            : StackGroups;

        /// <summary>One stack row's cells in the Word table's left-to-right order; a per-storey report leaves out the governing storey cell.</summary>
        public static string[] StackLtrCells(OacRow r, bool perStorey = false) => perStorey
            ? new[] { r.Label, r.StoreyOrCount, r.Sections, r.PhiPnc, r.PhiPnt, r.DemandX, r.DemandY,
                      r.RatioXc, r.RatioXt, r.RatioYc, r.RatioYt, r.GoverningCaseCell }
            : new[] { r.Label, r.StoreyOrCount, r.Sections, r.PhiPnc, r.PhiPnt, r.DemandX, r.DemandY,
                      r.RatioXc, r.RatioXt, r.RatioYc, r.RatioYt, r.GoverningCaseCell, r.GoverningStoryCell };

        /// <summary>
        /// Gives the yes or no text for a row, from IsConfirmed.
        /// </summary>
        public static string IntersectionState(OacRow r) => r.IsConfirmed ? "بله" : "خیر";

        /// <summary>The units note: forces and capacities in the document's unit.</summary>
        public static string UnitsNote(OacUnits u) =>
            "نیروها و ظرفیت\u200cها به " + u.ForceWord + ". در هر ردیف، ظرفیت کمترین و نیرو بیشترین مقدار در طبقات ستون است و هر نسبت بیشترین نسبت یک طبقه است؛ این دو عدد ممکن است از یک طبقه نباشند، پس نسبت از تقسیم آن\u200cها به دست نمی\u200cآید. محاسبه طبقه حاکم هر ستون در بخش همان ستون آمده است.";

        /// <summary>
        /// Takes the object with the largest MaxRatio among those whose capacity was computed.
        /// OrderByDescending is stable, so on a tie the earlier object wins. When no capacity was
        /// computed it falls back to the first object; an empty Objects sequence makes First throw.
        /// </summary>
        public static ObjectResult Governing(OacRow r) =>
            r.Stack.Objects.Where(o => o.Capacity.IsComputed).OrderByDescending(o => o.Trigger.MaxRatio).FirstOrDefault() ?? r.Stack.Objects.First();

        /// <summary>
        /// Names the governing member, its storey and its section, each as an L run.
        /// </summary>
        public static Mixed GoverningLine(ColumnObjectData col) => new Mixed()
            .T("عضو حاکم: ").L(col.Name).T(" در طبقه ").L(col.Story).T("، مقطع ").L(col.SectionName);

        /// <summary>Per-storey reports only: the storeys of a required column that are themselves required; null for whole-building checks and for columns that are not required.</summary>
        public static Mixed RequiredStoreysLine(OacViewModel vm, OacRow r)
        {
            // Returns null unless the report is per-storey, not a whole-building check, and the
            // row is required. Callers must be ready for null.
            if (!(vm.PerStorey && !vm.WholeBuilding) || !r.IsRequired) return null;
            // The required storeys come from OacStoreyMap for this stack; the loop keeps them in
            // the order returned.
            var storeys = OacStoreyMap.RequiredStoreys(r.Stack);
            var line = new Mixed().T("طبقات الزامی (طبقه به طبقه): ");
            for (var i = 0; i < storeys.Count; i++)
            {
                // A separator goes before every storey except the first, so three storeys give two
                // separators and no trailing comma.
                if (i > 0) line.T("، ");
                line.L(storeys[i]);
            }
            // An empty storey list still returns the prefix text alone, not null.
            return line;
        }

        /// <summary>
        /// Builds the steel drill-down rows for a non-I section here and passes I-shaped sections
        /// on to SteelILines.
        /// </summary>
        public static IReadOnlyList<KvLine> SteelLines(SteelColumnSection s, AxialCapacity c, OacUnits units = null)
        {
            // A null units argument falls back to OacUnits.Default, as in ConcreteLines and
            // DemandLine.
            var units2 = units ?? OacUnits.Default;
            // SteelILines reads the buckling breakdown from c.Steel and does not use the local
            // values computed below.
            if (s.IsI) return SteelILines(s, c, units2);
            // The elastic modulus in MPa, shared with AxialCapacity, so the shown Fe and width
            // limits use the same E as the capacity.
            const double es = AxialCapacity.SteelE; // MPa
            // lamX is K·L/r about axis 22 and lamY is K·L/r about axis 33. For example, K 1, L
            // 3000 mm and r 50 mm give 60.
            var lamX = s.K22 * s.L22Mm / s.R22Mm;
            var lamY = s.K33 * s.L33Mm / s.R33Mm;
            // The larger slenderness governs; with 60 and 40 the report shows 60.
            var lam = Math.Max(lamX, lamY);
            // Elastic buckling stress π²E/λ². With λ 100 this is about E/1013; a larger λ lowers
            // Fe by its square.
            var fe = Math.PI * Math.PI * es / (lam * lam);
            // Fcr is worked back from the design capacity as φPn / (0.9·Ag), taking 0.9 as the
            // compression resistance factor. For example, 900000 N over 0.9·5000 mm² gives 200
            // MPa.
            var fcr = c.PhiPncN / (AxialCapacity.PhiSteel * s.AgMm2);
            // One empty citation shared by the input rows that cite no clause.
            var computed = new Mixed();

            // The area and yield stress rows are always first, converted to the report's units.
            var rows = new List<KvLine>
            {
                new KvLine("سطح مقطع ستون", new Mixed().L(units2.AreaText(s.AgMm2) + " " + units2.AreaUnit), computed),
                new KvLine("تنش تسلیم", new Mixed().L(units2.StressText(s.FyMpa, "0.#") + " " + units2.StressUnit), computed),
            };
            // A tube is checked by diameter over thickness against 0.11·E/Fy. Other shapes use the
            // flat width over the wall thickness.
            if (s.Shape == SteelShape.Tube)
                rows.Add(new KvLine("نسبت قطر به ضخامت D/t", new Mixed().L(F(s.OutsideDiameterMm / s.ThicknessMm, "0.0") + " ≤ " + F(0.11 * es / s.FyMpa, "0.0")), SteelLimits));
            else
            {
                // A CRound shape takes 1.4·√(E/Fy) and other non-tube shapes take 1.49·√(E/Fy).
                var wallCoefficient = s.Shape == SteelShape.CRound ? 1.4 : 1.49;
                rows.Add(new KvLine("نسبت پهنا به ضخامت دیواره", new Mixed().L(F(s.FlatWidthMm / s.ThicknessMm, "0.0") + " ≤ " + F(wallCoefficient * Math.Sqrt(es / s.FyMpa), "0.0")), SteelLimits));
            }
            // The cover-plate row appears only when the section has a cover and is checked against
            // 1.4·√(E/Fy).
            if (s.HasCover) rows.Add(new KvLine("نسبت پهنا به ضخامت ورق تقویتی", new Mixed().L(F(s.CoverWidthMm / s.CoverThicknessMm, "0.0") + " ≤ " + F(1.4 * Math.Sqrt(es / s.FyMpa), "0.0")), SteelLimits));
            rows.Add(new KvLine("لاغری حاکم KL/r", new Mixed().L(F(lam, "0.0")), computed));
            // Fe is computed here from the governing slenderness, while Fcr and both design
            // capacities come from the AxialCapacity passed in.
            rows.Add(new KvLine("تنش کمانش الاستیک Fe", new Mixed().L(units2.StressText(fe, "0.0") + " " + units2.StressUnit), SteelCompression));
            rows.Add(new KvLine("تنش بحرانی Fcr", new Mixed().L(units2.StressText(fcr, "0.0") + " " + units2.StressUnit), SteelCompression));
            rows.Add(new KvLine("ظرفیت طراحی فشاری", new Mixed().L(units2.ForceText(c.PhiPncN) + " " + units2.ForceUnit), SteelCompression));
            rows.Add(new KvLine("ظرفیت طراحی کششی", new Mixed().L(units2.ForceText(c.PhiPntN) + " " + units2.ForceUnit), SteelTension));
            return rows;
        }

        /// <summary>
        /// "z" maps to torsional buckling and "33" to strong-axis flexure. Any other value, null
        /// included, maps to weak-axis 22 flexure.
        /// </summary>
        public static string ModeText(string mode) => mode == "z" ? ModeTorsional
            : mode == "33" ? ModeFlexural33 : ModeFlexural22;

        /// <summary>The I-shaped computation with the section's own slenderness limits and buckling modes.</summary>
        private static IReadOnlyList<KvLine> SteelILines(SteelColumnSection s, AxialCapacity c, OacUnits u)
        {
            // The I-section buckling breakdown, which is read for every row after the yield
            // stress.
            var b = c.Steel;
            var computed = new Mixed();
            var rows = new List<KvLine>
            {
                new KvLine("سطح مقطع ستون", new Mixed().L(u.AreaText(s.AgMm2) + " " + u.AreaUnit), computed),
                new KvLine("ارتفاع نیمرخ", new Mixed().L(u.LengthText(s.DepthMm, "0.#") + " " + u.LengthUnit), computed),
                new KvLine("پهنای بال", new Mixed().L(u.LengthText(s.FlangeWidthMm, "0.#") + " " + u.LengthUnit), computed),
                new KvLine("ضخامت بال", new Mixed().L(u.LengthText(s.FlangeThicknessMm, "0.##") + " " + u.LengthUnit), computed),
                new KvLine("ضخامت جان", new Mixed().L(u.LengthText(s.WebThicknessMm, "0.##") + " " + u.LengthUnit), computed),
            };
            // The catalogue row is added only when the label is not the empty string.
            if (s.CatalogueLabel != "")
                rows.Add(new KvLine("نیمرخ نوردشده (کاتالوگ ایتبس)", new Mixed().L(s.CatalogueLabel), computed));
            rows.Add(new KvLine("تنش تسلیم", new Mixed().L(u.StressText(s.FyMpa, "0.#") + " " + u.StressUnit), computed));
            // With no breakdown, the list stops after the geometry and yield rows and carries no
            // slenderness, buckling or capacity rows.
            if (b == null)
            {
                return rows;
            }
            // Shows the flange ratio against its limit, both taken from the breakdown.
            rows.Add(new KvLine("نسبت پهنا به ضخامت بال (نصف پهنای بال به ضخامت بال)",
                new Mixed().L(F(b.FlangeRatio, "0.0") + " ≤ " + F(b.FlangeLimit, "0.0")), SteelFlangeLimit));
            rows.Add(new KvLine("ارتفاع جان (ارتفاع منهای دو ضخامت بال)",
                new Mixed().L(u.LengthText(b.WebHeightMm, "0.#") + " " + u.LengthUnit), SteelWebLimit));
            rows.Add(new KvLine("نسبت ارتفاع به ضخامت جان h/tw",
                new Mixed().L(F(b.WebRatio, "0.0") + " ≤ " + F(b.WebLimit, "0.0")), SteelWebLimit));
            // Both slenderness values are worked out here from the section as K·L/r; the breakdown
            // does not supply them.
            rows.Add(new KvLine("لاغری KL/r حول محور ۲۲",
                new Mixed().L(F(s.K22 * s.L22Mm / s.R22Mm, "0.0")), computed));
            rows.Add(new KvLine("لاغری KL/r حول محور ۳۳",
                new Mixed().L(F(s.K33 * s.L33Mm / s.R33Mm, "0.0")), computed));
            rows.Add(new KvLine("تنش کمانش الاستیک خمشی Fe حول محور ۲۲",
                new Mixed().L(u.StressText(b.Fe22, "0.0") + " " + u.StressUnit), SteelCompression));
            rows.Add(new KvLine("تنش کمانش الاستیک خمشی Fe حول محور ۳۳",
                new Mixed().L(u.StressText(b.Fe33, "0.0") + " " + u.StressUnit), SteelCompression));
            // Torsional constants: J from the profile dimensions, from the model, and the smaller one used; then the warping constant.
            rows.Add(new KvLine("ثابت پیچشی J نیمرخ",
                new Mixed().L(F(b.JDimsMm4 / 1e4, "0.0") + " cm⁴"), SteelTorsional));
            // The model's J is shown only when positive, in cm⁴ (1 cm⁴ is 10⁴ mm⁴, so 250000 mm⁴
            // shows 25.0); otherwise a dash.
            rows.Add(new KvLine("ثابت پیچشی J ایتبس",
                new Mixed().L(b.JEtabsMm4 > 0 ? F(b.JEtabsMm4 / 1e4, "0.0") + " cm⁴" : "—"), SteelTorsional));
            rows.Add(new KvLine("ثابت پیچشی J در محاسبه (کوچک\u200cتر)",
                new Mixed().L(F(b.JUsedMm4 / 1e4, "0.0") + " cm⁴"), SteelTorsional));
            // Cw in mm⁶ divided by 10⁶ gives cm⁶. "N0" with the invariant culture adds thousands
            // separators, so 12345678 cm⁶ prints "12,345,678".
            rows.Add(new KvLine("ثابت تابیدگی Cw",
                new Mixed().L(F(b.CwMm6 / 1e6, "N0") + " cm⁶"), SteelTorsional));
            rows.Add(new KvLine("طول مؤثر کمانش پیچشی",
                new Mixed().T("ضریب 1، طول عضو"), SteelTorsional));
            rows.Add(new KvLine("تنش کمانش الاستیک پیچشی Fe",
                new Mixed().L(u.StressText(b.FeZ, "0.0") + " " + u.StressUnit), SteelTorsional));
            // The governing mode text comes from ModeText, so an unknown mode code reads as axis
            // 22.
            rows.Add(new KvLine("حالت حاکم", new Mixed().T(ModeText(b.Mode)), SteelModes));
            rows.Add(new KvLine("تنش بحرانی Fcr", new Mixed().L(u.StressText(b.Fcr, "0.0") + " " + u.StressUnit), SteelCompression));
            rows.Add(new KvLine("ظرفیت طراحی فشاری", new Mixed().L(u.ForceText(c.PhiPncN) + " " + u.ForceUnit), SteelCompression));
            rows.Add(new KvLine("ظرفیت طراحی کششی", new Mixed().L(u.ForceText(c.PhiPntN) + " " + u.ForceUnit), SteelTension));
            return rows;
        }

        /// <summary>
        /// Concrete citations for the single-step rows, each a fresh Mixed per read.
        /// </summary>
        public static Mixed ConcreteP0 => new Mixed().T("مبحث ۹، رابطه ").C("۹-۸-۶");
        public static Mixed ConcretePhi => new Mixed().T("مبحث ۹، جدول ").C("۹-۷-۲");
        public static Mixed ConcretePnMax => new Mixed().T("مبحث ۹، بند ").C("۹-۸-۳-۳-۱").T(" و رابطه ").C("۹-۸-۵");
        public static Mixed ConcreteFyCap => new Mixed().T("مبحث ۹، سقف تنش تسلیم: جدول ").C("۹-۴-۴");

        /// <summary>
        /// Builds the concrete drill-down rows. P0, φ and the maximum-axial factor are recomputed
        /// here for display, and the capacities themselves come from c.
        /// </summary>
        public static IReadOnlyList<KvLine> ConcreteLines(ConcreteColumnSection s, AxialCapacity c, OacUnits units = null)
        {
            var units2 = units ?? OacUnits.Default;
            // Reinforcement yield is capped at 550 MPa, so 600 is shown and used as 550, while 420
            // stays 420.
            var fy = Math.Min(s.FyMpa, 550);
            // P0 = 0.85·f'c·(Ag − Ast) + fy·Ast. For example, f'c 30, Ag 160000, Ast 3200 and fy
            // 400 give 3998400 + 1280000 = 5278400 N.
            var p0 = 0.85 * s.FcMpa * (s.AgMm2 - s.AstMm2) + fy * s.AstMm2;
            var spiral = s.Transverse == Engine.Transverse.Spiral;
            // A spiral column takes φ 0.75 and the factor 0.85. Any other transverse type takes
            // 0.65 and 0.8.
            var phi = spiral ? 0.75 : 0.65;
            var maxAxialFactor = spiral ? 0.85 : 0.8;
            var phiText = F(phi, "0.00");
            var pnText = F(maxAxialFactor, "0.00");
            // The compression row prints φ × factor × P0 and then c.PhiPncN as the result. The
            // right side is not recomputed, so it matches only when AxialCapacity uses the same
            // values. For example, 0.65 × 0.8 × 5278400 gives 2744768 N.
            return new[]
            {
                new KvLine("سطح مقطع ستون", new Mixed().L(units2.AreaText(s.AgMm2) + " " + units2.AreaUnit), new Mixed()),
                new KvLine("سطح آرماتور طولی", new Mixed().L(units2.AreaText(s.AstMm2) + " " + units2.AreaUnit), new Mixed()),
                new KvLine("مقاومت فشاری بتن", new Mixed().L(units2.StressText(s.FcMpa, "0.#") + " " + units2.StressUnit), new Mixed()),
                new KvLine("تنش تسلیم آرماتور", new Mixed().L(units2.StressText(fy, "0.#") + " " + units2.StressUnit), ConcreteFyCap),
                new KvLine("P0", new Mixed().L(units2.ForceText(p0) + " " + units2.ForceUnit), ConcreteP0),
                new KvLine(spiral ? "ضریب کاهش مقاومت φ (ستون با دورپیچ)" : "ضریب کاهش مقاومت φ (ستون با تنگ بسته)", new Mixed().L(phiText), ConcretePhi),
                new KvLine(spiral ? "ضریب حداکثر مقاومت فشاری محوری (ستون با دورپیچ)" : "ضریب حداکثر مقاومت فشاری محوری (ستون با تنگ بسته)", new Mixed().L(pnText), ConcretePnMax),
                new KvLine("ظرفیت طراحی فشاری", new Mixed().L(phiText + " × " + pnText + " × " + units2.ForceText(p0) + " = " + units2.ForceText(c.PhiPncN) + " " + units2.ForceUnit), ConcreteCompression),
                new KvLine("ظرفیت طراحی کششی", new Mixed().L(units2.ForceText(c.PhiPntN) + " " + units2.ForceUnit), ConcreteTension),
            };
        }

        /// <summary>A row's per-direction demand arithmetic: the envelope times the redundancy factor, with its governing case.</summary>
        public static KvLine DemandLine(string dir, DirectionalDemand d, OacUnits units = null)
        {
            // Null units fall back to the default units.
            var units2 = units ?? OacUnits.Default;
            // A direction with no demand read gets a dash value and a note in place of a citation.
            if (d == null)
                return new KvLine(dir, new Mixed().T("—"), new Mixed().T("حالت بار زلزله\u200cای در این امتداد خوانده نشد"));
            // The envelope is recovered as MagnitudeN/Rho, so the row reads envelope × ρ = demand.
            // For example, 120000 N with ρ 1.2 shows 100000 × 1.2 = 120000, formatted by
            // ForceText1.
            var envelope = units2.ForceText1(d.MagnitudeN / d.Rho) + " × " + F(d.Rho, "0.0##") + " = " + units2.ForceText1(d.MagnitudeN) + " " + units2.ForceUnit;
            // The third cell names the governing case and adds the unknown-sign note only for
            // spectral demand.
            return new KvLine(dir, new Mixed().L(envelope), new Mixed().T("حالت حاکم ").L(d.GoverningCase).T(d.Source == DemandSource.Spectral ? "، طیفی: علامت نامعلوم" : ""));
        }
    }
}
