using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LanleVan.ProjectInfo.Model
{
    /// <summary>
    /// Rules ported one-for-one from the classic form, because saved projects depend on them.
    /// </summary>
    public static class ClassicRules
    {
        /// <summary>Case-insensitive text comparison; null equals empty.</summary>
        public static bool TextEquals(string a, string b) => Microsoft.VisualBasic.CompilerServices.Operators.CompareString(a, b, true) == 0;

        /// <summary>
        /// Case-sensitive binary comparison; null equals empty.
        /// </summary>
        public static bool BinaryEquals(string a, string b) => Microsoft.VisualBasic.CompilerServices.Operators.CompareString(a, b, false) == 0;

        /// <summary><c>Microsoft.VisualBasic.Information.IsNumeric</c>.</summary>
        public static bool IsNumeric(string text) =>
            Microsoft.VisualBasic.Information.IsNumeric(text);

        /// <summary>
        /// Case-insensitive lookup of an item by exact text; -1 when absent.
        /// </summary>
        public static int FindItemIgnoreCase(IReadOnlyList<string> items, string s)
        {
            // A null text never matches, not even an empty item.
            if (s == null)
            {
                return -1;
            }
            for (var i = 0; i < items.Count; i++)
            {
                // Comparison uses the current culture, so the match of letters with case variants
                // follows the machine's culture.
                if (string.Compare(s, items[i], StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// The item text of an importance group, such as "گروه 2 ضریب 1.2"; outside 1-4 it is
        /// empty.
        /// </summary>
        public static string ImportanceItemText(int group)
        {
            if (group < 1 || group > 4)
            {
                return "";
            }
            // The group number is formatted invariantly so the text stays the same on every
            // culture and round-trips through ImportanceGroupOfItem.
            return "گروه " + group.ToString(CultureInfo.InvariantCulture) + " ضریب " + (ImportanceFactorByGroup[group - 1]);
        }

        /// <summary>
        /// The importance group (1-4) whose item text is given, or 0.
        /// </summary>
        public static int ImportanceGroupOfItem(string text)
        {
            var trimmed = (text ?? "").Trim();
            for (var g = 1; g <= 4; g++)
            {
                // The match is ordinal after trimming, so the shown text must equal the generated
                // item text exactly.
                if (string.Equals(trimmed, ImportanceItemText(g), StringComparison.Ordinal))
                {
                    return g;
                }
            }
            return 0;
        }

        /// <summary>
        /// Converts a control's shown text to the value that must be stored, per key.
        /// </summary>
        public static string ImportanceStoredValue(string key, string shown)
        {
            var g = ImportanceGroupOfItem(shown);
            if (g == 0)
            {
                return shown; // not one of the four: stored as shown
            }
            // Edition 4 stores the factor itself (group 2 becomes "1.2"), while Edition 5 stores
            // the group number ("2").
            if (TextEquals(key, "I_Cbx"))
            {
                return ImportanceFactorByGroup[g - 1];
            }
            if (TextEquals(key, "V5_Importance_Cbx"))
            {
                return g.ToString(CultureInfo.InvariantCulture);
            }
            return shown;
        }

        /// <summary>The shown text a stored value corresponds to; unknown stored values pass through.</summary>
        public static string ImportanceShownValue(string key, string stored)
        {
            int g;
            if (TextEquals(key, "I_Cbx"))
            {
                g = V4ImportanceFactorToGroup(stored);
            }
            else if (TextEquals(key, "V5_Importance_Cbx"))
            {
                // Saved group numbers may carry Persian digits, so they are converted before
                // parsing.
                var latinDigits = PersianDigitsToLatin((stored ?? "").Trim());
                if (!int.TryParse(latinDigits, NumberStyles.Integer, CultureInfo.InvariantCulture, out g))
                {
                    g = 0;
                }
            }
            else
            {
                return stored;
            }
            var shown = ImportanceItemText(g);
            // A stored value that maps to no group is shown as stored, so nothing is lost on load.
            return shown.Length == 0 ? stored : shown;
        }

        /// <summary>
        /// The notice shown when the Edition-4 and Edition-5 importance groups disagree, or "" when they agree
        /// or either is unknown.
        /// </summary>
        public static string ImportanceMismatchText(string i4Stored, string v5Stored)
        {
            var fromV4 = V4ImportanceFactorToGroup(i4Stored);
            var fromV5 = ImportanceGroupOfItem(ImportanceShownValue("V5_Importance_Cbx", v5Stored));
            // An unreadable value on either side gives no notice, so only two known, differing
            // groups produce the message.
            if (fromV4 == 0 || fromV5 == 0 || fromV4 == fromV5)
            {
                return "";
            }
            return "گروه اهمیت ساختمان در ویرایش 5 «" + ImportanceItemText(fromV5)
                + "» است، ولی مقدار ثبت\u200Cشده از ویرایش 4 «" + ImportanceItemText(fromV4)
                + "» است. گروه ویرایش 5 را در «اطلاعات پروژه» بررسی کنید؛ ممکن است در نسخه\u200Cهای قبلی برنامه اشتباه تغییر کرده باشد.";
        }

        /// <summary>The importance factor of each group, indexed by group - 1.</summary>
        private static readonly string[] ImportanceFactorByGroup = { "1.4", "1.2", "1", "0.8" };

        /// <summary>
        /// Decodes an Edition-4 importance factor text to the group it represents, or 0 when
        /// the text is not one of the four.
        /// </summary>
        public static int V4ImportanceFactorToGroup(string factorText)
        {
            // Slashes and the Persian decimal separator are read as decimal points, so "1/2" and
            // "۱٫۲" both give group 2.
            var t = PersianDigitsToLatin((factorText ?? "").Trim().Replace("/", ".").Replace("٫", "."));
            if (!double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
            {
                return 0;
            }
            // The tolerance of 0.001 absorbs the binary rounding of the parsed double.
            if (Math.Abs(v - 1.4) < 0.001)
            {
                return 1;
            }
            if (Math.Abs(v - 1.2) < 0.001)
            {
                return 2;
            }
            if (Math.Abs(v - 1.0) < 0.001)
            {
                return 3;
            }
            if (Math.Abs(v - 0.8) < 0.001)
            {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Parses a number typed with Persian digits and with a Persian separator, a comma or a slash as
        /// the decimal point.
        /// </summary>
        public static bool TryParseLocalizedNumber(string text, out double value)
        {
            value = 0;
            if (text == null)
            {
                return false;
            }
            // The Persian thousands separator and the comma are also taken as decimal points here,
            // so "1,5" parses as 1.5, never as fifteen.
            var t = PersianDigitsToLatin(text.Trim().Replace("٫", ".").Replace("٬", ".").Replace(",", ".").Replace("/", "."));
            if (t.Length == 0)
            {
                return false;
            }
            return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The text a numeric box shows for an entry and the value it stores: clamp to the range, then
        /// format with <c>decimalPlaces</c> decimal places.
        /// </summary>
        public static string NumericBoxText(string text, decimal current, decimal minimum, decimal maximum, int decimalPlaces, out decimal value)
        {
            value = current;
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            // A lone minus sign is a partial entry and keeps the current value.
            if (!(text.Length == 1 && text == "-"))
            {
                try
                {
                    // Parsing follows the current culture, unlike the other parsers here, which
                    // use the invariant one.
                    var typed = decimal.Parse(text, CultureInfo.CurrentCulture);
                    // Out-of-range entries clamp: with a range of 0-10, "25" stores 10.
                    value = typed < minimum ? minimum : typed > maximum ? maximum : typed;
                }
                catch (FormatException)
                {
                    // A partial entry has no value yet.
                }
                catch (OverflowException)
                {
                    // A run of digits beyond decimal's range has no value yet either.
                }
            }
            // An unparsable entry shows the previous value again, formatted; with 2 places, 3
            // shows as "3.00".
            return value.ToString("F" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Maps Persian digits to Latin digits.
        /// </summary>
        private static string PersianDigitsToLatin(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (var ch in s)
            {
                // Only the Extended Arabic-Indic (Persian) digits U+06F0-U+06F9 are mapped;
                // Arabic-Indic digits pass through unchanged.
                if (ch >= '\u06F0' && ch <= '\u06F9')
                {
                    sb.Append((char)(ch - '\u06F0' + '0'));
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }
    }
}
