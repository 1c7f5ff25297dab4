/*
 * Holds a fixed table describing each row of the project information window and lets callers look
 * rows up by key. Fields is built once as a static array, and the first call to Find builds an
 * ordinal, case-sensitive dictionary over it; Get and the two edition text properties all reach
 * the table through Find. FieldSpec only stores what its constructor is given, so every rule about
 * a row, such as its kind, edition, choices or numeric range, comes from the table entries
 * themselves. EditionKey, RhoKeys and DesignKeys name rows of that table and must keep matching
 * its keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.ProjectInfo.Schema
{
    /// One row of the window's grid: a label and its control. Edition tells under
    /// which edition of the seismic standard the row applies.
    public sealed class FieldSpec
    {
        /// <summary>
        /// Takes every property of a row in one call; entries in Fields pass them positionally, so
        /// the argument order here must match every table line.
        /// </summary>
        public FieldSpec(int row, string key, FieldKind kind, FieldEdition edition,
            string storedLabel, string displayLabel, bool readOnly, ListSource source,
            IReadOnlyList<string> items, decimal minimum, decimal maximum, int decimalPlaces,
            decimal designerValue)
        {
            // Plain assignments: nothing is validated, and Items keeps the very array passed in
            // rather than a copy.
            Row = row; Key = key; Kind = kind; Edition = edition;
            StoredLabel = storedLabel; DisplayLabel = displayLabel; ReadOnly = readOnly;
            Source = source; Items = items; Minimum = minimum; Maximum = maximum;
            DecimalPlaces = decimalPlaces; DesignerValue = designerValue;
        }

        /// <summary>
        /// Grid row of the field, not its index in Fields: the table goes from row 51 straight to
        /// row 54, so from row 54 on each entry sits two places before its Row.
        /// </summary>
        public int Row { get; }
        /// <summary>
        /// Must be unique across Fields, or building the lookup dictionary throws on first use.
        /// </summary>
        public string Key { get; }
        public FieldKind Kind { get; }
        /// <summary>
        /// Both for most rows; V4 only for the Soil_Cbx, I_Cbx and A_Cbx rows (25 to 27) and V5 for
        /// rows 54 to 61.
        /// </summary>
        public FieldEdition Edition { get; }
        /// <summary>
        /// Can differ from DisplayLabel by more than wording: some stored labels keep a leading or
        /// trailing space, row 19 ends in a newline, and plain spaces stand where the display text
        /// has a zero-width non-joiner, so any match against stored text must use it exactly.
        /// </summary>
        public string StoredLabel { get; }   // label as stored
        public string DisplayLabel { get; }  // label as shown
        /// <summary>
        /// True in the table only for the three rows listed in DesignKeys.
        /// </summary>
        public bool ReadOnly { get; }        // not editable
        /// <summary>
        /// Fixed rows carry their choices in Items; LateralSystems and Stories rows have empty
        /// Items, so their choices must come from whatever reads Source.
        /// </summary>
        public ListSource Source { get; }   // the item source when Kind is a list
        /// <summary>
        /// The order matters wherever callers index it, as EditionV4Text and EditionV5Text do with
        /// the edition row.
        /// </summary>
        public IReadOnlyList<string> Items { get; }
        /// <summary>
        /// Minimum and Maximum are nonzero only on the two Numeric rows: KharposhteNoNumericUpDown
        /// allows 0 to 5 starting at 0, FloorNoNumericUpDown allows 1 to 200 starting at 1; every
        /// other row leaves the range at zero.
        /// </summary>
        public decimal Minimum { get; }
        public decimal Maximum { get; }
        /// <summary>
        /// Zero in every row, so both numeric rows take whole numbers.
        /// </summary>
        public int DecimalPlaces { get; }
        public decimal DesignerValue { get; } // initial value of a numeric field

        /// <summary>
        /// True for both list kinds whatever the Source, so a list row can still have empty Items
        /// when its Source is not Fixed.
        /// </summary>
        public bool IsList { get => Kind == FieldKind.EditableList || Kind == FieldKind.FixedList; }
    }

    /// The fields of the project information window, in grid row order.
    public static class ProjectInfoSchema
    {
        /// <summary>
        /// Key of row 13, whose Items are read by position: index 0 is the edition 4 text and index
        /// 1 the edition 5 text, so reordering those Items swaps the two properties.
        /// </summary>
        public const string EditionKey = "Eq2800RevisionNoCbx";
        /// <summary>
        /// Matches none of the Items of the rows in RhoKeys, which list only "1" and "1.2".
        /// </summary>
        public const string RhoGroup3V5Text = "1.3";

        /// Null when key is not one of the window's fields.
        public static FieldSpec Find(string key) =>
            key != null && mByKey.Value.TryGetValue(key, out var field) ? field : null;

        /// <summary>
        /// Same lookup as Find but throws ArgumentException for an unknown or null key; for null
        /// the message simply ends after the colon and space, since concatenating null adds
        /// nothing.
        /// </summary>
        public static FieldSpec Get(string key) => Find(key) ??
            throw new ArgumentException("not a field of the window: " + key, nameof(key));

        /// <summary>
        /// Resolved anew on each read through Get, so it throws if the edition row's key no longer
        /// exists.
        /// </summary>
        public static string EditionV4Text { get => Get(EditionKey).Items[0]; }

        public static string EditionV5Text { get => Get(EditionKey).Items[1]; }

        /// Keys of the redundancy factor rows.
        public static readonly IReadOnlyList<string> RhoKeys = new[] { "PhroXCbx", "PhroYCbx" };

        /// <summary>
        /// The read-only V5 rows 59 to 61.
        /// </summary>
        public static readonly IReadOnlyList<string> DesignKeys = new[] { "V5_Sds", "V5_SD1", "V5_SDC" };

        /// <summary>
        /// Built lazily because static fields initialize in textual order and Fields is declared
        /// below, so it is still null at this point; the lambda reads it only when Value is first
        /// taken. ToDictionary throws on a duplicate Key, and Lazy in its default mode caches that
        /// exception, so every later Find would rethrow it.
        /// </summary>
        static readonly Lazy<Dictionary<string, FieldSpec>> mByKey =
            new Lazy<Dictionary<string, FieldSpec>>(
                () => Fields.ToDictionary(f => f.Key, StringComparer.Ordinal));

        /// <summary>
        /// Must stay declared above Fields: static initializers run in textual order, and if moved
        /// below, every row that uses it would get a null Items instead of this shared empty array.
        /// </summary>
        static readonly string[] NoItems = new string[0];

        /// <summary>
        /// One entry per grid row in ascending Row order; Find and Get see exactly these entries,
        /// so a row added here with a new Key becomes findable with no other change.
        /// </summary>
        public static readonly IReadOnlyList<FieldSpec> Fields = new[]
        {
            new FieldSpec(0, "ProjectCodeTbx", FieldKind.Text, FieldEdition.Both, "کد پروژه", "کد پروژه", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(1, "ProjectNameTbx", FieldKind.Text, FieldEdition.Both, "نام پروژه", "نام پروژه", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(2, "KarbariTbx", FieldKind.EditableList, FieldEdition.Both, "کاربری", "کاربری", false, ListSource.Fixed,
                new[] { "مسکونی", "اداری", "تجاری", "مسکونی-اداری", "مسکونی-تجاری", "تجاری-اداری", "پارکینگ" }, 0m, 0m, 0, 0m),
            new FieldSpec(3, "KarfarmaTbx", FieldKind.Text, FieldEdition.Both, "کارفرما", "کارفرما", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(4, "MoshaverTxb", FieldKind.Text, FieldEdition.Both, "شرکت مشاور / دفتر طراحی / محاسب", "شرکت مشاور / دفتر طراحی / محاسب", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(5, "PelakSabtiTxb", FieldKind.Text, FieldEdition.Both, "پلاک ثبتی", "پلاک ثبتی", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(6, "OstanTxb", FieldKind.Text, FieldEdition.Both, "استان محل احداث پروژه", "استان محل احداث پروژه", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(7, "ShahrTxb", FieldKind.Text, FieldEdition.Both, "شهر محل احداث پروژه", "شهر محل احداث پروژه", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(8, "AdressTxb", FieldKind.Text, FieldEdition.Both, "آدرس محل احداث پروژه", "آدرس محل احداث پروژه", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(9, "StrTypeCbx", FieldKind.FixedList, FieldEdition.Both, "نوع اسکلت سازه", "نوع اسکلت سازه", false, ListSource.Fixed,
                new[] { "بتنی", "فولادی" }, 0m, 0m, 0, 0m),
            new FieldSpec(10, "DesignCodeTxb", FieldKind.Text, FieldEdition.Both, "آیین نامه طراحی مورد استفاده در نرم افزار", "آیین\u200Cنامه طراحی مورد استفاده در نرم\u200Cافزار", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(11, "IranDesignCode", FieldKind.EditableList, FieldEdition.Both, "آیین نامه طراحی ایران", "آیین\u200Cنامه طراحی ایران", false, ListSource.Fixed,
                new[] { "مبحث 9 سال 1399", "مبحث 9 سال 1392", "مبحث 10 سال 1392", "مبحث 10 سال 1401" }, 0m, 0m, 0, 0m),
            new FieldSpec(12, "EtabsVersionTxb", FieldKind.Text, FieldEdition.Both, "نرم افزار تحلیل و طراحی", "نرم\u200Cافزار تحلیل و طراحی", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(13, "Eq2800RevisionNoCbx", FieldKind.FixedList, FieldEdition.Both, "آیین نامه طراحی ساختمان ها در برابر زلزله ", "آیین\u200Cنامه طراحی ساختمان\u200Cها در برابر زلزله", false, ListSource.Fixed,
                new[] { "استاندارد 2800 - ویرایش 4", "استاندارد 2800 - ویرایش 5" }, 0m, 0m, 0, 0m),
            new FieldSpec(14, "LoadingCodeCbx", FieldKind.EditableList, FieldEdition.Both, "آیین نامه بارگذاری سازه", "آیین\u200Cنامه بارگذاری سازه", false, ListSource.Fixed,
                new[] { "مبحث ششم مقررات ملی ساختمان سال 1392", "مبحث ششم مقررات ملی ساختمان سال 1398" }, 0m, 0m, 0, 0m),
            new FieldSpec(15, "AnalysisMethodCbx", FieldKind.EditableList, FieldEdition.Both, "روش تحلیل", "روش تحلیل", false, ListSource.Fixed,
                new[] { "استاتیکی معادل", "طیفی", "تاریخچه زمانی" }, 0m, 0m, 0, 0m),
            new FieldSpec(16, "X_Cbx", FieldKind.FixedList, FieldEdition.Both, "سیستم باربرجانبی در جهت X", "سیستم باربر جانبی در امتداد X", false, ListSource.LateralSystems, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(17, "Y_Cbx", FieldKind.FixedList, FieldEdition.Both, "سیستم باربرجانبی در جهت Y", "سیستم باربر جانبی در امتداد Y", false, ListSource.LateralSystems, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(18, "TigheCbx", FieldKind.EditableList, FieldEdition.Both, "نوع دیوار تیغه بندی", "نوع دیوار تیغه\u200Cبندی", false, ListSource.Fixed,
                new[] { "بلوک سفالی", "بلوک لیکا", "بلوک هبلکس" }, 0m, 0m, 0, 0m),
            new FieldSpec(19, "PeyTypeCbx", FieldKind.EditableList, FieldEdition.Both, "سیستم پی های سطحی\n", "سیستم پی\u200Cهای سطحی", false, ListSource.Fixed,
                new[] { "پی نواری", "پی گسترده", "پی تکی ", "پی شبکه ای" }, 0m, 0m, 0, 0m),
            new FieldSpec(20, "SystemPeyhayeAmigh", FieldKind.EditableList, FieldEdition.Both, "سیستم پی های عمیق", "سیستم پی\u200Cهای عمیق", false, ListSource.Fixed,
                new[] { "شمع های منفرد (شمع، ریز شمع)", "گروه شمع (شمع، ریز شمع)", "ندارد" }, 0m, 0m, 0, 0m),
            new FieldSpec(21, "ShenasaaiZheotechCbx", FieldKind.EditableList, FieldEdition.Both, "شناسائی ژئوتکنیکی زمین بر اساس بند 2-7 مبحث هفتم", "شناسایی ژئوتکنیکی زمین بر اساس بند 2-7 مبحث هفتم", false, ListSource.Fixed,
                new[] { "عملیات گمانه زنی انجام شده است", "عملیات گمانه زنی انجام نشده است" }, 0m, 0m, 0, 0m),
            new FieldSpec(22, "ArzyabiSathKhatarCbx", FieldKind.EditableList, FieldEdition.Both, "ارزیابی سطح خطر گود بر اساس بند 3-3-7 مبحث هفتم", "ارزیابی سطح خطر گود بر اساس بند 3-3-7 مبحث هفتم", false, ListSource.Fixed,
                new[] { "معمولی", "زیاد", "بسیار زیاد" }, 0m, 0m, 0, 0m),
            new FieldSpec(23, "SazeNegahbanDaemCbx", FieldKind.EditableList, FieldEdition.Both, "نوع سازه نگهبان دائم", "نوع سازه نگهبان دائم", false, ListSource.Fixed,
                new[] { "مهار از پشت (نیلینگ، انکور)", "دیوار حائل بتنی مستقل", "دیوار حائل بتنی متصل", "نیازی نیست" }, 0m, 0m, 0, 0m),
            new FieldSpec(24, "SazeNegahbanMovaghatCbx", FieldKind.EditableList, FieldEdition.Both, "نوع سازه نگهبان موقت", "نوع سازه نگهبان موقت", false, ListSource.Fixed,
                new[] { "سیستم مهار متقابل", "سیستم خرپایی", "دیوارهای سپرگونه", "میل مهاری و میخکوبی", "نیازی نیست" }, 0m, 0m, 0, 0m),
            new FieldSpec(25, "Soil_Cbx", FieldKind.FixedList, FieldEdition.V4, "تیپ خاک ", "تیپ خاک", false, ListSource.Fixed,
                new[] { "I", "II", "III", "IV" }, 0m, 0m, 0, 0m),
            new FieldSpec(26, "I_Cbx", FieldKind.FixedList, FieldEdition.V4, "گروه و ضریب اهمیت ساختمان", "گروه و ضریب اهمیت ساختمان", false, ListSource.Fixed,
                new[] { "گروه 1 ضریب 1.4", "گروه 2 ضریب 1.2", "گروه 3 ضریب 1", "گروه 4 ضریب 0.8" }, 0m, 0m, 0, 0m),
            new FieldSpec(27, "A_Cbx", FieldKind.FixedList, FieldEdition.V4, "نسبت شتاب مبنای طرح (A)", "نسبت شتاب مبنای طرح (A)", false, ListSource.Fixed,
                new[] { "0.35", "0.30", "0.25", "0.20" }, 0m, 0m, 0, 0m),
            new FieldSpec(28, "TopLevelForEQDistributionCbx", FieldKind.FixedList, FieldEdition.Both, "بالاترین تراز جهت توزیع نیروی زلزله", "بالاترین تراز برای توزیع نیروی زلزله", false, ListSource.Stories, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(29, "TopLevelCbx", FieldKind.FixedList, FieldEdition.Both, "بالاترین تراز جهت محاسبه پریود تجربی", "بالاترین تراز برای محاسبه دوره تناوب تجربی", false, ListSource.Stories, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(30, "BaseLevelCbx", FieldKind.FixedList, FieldEdition.Both, "تراز پایه برای جهت X", "تراز پایه برای امتداد X", false, ListSource.Stories, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(31, "YBaseLevelCbx", FieldKind.FixedList, FieldEdition.Both, "تراز پایه برای جهت Y", "تراز پایه برای امتداد Y", false, ListSource.Stories, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(32, "PhroXCbx", FieldKind.FixedList, FieldEdition.Both, "ضریب نامعینی در جهت X", "ضریب نامعینی در امتداد X", false, ListSource.Fixed,
                new[] { "1", "1.2" }, 0m, 0m, 0, 0m),
            new FieldSpec(33, "PhroYCbx", FieldKind.FixedList, FieldEdition.Both, "ضریب نامعینی در جهت Y", "ضریب نامعینی در امتداد Y", false, ListSource.Fixed,
                new[] { "1", "1.2" }, 0m, 0m, 0, 0m),
            new FieldSpec(34, "AnalyticalTxTbx", FieldKind.Text, FieldEdition.Both, "دوره تناوب تحلیلی در جهت X", "دوره تناوب تحلیلی در امتداد X", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(35, "AnalyticalTyTbx", FieldKind.Text, FieldEdition.Both, "دوره تناوب تحلیلی در جهت Y", "دوره تناوب تحلیلی در امتداد Y", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(36, "YMianGhabCbx", FieldKind.FixedList, FieldEdition.Both, " اثر میانقاب در کاهش پریود در راستای Y در نظر گرفته شده", "اثر میانقاب در کاهش دوره تناوب در امتداد Y در نظر گرفته شود", false, ListSource.Fixed,
                new[] { "بله", "خیر" }, 0m, 0m, 0, 0m),
            new FieldSpec(37, "MianGhabCbx", FieldKind.FixedList, FieldEdition.Both, " اثر میانقاب در کاهش پریود در راستای X در نظر گرفته شده", "اثر میانقاب در کاهش دوره تناوب در امتداد X در نظر گرفته شود", false, ListSource.Fixed,
                new[] { "بله", "خیر" }, 0m, 0m, 0, 0m),
            new FieldSpec(38, "KharposhteNoNumericUpDown", FieldKind.Numeric, FieldEdition.Both, "تعداد خرپشته", "تعداد خرپشته", false, ListSource.Fixed, NoItems, 0m, 5m, 0, 0m),
            new FieldSpec(39, "FloorNoNumericUpDown", FieldKind.Numeric, FieldEdition.Both, "تعداد سقف", "تعداد سقف", false, ListSource.Fixed, NoItems, 1m, 200m, 0, 1m),
            new FieldSpec(40, "FloorTypeCbx", FieldKind.EditableList, FieldEdition.Both, "نوع سقف", "نوع سقف", false, ListSource.Fixed,
                new[] { "تیرچه بلوک سفالی", "تیرچه بلوک پلی استایرن", "تیرچه کرومیت", "عرشه فولادی", "کامپوزیت ", "دال بتنی", "دال مجوف", "کوبیاکس", "یوبوت ", "اینتل دک", "سقف پیش تنیده", "تیرچه درجا با قالب موقت", "کانتون" }, 0m, 0m, 0, 0m),
            new FieldSpec(41, "StrHeightTbx", FieldKind.Text, FieldEdition.Both, "ارتفاع کل سازه به متر", "ارتفاع کل سازه به متر", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(42, "StrXDirecTxb", FieldKind.Text, FieldEdition.Both, "بعد سازه در جهت X به متر", "بعد سازه در امتداد X به متر", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(43, "StrYDirecTxb", FieldKind.Text, FieldEdition.Both, "بعد سازه در جهت Y به متر", "بعد سازه در امتداد Y به متر", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(44, "FoundHeightTxb", FieldKind.Text, FieldEdition.Both, "ارتفاع فونداسیون به متر", "ارتفاع فونداسیون به متر", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(45, "FoundXDirTxb", FieldKind.Text, FieldEdition.Both, "بعد پی در جهت X به متر", "بعد پی در امتداد X به متر", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(46, "FoundYDirTxb", FieldKind.Text, FieldEdition.Both, "بعد پی در جهت Y به متر", "بعد پی در امتداد Y به متر", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(47, "Reg_Ireg_plan_Txb", FieldKind.Text, FieldEdition.Both, "وضعیت منظمی/نامنظمی درپلان", "وضعیت منظمی/نامنظمی در پلان", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(48, "Reg_Ireg_elev_Txb", FieldKind.Text, FieldEdition.Both, "وضعیت منظمی/نامنظمی در ارتفاع", "وضعیت منظمی/نامنظمی در ارتفاع", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(49, "HampXComboBox", FieldKind.FixedList, FieldEdition.Both, "ضریب همپایه سازی برش ها در جهت X", "ضریب همپایه\u200Cسازی برش\u200Cها در امتداد X", false, ListSource.Fixed,
                new[] { "ضریب 0.9 برای سازه های نامنظم ", "ضریب 0.85 برای سازه های منظم", "ضریب 1.0 برای سازه های نامنظم شدید پیچشی یا طبقه خیلی ضعیف یا طبقه خیلی نرم" }, 0m, 0m, 0, 0m),
            new FieldSpec(50, "HampYComboBox", FieldKind.FixedList, FieldEdition.Both, "ضریب همپایه سازی برش ها در جهت Y", "ضریب همپایه\u200Cسازی برش\u200Cها در امتداد Y", false, ListSource.Fixed,
                new[] { "ضریب 0.9 برای سازه های نامنظم ", "ضریب 0.85 برای سازه های منظم", "ضریب 1.0 برای سازه های نامنظم شدید پیچشی یا طبقه خیلی ضعیف یا طبقه خیلی نرم" }, 0m, 0m, 0, 0m),
            new FieldSpec(51, "HampMethodComboBox", FieldKind.FixedList, FieldEdition.Both, "روش همپایه سازی برش ها", "روش همپایه\u200Cسازی برش\u200Cها", false, ListSource.Fixed,
                new[] { "روش تقسیم مستقیم مولفه ها (مولفه ای)", "SRSS" }, 0m, 0m, 0, 0m),
            new FieldSpec(54, "V5_Ss_Tbx", FieldKind.Text, FieldEdition.V5, "(Ss) شتاب طیفی 0.2 ثانیه — ویرایش 5", "(Ss) شتاب طیفی 0.2 ثانیه (ویرایش 5)", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(55, "V5_S1_Tbx", FieldKind.Text, FieldEdition.V5, "(S1) شتاب طیفی 1.0 ثانیه — ویرایش 5", "(S1) شتاب طیفی 1.0 ثانیه (ویرایش 5)", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(56, "V5_Soil_Cbx", FieldKind.FixedList, FieldEdition.V5, "نوع زمین — ویرایش 5", "نوع زمین (ویرایش 5)", false, ListSource.Fixed,
                new[] { "I", "II", "III", "IV", "V", "VI" }, 0m, 0m, 0, 0m),
            new FieldSpec(57, "V5_Importance_Cbx", FieldKind.FixedList, FieldEdition.V5, "گروه و ضریب اهمیت ساختمان — ویرایش 5", "گروه و ضریب اهمیت ساختمان (ویرایش 5)", false, ListSource.Fixed,
                new[] { "گروه 1 ضریب 1.4", "گروه 2 ضریب 1.2", "گروه 3 ضریب 1", "گروه 4 ضریب 0.8" }, 0m, 0m, 0, 0m),
            new FieldSpec(58, "V5_IsRegular_Chk", FieldKind.Check, FieldEdition.V5, "ساختمان منظم — ویرایش 5", "ساختمان منظم (ویرایش 5)", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(59, "V5_Sds", FieldKind.Text, FieldEdition.V5, "(SDS) شتاب طیفی طرح 0.2 ثانیه — ویرایش 5", "(SDS) شتاب طیفی طرح 0.2 ثانیه (ویرایش 5)", true, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(60, "V5_SD1", FieldKind.Text, FieldEdition.V5, "(SD1) شتاب طیفی طرح 1.0 ثانیه — ویرایش 5", "(SD1) شتاب طیفی طرح 1.0 ثانیه (ویرایش 5)", true, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(61, "V5_SDC", FieldKind.Text, FieldEdition.V5, "(SDC) گروه طراحی لرزه\u200Cای — ویرایش 5", "(SDC) گروه طراحی لرزه\u200Cای (ویرایش 5)", true, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
            new FieldSpec(62, "TozihatTxb", FieldKind.Text, FieldEdition.Both, "توضیحات", "توضیحات", false, ListSource.Fixed, NoItems, 0m, 0m, 0, 0m),
        };
    }
}
