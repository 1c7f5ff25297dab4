using System.Drawing;
using System.Text;

namespace LanleVan.ModernMenu.Hosting
{
    /// <summary>One column of the host's bar: a colour per pixel row, and where it was read from.</summary>
    public sealed class BarColumn
    {
        public BarColumn(Color[] rows, string source)
        {
            Rows = rows;
            Source = source;
        }

        /// <summary>Top to bottom, one colour per pixel row.</summary>
        public Color[] Rows { get; }

        /// <summary>"PrintWindow" for a capture of the host; anything else is a fallback.</summary>
        public string Source { get; }

        public Color Middle { get { return Rows[Rows.Length / 2]; } }

        /// <summary>The source and the colours as runs, e.g. "PrintWindow #F0F0F0x22 #E5E5E5x2".</summary>
        public override string ToString()
        {
            var sb = new StringBuilder(Source);
            for (int i = 0; i < Rows.Length; )
            {
                int n = 1;
                while (i + n < Rows.Length && Rows[i + n].ToArgb() == Rows[i].ToArgb()) n++;
                sb.Append(' ').Append('#').Append((Rows[i].ToArgb() & 0xFFFFFF).ToString("X6")).Append('x').Append(n);
                i += n;
            }
            return sb.ToString();
        }
    }
}
