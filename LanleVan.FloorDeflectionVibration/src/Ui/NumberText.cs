using System.Globalization;
using System.Text;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// Reads a number the engineer typed. A Persian keyboard gives Persian digits (۰–۹) and the
    /// Arabic decimal mark (٫); Arabic digits (٠–٩) and a comma for the decimal point are taken too.
    /// Everything else is read with the invariant culture, whatever the machine's settings.
    /// </summary>
    public static class NumberText
    {
        public static bool TryParse(string s, out double v)
        {
            v = 0;
            if (s == null) return false;
            var sb = new StringBuilder(s.Length);
            foreach (char ch in s.Trim())
            {
                if (ch >= '\u06F0' && ch <= '\u06F9') sb.Append((char)('0' + (ch - '\u06F0')));        // Persian digits
                else if (ch >= '\u0660' && ch <= '\u0669') sb.Append((char)('0' + (ch - '\u0660')));   // Arabic digits
                else if (ch == '\u066B' || ch == ',') sb.Append('.');                                  // decimal marks
                else if (ch == '\u2212') sb.Append('-');                                              // minus sign
                else sb.Append(ch);
            }
            return double.TryParse(sb.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                   && !double.IsNaN(v) && !double.IsInfinity(v);
        }
    }
}
