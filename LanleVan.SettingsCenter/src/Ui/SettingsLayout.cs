/*
 * Describes the settings window's content as data: pages hold cards, cards hold rows, and a row's
 * Kind decides whether it is a catalogue setting, a checklist, load colours or a non-setting entry
 * such as a folder, cache, key request, version, import/export or reset. The static Pages list is
 * built once in a field initializer. Optional row and card traits (Warn, EnabledBy, Presets,
 * Options, Beta, Danger) are set by object initializers after each constructor runs. Lookups walk
 * that list linearly: Page finds by id, PageOf and CardOf find what holds a given row instance,
 * and KeysOf turns a row into the catalogue keys it edits, so a Setting row yields its own Key and
 * a Folder row yields none.
 */
using System.Collections.Generic;
using System.Linq;
using LanleVan.SettingsCenter.Model;
using Dalnoro.FeatureKit.Ui;

namespace LanleVan.SettingsCenter.Ui
{
    /// <summary>
    /// One row of a settings card. Key is a catalogue key only for Setting rows, since Def and
    /// KeysOf look it up only then; other kinds carry dotted ids such as "folder.backup" or
    /// "settings.io". ToString returns Key, so a row shows as its key wherever it is turned into
    /// text.
    /// </summary>
    public sealed class RowSpec
    {
        /// <summary>
        /// Stores the five values as given, with no null or format checks; the settable traits keep
        /// their defaults unless an initializer sets them: null for Warn and EnabledBy, empty
        /// arrays for Presets and Options.
        /// </summary>
        public RowSpec(string key, RowKind kind, string label, string hint, string keywords)
        {
            Key = key;
            Kind = kind;
            Label = label;
            Hint = hint;
            // Keywords stays one space-separated string mixing Persian and English words; it is
            // kept as written, not split here.
            Keywords = keywords;
        }

        /// <summary>
        /// Must match another row's EnabledBy exactly for gating to line up. In the shown data
        /// every EnabledBy names a Setting row in the same card: Backup_time_CheckBox1, showFooter,
        /// ProjectInfoToolStripMenuItem and HazardMapOnline.
        /// </summary>
        public string Key { get; }
        /// <summary>
        /// Decides what KeysOf returns (Setting, Checklist and LoadColours edit keys; other kinds
        /// edit none) and whether Def queries the catalogue at all.
        /// </summary>
        public RowKind Kind { get; }
        public string Label { get; }
        /// <summary>
        /// Free help text shown with the label; for folder.reports it ends with a colon, ahead of
        /// the sample file name the reports row describes.
        /// </summary>
        public string Hint { get; }
        /// <summary>Search keywords besides the label and the sentence.</summary>
        public string Keywords { get; }
        /// <summary>The consequence disclosure shown with the row.</summary>
        public string Warn { get; set; }
        /// <summary>The key of the row that gates this child row.</summary>
        public string EnabledBy { get; set; }
        /// <summary>The catalogue entry of a setting row, or null for any other row or an unknown key.</summary>
        public SettingDef Def => Kind == RowKind.Setting ? SettingsCatalog.Find(Key) : null;

        /// <summary>A row is shown as its control key.</summary>
        public override string ToString() => Key;

        /// <summary>The preset buttons a Setting row offers.</summary>
        public IReadOnlyList<int> Presets { get; set; } = System.Array.Empty<int>();
        /// <summary>The choices a Setting row offers: id and Persian caption, in the order written here.</summary>
        public IReadOnlyList<KeyValuePair<string, string>> Options { get; set; } = System.Array.Empty<KeyValuePair<string, string>>();
    }

    /// <summary>
    /// A titled group of rows inside a page. Beta and Danger are plain flags left false unless an
    /// initializer sets them. In Pages, Beta marks the two appearance cards for the modern menu and
    /// project-info window, and Danger marks only the reset card.
    /// </summary>
    public sealed class CardSpec
    {
        public CardSpec(string title, params RowSpec[] rows)
        {
            Title = title;
            // Rows is the params array itself, not a copy, so a card built from an existing array
            // shares that array. Order is the argument order, which is the order PageSpec.Rows and
            // the lookups below walk.
            Rows = rows;
        }

        public string Title { get; }
        /// <summary>
        /// PageOf and CardOf rely on Contains over this list. RowSpec does not override Equals, so
        /// membership is by reference: only the instance created inside Pages is found.
        /// </summary>
        public IReadOnlyList<RowSpec> Rows { get; }
        /// <summary>The «بتا» badge of an experimental-options card.</summary>
        public bool Beta { get; set; }
        /// <summary>A destructive card (reset everything).</summary>
        public bool Danger { get; set; }
    }

    /// <summary>
    /// One page of the settings window. Id is what Page looks up. Icon is a path-data string built
    /// from literal move, line and arc segments, some concatenated with circles from C. Cards group
    /// the rows shown under it.
    /// </summary>
    public sealed class PageSpec
    {
        public PageSpec(string id, string title, string sub, string icon, params CardSpec[] cards)
        {
            Id = id;
            Title = title;
            Sub = sub;
            Icon = icon;
            // As with CardSpec, the params array is kept directly as Cards.
            Cards = cards;
        }

        /// <summary>
        /// Page returns the first page with this id; the eight shown ids are all distinct, so each
        /// resolves to exactly one page.
        /// </summary>
        public string Id { get; }
        public string Title { get; }
        public string Sub { get; }
        /// <summary>
        /// Path commands in a 24-unit box. For example C(15, 7, 2) appends "M13,7 A2,2 0 1 0 17,7
        /// A2,2 0 1 0 13,7 ", two half-circle arcs that close one circle.
        /// </summary>
        public string Icon { get; }
        public IReadOnlyList<CardSpec> Cards { get; }
        /// <summary>
        /// Flattens cards in order and rows within each card, lazily and afresh on each
        /// enumeration. For the backup page this yields its five automatic-backup rows, then
        /// folder.backup: six rows in all.
        /// </summary>
        public IEnumerable<RowSpec> Rows => Cards.SelectMany(c => c.Rows);
    }

    /// <summary>Pure data: the settings pages, their cards and rows.</summary>
    public static class SettingsLayout
    {
        /// <summary>
        /// Captions for the four Effect values listed. A value with no entry makes the indexer
        /// throw KeyNotFoundException, so callers unsure of a value should use TryGetValue.
        /// </summary>
        public static readonly IReadOnlyDictionary<Effect, string> EffectText = new Dictionary<Effect, string>
        {
            [Effect.Now] = "فوری",
            [Effect.NextReport] = "از گزارش بعدی",
            [Effect.NextOpen] = "از باز کردن بعدی",
            [Effect.Restart] = "پس از اجرای دوباره",
        };

        /// <summary>A circle as an icon path fragment.</summary>
        private static string C(double cx, double cy, double r) =>
            System.FormattableString.Invariant($"M{cx - r},{cy} A{r},{r} 0 1 0 {cx + r},{cy} A{r},{r} 0 1 0 {cx - r},{cy} ");

        /// <summary>A load colour key's display name: a few keys have fixed names, the rest drop the Col_ prefix.</summary>
        public static string LoadColourLabel(string key) => key == "Col_BackG" ? "زمینه"
            : key == "Col_ForG" ? "نوشته"
            : key == "Col_Spx" ? "SpX"
            : key == "Col_Spy" ? "SpY"
            : key == "Col_SpxT" ? "SpXT"
            : key == "Col_SpyT" ? "SpYT"
            : key == "Col_wind" ? "Wind"
            : key.Substring(4);

        /// <summary>The eight pages in order.</summary>
        public static readonly IReadOnlyList<PageSpec> Pages = new[]
        {
            new PageSpec("general", "عمومی", "محیط کار، تحلیل و شروع کار کارامحاسب",
                "M4,7 H13 M17,7 H20 M4,17 H7 M11,17 H20 M4,12 H9 M13,12 H20 " + C(15, 7, 2) + C(9, 17, 2) + C(11, 12, 2),
                new CardSpec("محیط کار",
                    new RowSpec("ui.language", RowKind.Info, "زبان برنامه", "رابط کارامحاسب فقط به زبان فارسی است.", "زبان فارسی language"),
                    new RowSpec("ETABSnn", RowKind.Info, "نسخه ایتبس متصل", "در هر اتصال به ایتبس خودکار تشخیص داده می‌شود. برای تغییر آن از منوی «انتخاب نسخه ETABS» استفاده کنید.", "etabs نسخه version اتصال")),
                new CardSpec("تحلیل",
                    new RowSpec("AskForAnalysisOption", RowKind.Setting, "پیش از هر تحلیل سؤال شود", "پیش از آن‌که کارامحاسب مدل را تحلیل کند، از شما تأیید گرفته شود.", "تحلیل آنالیز analysis سوال سؤال اجازه تأیید تایید run")),
                new CardSpec("شروع کار",
                    new RowSpec("CheckUpdatesOnStart", RowKind.Setting, "بررسی خودکار به‌روزرسانی هنگام شروع", "پس از اتصال به ایتبس، یک بار وجود نسخه جدید بررسی می‌شود.", "به‌روزرسانی بروزرسانی update نسخه جدید"),
                    new RowSpec("ShowEditionNotice", RowKind.Setting, "نمایش یادآور ویرایش استاندارد 2800 پس از باز کردن مدل", "کارت کوچکی که ویرایش استاندارد پروژه را یادآوری می‌کند.", "ویرایش 2800 یادآور edition notice"))),
            new PageSpec("backup", "پشتیبان‌گیری", "نسخه‌های پشتیبان از فایل مدل، کنار همان فایل",
                "M3.5,12 A8.5,8.5 0 1 0 6,6 M3,4 V8 H7 M12,8 V12 L15,14",
                new CardSpec("پشتیبان خودکار",
                    new RowSpec("Backup_CheckBox", RowKind.Setting, "پشتیبان‌گیری هنگام باز شدن فایل", "هر بار که فایلی از طریق کارامحاسب باز می‌شود، یک نسخه پشتیبان ساخته می‌شود.", "پشتیبان backup باز شدن فایل"),
                    new RowSpec("Backup_time_CheckBox1", RowKind.Setting, "پشتیبان‌گیری زمان‌بندی‌شده", "در فاصله‌های زمانی مشخص، از مدل باز نسخه پشتیبان گرفته می‌شود.", "پشتیبان زمان بندی timer backup"),
                    new RowSpec("Backup_time", RowKind.Setting, "فاصله زمانی", "هر چند دقیقه یک بار.", "دقیقه فاصله زمان interval") { EnabledBy = "Backup_time_CheckBox1", Presets = new[] { 5, 10, 15, 20, 30 } },
                    new RowSpec("BackupKeepCount", RowKind.Setting, "بیشترین تعداد نسخه نگه‌داری‌شده", "با رسیدن به این تعداد، قدیمی‌ترین پشتیبان همان مدل حذف می‌شود. صفر یعنی نامحدود.", "تعداد نسخه حذف قدیمی retention نگه داری"),
                    new RowSpec("BackupToast", RowKind.Setting, "اعلان پس از هر پشتیبان‌گیری", "پیام کوتاهی که ساخته شدن نسخه پشتیبان را خبر می‌دهد.", "اعلان پیام toast پشتیبان")),
                new CardSpec("پوشه پشتیبان مدل جاری",
                    new RowSpec("folder.backup", RowKind.Folder, "پوشه پشتیبان", "نسخه‌های پشتیبان کنار فایل مدل نگه‌داری می‌شوند.", "پوشه folder پشتیبان backup"))),
            new PageSpec("reports", "گزارش‌ها", "رنگ‌بندی، هدر و فوتر و رفتار پس از ساخت گزارش‌های Word",
                "M7,3 H14 L19,8 V21 H7 Z M14,3 V8 H19 M10,13 H16 M10,17 H16",
                new CardSpec("قالب رنگی گزارش‌ها",
                    new RowSpec("palette", RowKind.Setting, "قالب رنگی", "رنگ نوارها، سرستون‌ها و جدول‌های همه گزارش‌های Word.", "رنگ قالب palette color theme جدول"),
                    new RowSpec("ForColorForHeaderFooter", RowKind.Setting, "رنگ نوشته هدر، فوتر و سرستون جدول‌ها", "روی نوارهای رنگی گزارش باید خوانا باشد.", "رنگ نوشته هدر فوتر header footer text color")),
                new CardSpec("هدر و فوتر",
                    new RowSpec("ShowHeader", RowKind.Setting, "نمایش هدر", "نوار بالای هر صفحه گزارش.", "هدر header"),
                    new RowSpec("showFooter", RowKind.Setting, "نمایش فوتر", "نوار پایین هر صفحه گزارش.", "فوتر footer"),
                    new RowSpec("TextBoxFooter", RowKind.Setting, "متن فوتر", "متنی که پایین هر صفحه گزارش چاپ می‌شود.", "متن فوتر footer text") { EnabledBy = "showFooter" },
                    new RowSpec("ShowLogo", RowKind.Setting, "نمایش لوگوی کارامحاسب در گزارش", "لوگوی کوچک کارامحاسب در هدر گزارش‌ها.", "لوگو logo")),
                new CardSpec("پس از ساخت گزارش",
                    new RowSpec("AskForOpeningMSwodReport", RowKind.Setting, "باز شدن خودکار فایل Word", "اگر خاموش باشد، پس از ساخت گزارش پرسیده می‌شود که فایل باز شود یا نه.", "باز شدن خودکار word open report"),
                    new RowSpec("ExportPdfDefault", RowKind.Setting, "ذخیره PDF کنار Word به صورت پیش‌فرض", "در پنجره‌هایی که خروجی PDF دارند، این گزینه از پیش انتخاب می‌شود.", "pdf خروجی export"),
                    new RowSpec("folder.reports", RowKind.Folder, "پوشه گزارش‌های مدل جاری", "نمونه نام فایلی که ساخته می‌شود:", "پوشه گزارش reports folder نام فایل"))),
            new PageSpec("controls", "کنترل‌های تعاملی", "کنترل‌هایی که هنگام ذخیره و تحلیل مدل اجرا می‌شوند",
                "M12,3 L19,6 V11 C19,16 16,19 12,21 C8,19 5,16 5,11 V6 Z M9,12 L11,14 L15,10",
                new CardSpec("اجرا",
                    new RowSpec("DoControlsOnSaveAndAnalysisCheckBox", RowKind.Setting, "اجرای کنترل‌ها هنگام ذخیره و تحلیل", "کنترل‌های انتخاب‌شده پس از هر ذخیره یا تحلیل مدل اجرا می‌شوند.", "کنترل تعاملی ذخیره تحلیل آنالیز interactive") { Warn = "این گزینه در هر بار اجرای کارامحاسب دوباره خاموش می‌شود." },
                    new RowSpec("JustShowErrors", RowKind.Setting, "فقط خطاها نمایش داده شوند", "کنترل‌هایی که قبول شده‌اند پیامی نشان نمی‌دهند.", "خطا error فقط")),
                new CardSpec("اطلاعات پروژه در چک‌لیست",
                    new RowSpec("ProjectInfoToolStripMenuItem", RowKind.Setting, "نمایش اطلاعات پروژه در گزارش چک‌لیست", "جدول مشخصات پروژه در ابتدای گزارش چک‌لیست.", "چک لیست اطلاعات پروژه checklist"),
                    new RowSpec("checklist.fields", RowKind.Checklist, "ردیف‌های جدول", "کدام مشخصات در جدول بیاید.", "کد پروژه نام کاربری کارفرما مشاور پلاک استان شهر آدرس اسکلت") { EnabledBy = "ProjectInfoToolStripMenuItem" })),
            new PageSpec("appearance", "ظاهر", "منوی کارامحاسب، اعلان‌ها و رنگ انواع بار",
                "M12,3 A9,9 0 1 0 12,21 C13.2,21 13.6,20 13,19 C12.3,17.8 13.1,16.5 14.5,16.5 H17 A4,4 0 0 0 21,12.5 C21,7.5 17,3 12,3 Z " + C(7.5, 11, 1.2) + C(10, 7, 1.2) + C(15, 7.5, 1.2),
                new CardSpec("منوی کارامحاسب",
                    new RowSpec("ModernMenu", RowKind.Setting, "ظاهر منوی کارامحاسب", "منوی مدرن همان گزینه‌های منوی کلاسیک را با ظاهر تازه نشان می‌دهد.", "منو مدرن کلاسیک menu modern classic")) { Beta = true },
                new CardSpec("پنجره اطلاعات پروژه",
                    new RowSpec("ModernProjectInfo", RowKind.Setting, "پنجره جدید «اطلاعات پروژه» (بتا)", "روشن باشد، منوی «اطلاعات پروژه» پنجره جدید را باز می‌کند. پنجره جدید همیشه از «اطلاعات پروژه جدید (بتا)» هم باز می‌شود.", "اطلاعات پروژه پنجره جدید کلاسیک project info")) { Beta = true },
                new CardSpec("نوار انتظار",
                    new RowSpec("BusyBannerStyle", RowKind.Setting, "ظاهر نوار انتظار", "نواری که هنگام آنالیز و عملیات طولانی زیر منوی کارامحاسب نمایش داده می‌شود.", "نوار انتظار صبر کنید عملیات busy waiting banner style") { Options = Dalnoro.FeatureKit.Ui.BusyBannerStyles.Ids.Select(id => new KeyValuePair<string, string>(id, Dalnoro.FeatureKit.Ui.BusyBannerStyles.PersianName(id))).ToArray() }),
                new CardSpec("اعلان‌ها",
                    new RowSpec("ToastScale", RowKind.Setting, "مدت نمایش اعلان‌ها", "اعلان‌ها کوتاه‌تر یا بلندتر از زمان پیش‌فرض خود دیده می‌شوند.", "اعلان مدت زمان toast duration"),
                    new RowSpec("ToastCorner", RowKind.Setting, "گوشه نمایش اعلان‌ها", "اعلان‌ها در کدام گوشه صفحه نمایش ظاهر شوند.", "گوشه اعلان corner position")),
                new CardSpec("رنگ انواع بار در پنجره ترکیب بارها",
                    new RowSpec("loadcolours", RowKind.LoadColours, "رنگ هر نوع بار", "رنگی که هر نوع بار در فهرست ترکیب‌ها با آن نوشته می‌شود.", "رنگ بار ترکیب dead live load colour combination"))),
            new PageSpec("hazard", "نقشه خطر ویرایش 5", "نقشه آنلاین پنجره «انتخاب شهر - شتاب طیفی Ss و S1»",
                "M3,6 L9,4 L15,6 L21,4 V18 L15,20 L9,18 L3,20 Z M9,4 V18 M15,6 V20",
                new CardSpec("نقشه آنلاین",
                    new RowSpec("HazardMapOnline", RowKind.Setting, "نمایش نقشه آنلاین به صورت پیش‌فرض", "اگر خاموش باشد، نقشه ترسیمی بدون اینترنت نمایش داده می‌شود.", "نقشه آنلاین map online"),
                    new RowSpec("HazardMapLayer", RowKind.Setting, "لایه پایه", "لایه‌ای که نقشه با آن باز می‌شود.", "لایه ماهواره خیابان توپوگرافی layer satellite") { EnabledBy = "HazardMapOnline", Options = new[] { new KeyValuePair<string, string>("osm", "خیابان‌ها"), new KeyValuePair<string, string>("sat", "ماهواره"), new KeyValuePair<string, string>("topo", "توپوگرافی") } },
                    new RowSpec("HazardMapOpacity", RowKind.Setting, "شفافیت لایه خطر", "میزان شفافیت لایه رنگی خطر روی نقشه.", "شفافیت opacity لایه خطر") { EnabledBy = "HazardMapOnline" }),
                new CardSpec("حافظه کاشی‌های نقشه",
                    new RowSpec("cache.tiles", RowKind.Cache, "کاشی‌های ذخیره‌شده", "کاشی‌های نقشه برای باز شدن سریع‌تر روی این رایانه نگه‌داری می‌شوند.", "حافظه کاشی cache پاک کردن"))),
            new PageSpec("license", "قفل و به‌روزرسانی", "درخواست به‌روزرسانی قفل و نسخه نصب‌شده",
                C(8, 15, 4) + "M11,12 L19,4 M16,7 L18,9 M14,9 L16,11",
                new CardSpec("درخواست به‌روزرسانی قفل",
                    new RowSpec("lock.request", RowKind.KmKey, "ساخت فایل درخواست", "فایلی ساخته می‌شود که باید آن را به ایمیل گروه کارامحاسب بفرستید.", "فعالسازی قفل kmkey درخواست ایمیل")),
                new CardSpec("نسخه",
                    new RowSpec("version", RowKind.Version, "نسخه نصب‌شده", "نسخه‌های جدید و فهرست تغییرات در وب‌سایت منتشر می‌شوند.", "نسخه به‌روزرسانی بروزرسانی update version"))),
            new PageSpec("advanced", "پیشرفته", "پوشه‌ها، پشتیبان تنظیمات و بازنشانی",
                "M14.5,6.5 A3.5,3.5 0 0 0 9.9,10.9 L4,16.8 L7.2,20 L13.1,14.1 A3.5,3.5 0 0 0 17.5,9.5 L15.4,11.6 L13,11 L12.4,8.6 Z",
                new CardSpec("پوشه‌ها",
                    new RowSpec("folder.logs", RowKind.Folder, "پوشه گزارش خطاها", "اگر با خطایی روبه‌رو شدید، این پوشه را برای پشتیبانی بفرستید.", "لاگ log خطا crash"),
                    new RowSpec("folder.settings", RowKind.Folder, "پوشه تنظیمات", "محل ذخیره تنظیمات کارامحاسب روی این رایانه.", "پوشه تنظیمات settings folder")),
                new CardSpec("پشتیبان تنظیمات",
                    new RowSpec("settings.io", RowKind.Io, "خروجی و ورود تنظیمات", "همه تنظیمات این پنجره در یک فایل ذخیره می‌شود تا روی رایانه دیگری وارد شود. اطلاعات قفل در آن نیست.", "خروجی ورود import export انتقال"),
                    new RowSpec("settings.upgrade", RowKind.Fact, "حفظ تنظیمات هنگام نصب نسخه جدید", "پس از نصب نسخه جدید کارامحاسب، تنظیمات شما حفظ می‌شود.", "نصب نسخه جدید حفظ upgrade")),
                new CardSpec("بازنشانی",
                    new RowSpec("settings.resetAll", RowKind.ResetAll, "بازنشانی همه تنظیمات", "همه گزینه‌های این پنجره به مقدار پیش‌فرض برمی‌گردند. نسخه ایتبس و اطلاعات قفل تغییر نمی‌کنند.", "بازنشانی پیش فرض reset default")) { Danger = true }),
        };

        /// <summary>Checklist field keys and the labels shown for them.</summary>
        public static readonly IReadOnlyDictionary<string, string> ChecklistLabels = new Dictionary<string, string>
        {
            ["ProjectCodeTbxBool"] = "کد پروژه",
            ["ProjectNameTbxBool"] = "نام پروژه",
            ["KarbariTbxBool"] = "کاربری",
            ["KarfarmaTbxBool"] = "کارفرما",
            ["MoshaverTxbBool"] = "شرکت مشاور / دفتر طراحی / محاسب",
            ["PelakSabtiTxbBool"] = "پلاک ثبتی",
            ["OstanTxbBool"] = "استان محل احداث پروژه",
            ["ShahrTxbBool"] = "شهر محل احداث پروژه",
            ["AdressTxbBool"] = "آدرس محل احداث پروژه",
            ["StrTypeCbxBool"] = "نوع اسکلت سازه",
        };

        /// <summary>
        /// Linear scan of Pages. First throws InvalidOperationException for an id no page has, for
        /// example Page("colours"), rather than returning null.
        /// </summary>
        public static PageSpec Page(string id) => Pages.First(p => p.Id == id);
        /// <summary>
        /// Every row of every page in page, card, then row order. It is rebuilt on each
        /// enumeration, so repeated use walks all pages again.
        /// </summary>
        public static IEnumerable<RowSpec> AllRows => Pages.SelectMany(p => p.Rows);
        /// <summary>
        /// Matches by reference, because RowSpec has no Equals override. A new
        /// RowSpec("ShowHeader", ...) is not found even though a row with that key exists on the
        /// reports page, and First then throws InvalidOperationException.
        /// </summary>
        public static PageSpec PageOf(RowSpec row) => Pages.First(p => p.Rows.Contains(row));
        /// <summary>
        /// Same reference rule as PageOf. Each row in Pages is constructed once inside one card, so
        /// the first matching card is the only one.
        /// </summary>
        public static CardSpec CardOf(RowSpec row) => Pages.SelectMany(p => p.Cards).First(c => c.Rows.Contains(row));

        /// <summary>The keys one row edits: a Setting edits its own catalogue key; the checklist edits its
        /// fields; LoadColours the load colour keys; every other row edits none.</summary>
        public static IEnumerable<string> KeysOf(RowSpec row) =>
            row.Kind == RowKind.Setting ? new[] { row.Key }
            : row.Kind == RowKind.Checklist ? SettingsCatalog.ChecklistFieldKeys
            : row.Kind == RowKind.LoadColours ? SettingsCatalog.LoadColours.Select(c => c.Key)
            : System.Linq.Enumerable.Empty<string>();
    }
}
