using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// متن دلیل‌ها با ارجاع به بند ویرایش ۵ ساخته می‌شود.
    /// برای ویرایش ۴، این ارجاع با بند متناظر ویرایش ۴ جایگزین می‌شود.
    /// </summary>
    public static class OacEdition
    {
        public const string Ed5ReasonClause = "بند ۳-۶-۲ الف";
        public const string Ed4ReasonClause = "بند ۳-۱-۴ الف";

        /// <summary>
        /// Only Ed5ReasonClause text is rewritten, as an exact ordinal substring. Reason text
        /// without it passes through unchanged.
        /// </summary>
        public static IEnumerable<string> Reasons(IEnumerable<string> reasons, bool isEd5)
            => isEd5 ? reasons : reasons.Select(r => r.Replace(Ed5ReasonClause, Ed4ReasonClause));
    }

    /// <summary>
    /// انبار داده‌ی پروژه در حافظه.
    /// </summary>
    public sealed class MemoryProjectStore : IOacProjectStore
    {
        /// <summary>
        /// Keys are case-sensitive. A stored null is kept and reads back as null, the same as a
        /// missing key.
        /// </summary>
        private readonly Dictionary<string, string?> _d = new(System.StringComparer.Ordinal);
        public string? Read(string key) => _d.TryGetValue(key, out var v) ? v : null;
        public void Write(string key, string? value) => _d[key] = value;
    }

    /// <summary>
    /// ضریب نامعینی به‌همراه منبع آن و گروه طراحی لرزه‌ای.
    /// NeedsInput یعنی مقدار در پروژه ثبت نشده و مقدار پیش‌فرض به کار رفته است.
    /// </summary>
    public sealed class RhoValue(double value, RhoSource source, int designGroup)
    {
        public double Value { get; } = value;
        public RhoSource Source { get; } = source;
        public int DesignGroup { get; } = designGroup;
        /// <summary>
        /// Both default sources count as missing input. Project and DesignGroupTable values are
        /// considered supplied.
        /// </summary>
        public bool NeedsInput => Source == RhoSource.Default || Source == RhoSource.Ed4Default;

        public string SourceText => Source switch
        {
            RhoSource.Project => "از اطلاعات پروژه",
            RhoSource.DesignGroupTable => "جدول ضریب نامعینی، گروه طراحی لرزه‌ای " + DesignGroup.ToString(CultureInfo.InvariantCulture),
            RhoSource.Ed4Default => "ثبت نشده؛ 1.2 به کار رفت",
            _ => "ثبت نشده؛ بیشینه جدول به کار رفت",
        };

        /// <summary>
        /// Zero, negative or unparsable project values fall back to 1.2 instead of being used.
        /// </summary>
        public static RhoValue ResolveEd4(IOacProjectStore store, string key)
            => TryNumber(store.Read(key), out var p) && p > 0
                ? new RhoValue(p, RhoSource.Project, 0)
                : new RhoValue(1.2, RhoSource.Ed4Default, 0);

        /// <summary>آیا مقدار برابر 1.0 یا 1.2 است.</summary>
        public static bool IsEd4Value(double v) =>
            System.Math.Abs(v - 1.0) < 1e-9 || System.Math.Abs(v - 1.2) < 1e-9;

        public static RhoValue Resolve(IOacProjectStore store, string key)
        {
            if (TryNumber(store.Read(key), out var v) && v > 0)
                return new RhoValue(v, RhoSource.Project, 0);
            // Only design groups 1 to 3 are accepted. Group 3 maps to 1.3 and groups 1 and 2 map
            // to 1.2. Anything else falls through to the 1.3 default.
            if (int.TryParse(store.Read("V5_SDC"), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out var g) && g >= 1 && g <= 3)
                return new RhoValue(g == 3 ? 1.3 : 1.2, RhoSource.DesignGroupTable, g);
            return new RhoValue(1.3, RhoSource.Default, 0);
        }

        /// <summary>
        /// Invariant culture means a comma decimal separator will not parse as a fraction. Null is
        /// treated as empty and fails.
        /// </summary>
        internal static bool TryNumber(string? s, out double v)
            => double.TryParse((s ?? "").Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out v);
    }

    /// <summary>
    /// سطح نامنظمی پیچشی ثبت‌شده در اطلاعات پروژه (۰ تا ۲).
    /// اگر مقدار نامعتبر یا ثبت‌نشده باشد، null برمی‌گردد.
    /// </summary>
    public static class TorsionalLevel
    {
        public static int? Read(IOacProjectStore store)
            => int.TryParse((store.Read("V5_TorsionalIrregularity") ?? "").Trim(),
                      NumberStyles.Integer, CultureInfo.InvariantCulture, out var lv) && lv >= 0 && lv <= 2
                ? lv
                : null;

        public static string Text(int? level) => level switch
        {
            0 => "منظم",
            1 => "نامنظمی پیچشی زیاد",
            2 => "نامنظمی پیچشی شدید",
            _ => "نامشخص (کنترل نامنظمی پیچشی اجرا نشده)",
        };
    }

    /// <summary>
    /// برچسب‌های ذخیره‌شده برای نمایش جزئیات، جداشده با |.
    /// اگر چیزی ثبت نشده باشد، null برمی‌گردد.
    /// </summary>
    public static class DetailStacks
    {
        public static HashSet<string>? Read(IOacProjectStore store)
        {
            var raw = store.Read("V5_OAC_Detail");
            // A stored empty string gives an empty set, not null. Null means nothing was ever
            // saved, which callers can tell apart from everything cleared.
            return raw == null ? null : new HashSet<string>(raw.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries), System.StringComparer.Ordinal);
        }

        public static void Write(IOacProjectStore store, IEnumerable<string> labels)
            => store.Write("V5_OAC_Detail", string.Join("|", labels.OrderBy(static x => x, System.StringComparer.Ordinal)));
    }

    /// <summary>
    /// برچسب‌های علامت‌نخورده، جداشده با |.
    /// </summary>
    public static class UntickedStacks
    {
        public static HashSet<string> Read(IOacProjectStore store)
            => new((store.Read("V5_OAC_Unticked") ?? "").Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries), System.StringComparer.Ordinal);

        public static void Write(IOacProjectStore store, IEnumerable<string> labels)
            => store.Write("V5_OAC_Unticked", string.Join("|", labels.Distinct(System.StringComparer.Ordinal).OrderBy(static x => x, System.StringComparer.Ordinal)));
    }

    /// <summary>
    /// نام حالت‌های بارِ کنارگذاشته، جداشده با |.
    /// مقایسه‌ی نام‌ها بدون توجه به بزرگی و کوچکی حروف انجام می‌شود.
    /// </summary>
    public static class ExcludedCases
    {
        public static HashSet<string> Read(IOacProjectStore store)
            => new((store.Read("V5_OAC_ExcludedCases") ?? "").Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries), System.StringComparer.OrdinalIgnoreCase);

        public static void Write(IOacProjectStore store, IEnumerable<string> names)
            => store.Write("V5_OAC_ExcludedCases", string.Join("|", names.Distinct(System.StringComparer.OrdinalIgnoreCase).OrderBy(static x => x, System.StringComparer.Ordinal)));
    }
}
