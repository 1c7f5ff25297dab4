/*
 * Turns a stored run record into one status line with a kind ("none", "fail", "neutral" or "pass")
 * and a tooltip. From calls TryParse on the pipe-separated record. If parsing fails, it gives the
 * not-checked line. Otherwise it checks required, then confirmed, then complete, in that order,
 * and the first match sets the text and kind. The tooltip repeats the recorded date, the counts
 * and the maximum ratio, with the date and maximum wrapped in LRMs.
 */
using System;
using System.Globalization;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// One status line read back from a recorded run. The LRMs keep the
    /// left-to-right runs (dates, ratios, the 100-30 rule) intact inside the
    /// Persian text.
    /// </summary>
    public sealed class OacVerdictLine
    {
        public const string Lrm = "\u200E";
        public const string Prefix = "ستون\u200Cهای محل تقاطع: ";
        public const string TipTitle = "کنترل ستون\u200Cهای محل تقاطع سیستم\u200Cها";

        /// <summary>
        /// Builds the line from the recorded run
        /// (required|confirmed|stacks|complete|max|date); an unreadable record
        /// reads as not yet checked.
        /// </summary>
        public static OacVerdictLine From(string recorded)
        {
            // On a failed parse, this line's tooltip gives no run details, because none could be
            // read.
            if (!TryParse(recorded, out int required, out int confirmed, out int stacks, out bool complete, out string max, out string date))
                return new OacVerdictLine("ستون\u200Cهای محل تقاطع: بررسی نشده است",
                    "none", "این کنترل هنوز برای این پروژه اجرا نشده است. از منوی کنترل\u200Cها، «کنترل ستون\u200Cهای محل تقاطع سیستم\u200Cها» را اجرا کنید.");
            string tip = "آخرین اجرا: \u200E" + date + "\u200E. ستون\u200Cهای محل تقاطع: " + confirmed.ToString(CultureInfo.InvariantCulture) + " از " + stacks.ToString(CultureInfo.InvariantCulture) + "؛ بیشینه نسبت: \u200E" + max + "\u200E."
                + Environment.NewLine + "این نتیجه در پنجره کنترل ستون\u200Cهای محل تقاطع ثبت شده و از مدل دوباره خوانده نمی\u200Cشود؛ اگر مدل تغییر کرده است، آن کنترل را دوباره اجرا کنید.";
            // -1 is the only negative value TryParse accepts for required. It gives a fail line
            // with no count, and a positive count gives a fail line that names it.
            if (required < 0) return new OacVerdictLine(Prefix + Ortho + " برای کل سازه الزامی است", "fail", tip);
            if (required > 0) return new OacVerdictLine(Prefix + Ortho + " برای " + required.ToString(CultureInfo.InvariantCulture) + " ستون الزامی است", "fail", tip);
            // Because required is checked first, a run with required columns fails even when
            // confirmed is 0. A zero confirmed count is reported before completeness is looked at.
            if (confirmed == 0) return new OacVerdictLine("ستون\u200Cهای محل تقاطع: تیک «در تقاطع» همه ستون\u200Cها برداشته شده است", "neutral", tip);
            if (!complete) return new OacVerdictLine("ستون\u200Cهای محل تقاطع: بررسی کامل نشد", "neutral", tip);
            // Pass needs required 0, confirmed above 0 and complete 1. For example,
            // "0|5|7|1|0.18|…" passes, "0|5|7|0|…" is neutral, and "3|5|7|1|…" fails for 3
            // columns.
            return new OacVerdictLine(Prefix + Ortho + " الزامی نیست", "pass", tip);
        }

        /// <summary>Parses a recorded run; false when a field is missing or out of range.</summary>
        public static bool TryParse(string recorded,
            out int required, out int confirmed, out int stacks, out bool complete,
            out string max, out string date)
        {
            // The outs are set before any early return, so a failed parse leaves zeros, false and
            // empty strings.
            required = confirmed = stacks = 0;
            complete = false;
            max = date = "";
            if (string.IsNullOrWhiteSpace(recorded)) return false;
            var p = recorded.Split('|');
            // Fields after the sixth are ignored.
            if (p.Length < 6) return false;
            // NumberStyles.Integer allows a leading sign and surrounding whitespace, so " 2 "
            // parses as 2. Values below -1 are rejected.
            if (!int.TryParse(p[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out required) || required < -1) return false;
            if (!int.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out confirmed) || confirmed < 0) return false;
            if (!int.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out stacks) || stacks < 0) return false;
            // The complete flag is not trimmed, so it must be exactly "0" or "1".
            if (p[3] != "0" && p[3] != "1") return false;
            complete = p[3] == "1";
            // Max and date are only trimmed, not checked, so any text, including empty, is
            // accepted and shown as is.
            max = p[4].Trim();
            date = p[5].Trim();
            return true;
        }

        /// <summary>
        /// The LRMs keep "100-30" reading left to right inside the right-to-left sentence.
        /// </summary>
        private static string Ortho => "\u200E100-30\u200E";

        private OacVerdictLine(string text, string kind, string tip) { Text = text; Kind = kind; Tip = tip; }

        public string Text { get; }
        public string Kind { get; }
        public string Tip { get; }
    }
}
