/*
 * Builds the WordprocessingML pieces of a right-to-left report through the OpenXml SDK: text runs,
 * paragraphs, fixed-width tables, inline PNG pictures, document default fonts, and a section with
 * coloured header and footer bands. Text flows through MixedRuns or SegRuns, then ScriptRuns and
 * TrimIslandPunctuation, and ends as FaRun, LtrRun or ClauseRun runs that Para wraps into a
 * paragraph. Tables are built in steps: NewTable writes the properties and grid, then callers
 * append rows from Row filled with cells from Cell. All state is const or static readonly.
 * EnsureNoTrailingPageBreak has to run before AppendSection, because AppendSection makes the
 * section properties the body's last child.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Dalnoro.FeatureKit.Report.Word
{
    /// <summary>
    /// ابزارهای ساخت OOXML گزارش Word: پاره‌های فارسی/لاتین/نماد، پاراگراف، جدول، تصویر،
    /// سبک‌های پیش‌فرض و نوار سربرگ/پانویس به رنگ تم (<see cref="WordTheme"/>).
    /// </summary>
    public static class WordKit
    {
        /// <summary>
        /// FontBody is the default for Persian runs and for the document defaults. FontHead never
        /// gets bold elements from AddLook. FontNumber is the only font LtrRun writes.
        /// </summary>
        public const string FontBody = "B Zar";
        public const string FontHead = "B Titr";
        public const string FontNumber = "Cambria Math";
        /// <summary>
        /// قلم نمادهای متنی (✓ ✕ △).
        /// </summary>
        public const string FontSymbol = "Segoe UI Symbol";
        /// <summary>
        /// This is the page width minus both side margins set in AppendSection: 11906 - 2 × 1134 =
        /// 9638 twips. Band and BrandBand span this width.
        /// </summary>
        public const int ContentTwips = 9638;

        /// <summary>تُن گزارش‌های چاپی: متن سرد، جدول خنثی، فقط علائم وضعیت رنگی.</summary>
        public const string Ink = "2F3640";
        public const string Subtle = "5F6B7A";
        public const string Border = "B8BFCA";
        public const string BorderSoft = "D6DCE4";
        public const string Stripe = "EDF0F5";
        /// <summary>
        /// Each status has a pale fill for cell shading and a darker ink for its text or symbol.
        /// </summary>
        public const string PassFill = "E2F0E2", PassInk = "1E7A33";
        public const string WarnFill = "FFF4D6", WarnInk = "8A6100";
        public const string FailFill = "FBE2E2", FailInk = "B11616";
        public const string SkipFill = "ECEEF2", SkipInk = "4A5568";
        public const string InfoFill = "EAF4FB", InfoInk = "1F5F86";

        /// <summary>
        /// Start and End follow the paragraph's direction; Left and Right are the sides of the
        /// page whatever the direction.
        /// </summary>
        public enum Align
        {
            Start,
            Centre,
            Justify,
            End,
            Left,
            Right,
            /// <summary>
            /// Center is an alias with the same value as Centre, so either spelling selects centred
            /// justification.
            /// </summary>
            Center = Centre
        }

        /// <summary>
        /// Makes a right-to-left run that uses one font for its ASCII, high-ANSI and complex-script
        /// slots, so Persian and any stray Latin glyphs render alike.
        /// </summary>
        public static Run FaRun(string text, int halfPt, bool bold = false, string color = null,
            string font = FontBody)
        {
            // The fonts element comes first, then AddLook's bold, colour and size, then the rtl
            // flag. This follows the element order the run-properties schema requires.
            var rp = new RunProperties(new RunFonts { Ascii = font, HighAnsi = font, ComplexScript = font });
            AddLook(rp, halfPt, bold, color, font);
            rp.Append(new RightToLeftText());
            return new Run(rp, Txt(text));
        }

        /// <summary>
        /// پارهٔ لاتین/عددی: قلم عددی، RightToLeftText خاموش و زبان en-US.
        /// </summary>
        public static Run LtrRun(string text, int halfPt, bool bold = false, string color = null)
        {
            var rp = new RunProperties(new RunFonts
                { Ascii = FontNumber, HighAnsi = FontNumber, ComplexScript = FontNumber });
            // Numbers and Latin letters render in FontNumber even when they sit in a right-to-left
            // paragraph.
            AddLook(rp, halfPt, bold, color, FontNumber);
            rp.Append(new RightToLeftText { Val = false });
            // The Languages element is also the marker TrimIslandPunctuation checks to recognise a
            // run as Latin. Only LtrRun adds it, so removing it would stop the
            // trailing-punctuation split.
            rp.Append(new Languages
            {
                Val = "en-US",
                Bidi = "en-US"
            });
            return new Run(rp, Txt(text));
        }

        /// <summary>
        /// پارهٔ نماد متنی: قلم نمادها در همهٔ خانواده‌ها و بدون زبان.
        /// </summary>
        public static Run SymbolRun(string symbol, int halfPt, string ink = null)
        {
            // EastAsia is set here as well, so every script slot resolves to the symbol font
            // whatever character class the symbol falls in.
            var rp = new RunProperties(new RunFonts
                { Ascii = FontSymbol, HighAnsi = FontSymbol, ComplexScript = FontSymbol, EastAsia = FontSymbol });
            AddLook(rp, halfPt, false, ink, FontSymbol);
            rp.Append(new RightToLeftText { Val = false });
            return new Run(rp, Txt(symbol));
        }

        /// شماره‌های بند/جدول/تبصره: خط‌تیره‌ها به <see cref="NoBreakHyphen"/> و ارقام به فارسی؛ پیش از شماره یک فاصلهٔ نشکن.
        public static Run ClauseRun(string clause, int halfPt, bool bold = false, string ink = null,
            string font = FontBody)
        {
            var rp = new RunProperties(new RunFonts { Ascii = font, HighAnsi = font, ComplexScript = font });
            AddLook(rp, halfPt, bold, ink, font);
            rp.Append(new RightToLeftText());
            var r = new Run(rp);
            // For example "3-1-1" becomes a no-break space plus "۳", a no-break hyphen, "۱", a
            // no-break hyphen and "۱". The number cannot wrap at its hyphens and stays one visual
            // unit inside right-to-left text.
            var parts = clause.Split('-');
            for (var k = 0; k < parts.Length; k++)
            {
                if (k > 0)
                {
                    r.Append(new NoBreakHyphen());
                }

                // The no-break space goes only before the first part. A null clause would throw on
                // Split, so callers must pass text.
                r.Append(Txt((k == 0 ? Nbsp : "") + PersianDigits(parts[k])));
            }

            return r;
        }
        /// <summary>
        /// A single U+00A0 character. It separates the clause number from the preceding word
        /// without allowing a line break there.
        /// </summary>
        private static readonly string Nbsp = new string((char)0xA0, 1);

        /// شماره‌های بند/جدول/تبصره/رابطه، مانند «بند ۳-۱-۱».
        private static readonly Regex Citation = new(@"(?<=(?:بند|جدول|تبصره|رابطه)\s*)[0-9۰-۹]+(?:-[0-9۰-۹]+)+");

        /// <summary>
        /// Appends bold, colour and size in the schema's order. The same size goes to both the
        /// regular and the complex-script size elements, so Persian and Latin text match.
        /// </summary>
        private static void AddLook(RunProperties rp, int halfPt, bool bold, string ink, string font)
        {
            // Bold is skipped for FontHead. That face is only given in regular weight here, so the
            // bold flag is dropped for it.
            if (bold && font != FontHead)
            {
                rp.Append(new Bold());
                rp.Append(new BoldComplexScript());
            }

            if (!string.IsNullOrEmpty(ink))
            {
                rp.Append(new DocumentFormat.OpenXml.Wordprocessing.Color { Val = ink });
            }

            // Sizes are in half-points: 20 means 10 pt. Values below 2 are raised to 2, so zero or
            // negative input still gives a valid size.
            var sz = Math.Max(2, halfPt).ToString(CultureInfo.InvariantCulture);
            rp.Append(new FontSize { Val = sz });
            rp.Append(new FontSizeComplexScript { Val = sz });
        }

        /// <summary>
        /// Null becomes empty text. Preserving spaces keeps the leading and trailing spaces at run
        /// boundaries, which Word would otherwise collapse.
        /// </summary>
        private static Text Txt(string s) => new(s ?? "")
            { Space = SpaceProcessingModeValues.Preserve };

        /// <summary>تبدیل ارقام لاتین به فارسی</summary>
        public static string PersianDigits(string s) =>
            new((s ?? "").Select(c => c is >= '0' and <= '9' ? (char)('۰' + (c - '0')) : c).ToArray());

        /// <summary>
        /// A character counts as Latin if it is an ASCII digit or letter, a Greek letter, or one of
        /// the listed math and punctuation signs. Spaces and Persian letters are not Latin, so a
        /// space always ends a Latin stretch.
        /// </summary>
        private static bool IsIsland(char c) =>
            (c is >= '0' and <= '9') || (c is >= 'A' and <= 'Z') || (c is >= 'a' and <= 'z')
            || c is >= '\u0370' and <= '\u03FF' || ".,/+=%-×÷²³·≤≥→_".IndexOf(c) >= 0;

        /// <summary>
        /// متن را به پاره‌های فارسی و لاتین تقسیم می‌کند و شماره‌های ارجاع بند را یک‌پارچه
        /// با <see cref="ClauseRun"/> می‌نویسد.
        /// </summary>
        public static IEnumerable<Run> MixedRuns(string text, int halfPt, bool bold = false,
            string ink = null, string font = FontBody)
        {
            // Citation matches a hyphenated number of two or more parts after one of four
            // keywords, with Latin or Persian digits. A bare "3" does not match. Text with no such
            // number goes straight to script splitting.
            if (string.IsNullOrEmpty(text) || !Citation.IsMatch(text))
            {
                return ScriptRuns(text, halfPt, bold, ink, font);
            }

            // The text between matches and each matched number are chained in turn into a Mixed
            // through its T and C calls. SegRuns then handles them by kind.
            var m = new Mixed();
            var last = 0;
            foreach (Match mt in Citation.Matches(text))
            {
                m.T(text.Substring(last, mt.Index - last)).C(mt.Value);
                last = mt.Index + mt.Length;
            }

            // The remainder after the last match is added too. When the text ends exactly at a
            // match, that remainder is empty, and SegRuns skips empty values.
            return SegRuns(m.T(text.Substring(last)), halfPt, bold, ink, font);
        }

        /// <summary>
        /// Splits text into stretches of one script: Latin stretches become LtrRun and the rest
        /// become FaRun. Example: "ستون C1." gives FaRun "ستون " and LtrRun "C1.", and the trim
        /// step below then splits that into "C1" and ".".
        /// </summary>
        private static IEnumerable<Run> ScriptRuns(string text, int halfPt, bool bold, string ink, string font)
        {
            var raw = new List<Run>();
            if (string.IsNullOrEmpty(text))
            {
                return raw;
            }

            // The first character that is not a joiner sets the starting script. The has flag
            // tells the loop whether that has happened yet.
            bool cur = default;
            var run = new System.Text.StringBuilder();
            var has = false;
            foreach (var c in text)
            {
                if (c is '\u200C' or '\u200D')
                {
                    // نیم‌فاصله و اتصال‌دهنده به پارهٔ جاری می‌چسبند.
                    run.Append(c);
                    continue;
                }

                var isL = IsIsland(c);
                // A leading joiner is appended before has is set, so it joins the first real
                // stretch.
                if (!has)
                {
                    cur = isL;
                    has = true;
                    run.Append(c);
                }
                else if (isL == cur)
                {
                    run.Append(c);
                }
                else
                {
                    // On a change of script, the finished stretch is emitted and a new one starts
                    // with the current character.
                    raw.Add(cur ? LtrRun(run.ToString(), halfPt, bold, ink)
                                : FaRun(run.ToString(), halfPt, bold, ink, font));
                    run.Clear();
                    run.Append(c);
                    cur = isL;
                }
            }

            // Emits the last stretch. Empty text returned earlier, so this runs whenever at least
            // one character was seen.
            if (run.Length > 0)
            {
                raw.Add(cur ? LtrRun(run.ToString(), halfPt, bold, ink)
                            : FaRun(run.ToString(), halfPt, bold, ink, font));
            }

            // The finished list still goes through the punctuation trim below.
            return TrimIslandPunctuation(raw, halfPt, bold, ink, font);
        }

        /// <summary>
        /// Moves a final "." or "," out of a Latin run into a Persian run. In a right-to-left
        /// paragraph, that keeps sentence punctuation on the Persian side of the number instead of
        /// inside it.
        /// </summary>
        private static IEnumerable<Run> TrimIslandPunctuation(List<Run> runs, int halfPt, bool bold,
            string ink, string font)
        {
            var trimmed = new List<Run>();
            foreach (var r in runs)
            {
                var island = r.RunProperties?.GetFirstChild<Languages>() != null;
                var txt = r.InnerText;
                // A Latin run that is only "." or "," is left as it is, because the length must be
                // greater than 1 before anything is split off.
                if (island && txt.Length > 1 && (txt.EndsWith(".", StringComparison.Ordinal)
                                                 || txt.EndsWith(",", StringComparison.Ordinal)))
                {
                    trimmed.Add(LtrRun(txt.Substring(0, txt.Length - 1), halfPt, bold, ink));
                    trimmed.Add(FaRun(txt.Substring(txt.Length - 1), halfPt, bold, ink, font));
                }
                else
                {
                    trimmed.Add(r);
                }
            }

            return trimmed;
        }

        /// <summary>
        /// Turns each segment into runs by its Kind. Rtl text is still split by script, an Ltr
        /// value becomes one LtrRun even with spaces inside, and a Clause becomes a ClauseRun.
        /// </summary>
        public static IEnumerable<Run> SegRuns(Mixed m, int halfPt, bool bold = false, string ink = null,
            string font = FontBody)
        {
            var list = m.ToList();
            var runs = new List<Run>();
            for (var i = 0; i < list.Count; i++)
            {
                var seg = list[i];
                // Empty segments produce no run. This is how the empty text left by ValueParas
                // disappears.
                if (seg.Value.Length == 0)
                {
                    continue;
                }

                switch (seg.Kind)
                {
                    case SegKind.Rtl:
                        var txt = seg.Value;
                        // ClauseRun starts with its own no-break space, so trailing spaces before
                        // a clause are trimmed to avoid a double gap.
                        if (i + 1 < list.Count && list[i + 1].Kind == SegKind.Clause)
                        {
                            txt = txt.TrimEnd(' ');
                        }

                        runs.AddRange(ScriptRuns(txt, halfPt, bold, ink, font));
                        break;
                    case SegKind.Ltr:
                        runs.Add(LtrRun(seg.Value, halfPt, bold, ink));
                        break;
                    case SegKind.Clause:
                        runs.Add(ClauseRun(seg.Value, halfPt, bold, ink, font));
                        break;
                }
            }

            return runs;
        }

        /// <summary>
        /// آیا پارهٔ لاتینِ فاصله‌دار دارد؟
        /// </summary>
        public static bool HasSpacedIsland(Mixed m) => m.Any(p => p.Kind == SegKind.Ltr && p.Value.Trim().IndexOf(' ') >= 0);

        #region Paragraph

        /// <param name="keepNext">با سطر بعدی در یک صفحه بماند (KeepNext)؛ عنوانِ بند ← جدول/متن بعدی
        /// تا عنوان تنها ته صفحه نماند. </param>
        public static Paragraph Para(IEnumerable<OpenXmlElement> runs, bool rtl = true,
            Align align = Align.Start, int afterTwips = 60, bool keepNext = false, bool pageBreakBefore = false,
            int before = 0)
        {
            // The paragraph-property elements are appended in schema order: keepNext,
            // pageBreakBefore, bidi, spacing, then jc.
            var pp = new ParagraphProperties();
            if (keepNext)
            {
                pp.Append(new KeepNext());
            }

            if (pageBreakBefore)
            {
                pp.Append(new PageBreakBefore());
            }

            // A left-to-right paragraph gets an explicit false bidi flag instead of none. Spacing
            // values are in twips.
            pp.Append(rtl ? new BiDi() : new BiDi { Val = false },
                new SpacingBetweenLines { Before = before.ToString(CultureInfo.InvariantCulture), After = afterTwips.ToString(CultureInfo.InvariantCulture) });
            // Justify uses low kashida in right-to-left paragraphs, which stretches connected
            // letters, and plain full justification otherwise. Start falls to the default Left,
            // which Word treats as the start side when the paragraph is right-to-left.
            var just = align switch
            {
                Align.Centre => JustificationValues.Center,
                Align.Justify => rtl ? JustificationValues.LowKashida : JustificationValues.Both,
                Align.End => JustificationValues.Right,
                // Word reads left and right as start and end in a right-to-left paragraph.
                Align.Right => rtl ? JustificationValues.Left : JustificationValues.Right,
                Align.Left => rtl ? JustificationValues.Right : JustificationValues.Left,
                _ => JustificationValues.Left
            };
            pp.Append(new Justification { Val = just });
            var p = new Paragraph(pp);
            foreach (var r in runs)
            {
                p.Append(r);
            }

            return p;
        }

        /// <summary>
        /// The common right-to-left text paragraph. Text passes through MixedRuns, so clause
        /// numbers and Latin stretches are split out automatically.
        /// </summary>
        public static Paragraph Fa(string text, int halfPt = 20, bool bold = false, string color = null,
            Align align = Align.Start, int gap = 60, string font = FontBody, bool keepNext = false) =>
            Para(MixedRuns(text, halfPt, bold, color, font), true, align, gap, keepNext);

        /// <summary>
        /// Same as Fa, but for text already split into segments, with FontBody fixed.
        /// </summary>
        public static Paragraph SegPara(Mixed m, int halfPt = 20, bool bold = false, string color = null,
            Align align = Align.Start, int gap = 60, bool keepNext = false) =>
            Para(SegRuns(m, halfPt, bold, color, FontBody), true, align, gap, keepNext);

        /// <summary>
        /// A left-to-right paragraph holding one Latin run, centred with no space after by default.
        /// ValueParas uses it for Latin values that contain spaces.
        /// </summary>
        public static Paragraph Ltr(string text, int halfPt = 20, bool bold = false, string ink = null,
            Align align = Align.Centre, int afterTwips = 0) =>
            Para(new[] { LtrRun(text, halfPt, bold, ink) }, false, align, afterTwips);

        /// <summary>
        /// پاراگراف‌های مقدار سلول: هر پارهٔ لاتینِ فاصله‌دار در پاراگرافی جدا و باقی متن در یک پاراگراف.
        /// </summary>
        public static IEnumerable<Paragraph> ValueParas(Mixed m, int halfPt, bool bold = false,
            string ink = null, Align align = Align.Centre)
        {
            // Without a Latin segment that has an inner space, the value stays one paragraph.
            // Otherwise each such segment gets its own paragraph, so a value like "10 kN" does not
            // break apart inside right-to-left text.
            if (!HasSpacedIsland(m))
            {
                yield return SegPara(m, halfPt, bold, ink, align, 0);
                yield break;
            }

            // The spaced Latin paragraphs come out first, in the order they occur. All other
            // segments are gathered into rest and emitted as one final paragraph. For example,
            // "مقدار " + "10 kN" gives the "10 kN" paragraph, then "مقدار".
            var rest = new Mixed();
            foreach (var p in m)
            {
                if (p.Kind == SegKind.Ltr && p.Value.Trim().IndexOf(' ') >= 0)
                {
                    yield return Ltr(p.Value, halfPt, bold, ink, align);
                }
                else if (p.Kind == SegKind.Ltr)
                {
                    rest.L(p.Value);
                }
                else if (p.Kind == SegKind.Clause)
                {
                    rest.C(p.Value);
                }
                else
                {
                    // Whitespace-only text is reduced to an empty value, which SegRuns later
                    // skips.
                    rest.T(p.Value.Trim().Length == 0 ? "" : p.Value.Trim());
                }
            }

            // The rest paragraph is left out when nothing but whitespace remains.
            if (rest.Plain.Trim().Length > 0)
            {
                yield return SegPara(rest, halfPt, bold, ink, align, 0);
            }
        }

        /// <summary>
        /// A spacer whose height comes from the empty run's font size, with no space after. The
        /// default 8 half-points is 4 pt.
        /// </summary>
        public static Paragraph Gap(int halfPt = 8) => Para(new[] { FaRun("", halfPt) }, afterTwips: 0);

        /// <summary>پاراگراف شکست صفحه با ارتفاع ناچیز.</summary>
        public static Paragraph PageBreak() =>
            new(new ParagraphProperties(
                new PageBreakBefore(),
                new SpacingBetweenLines { After = "0", Before = "0", Line = "1", LineRule = LineSpacingRuleValues.Exact }));

        /// <summary>
        /// پاراگراف‌هایی را که فقط شکست صفحه دارند از انتهای بدنه حذف می‌کند تا صفحهٔ خالی پایانی ساخته نشود.
        /// </summary>
        public static void EnsureNoTrailingPageBreak(Body body)
        {
            // Removes trailing page-break-only paragraphs one by one until the last body child is
            // something else. Once AppendSection has added section properties, the last child is
            // no longer a paragraph and nothing is removed.
            while (body.LastChild is Paragraph p && IsPageBreakOnly(p))
            {
                p.Remove();
            }
        }

        private static bool IsPageBreakOnly(Paragraph p)
        {
            // A paragraph with any visible text or a drawing is never removed, even if it also
            // breaks the page.
            if (p.Descendants<Text>().Any(t => !string.IsNullOrEmpty(t.Text)) ||
                p.Descendants<Drawing>().Any())
            {
                return false;
            }

            return p.ParagraphProperties?.GetFirstChild<PageBreakBefore>() != null
                   || p.Descendants<Break>().Any(b => b.Type != null && b.Type.Value == BreakValues.Page);
        }

        #endregion

        #region Table

        /// <summary>
        /// Splits a total width by whole-number percentages. Each share is rounded down, and the
        /// leftover goes to the last column so the widths add up to the total exactly. Example:
        /// 9638 split 49/3/4/4/40 gives 4722, 289, 385, 385, 3855, which sums to 9636, so the last
        /// becomes 3857.
        /// </summary>
        public static int[] Twips(int total, params int[] pcts)
        {
            var t = new int[pcts.Length];
            var acc = 0;
            for (var i = 0; i < pcts.Length; i++)
            {
                t[i] = (int)(total * pcts[i] / 100.0);
                acc += t[i];
            }

            if (pcts.Length > 0)
            {
                // The last column also absorbs any difference when the percentages do not add up
                // to 100. An empty list returns an empty array.
                t[pcts.Length - 1] += total - acc;
            }

            return t;
        }

        /// <summary>
        /// Outer and inside-horizontal lines use Border, and inside-vertical lines use the lighter
        /// BorderSoft. Passing none gives border type none with size 0.
        /// </summary>
        private static TableBorders Borders(bool none)
        {
            var v = none ? BorderValues.None : BorderValues.Single;
            // Border sizes are in eighths of a point, so 4 is a half-point line.
            uint sz = (uint)(none ? 0 : 4);
            return new TableBorders(
                new TopBorder { Val = v, Size = sz, Color = Border },
                new LeftBorder { Val = v, Size = sz, Color = Border },
                new BottomBorder { Val = v, Size = sz, Color = Border },
                new RightBorder { Val = v, Size = sz, Color = Border },
                new InsideHorizontalBorder { Val = v, Size = sz, Color = Border },
                new InsideVerticalBorder { Val = v, Size = sz, Color = BorderSoft });
        }

        /// <param name="rtl">راست‌به‌چپ: ستون نخستِ آرایه در راست ورق است.</param>
        /// <param name="center">جدول را در میانهٔ صفحه می‌گذارد.</param>
        /// <param name="padTwips">حاشیهٔ بالا و پایین سلول (twips).</param>
        public static Table NewTable(int[] widths, bool bordered = true, bool rtl = true, bool center = false,
            int padTwips = 16)
        {
            // The table width is the sum of the column widths. The fixed layout below makes Word
            // keep these widths instead of fitting them to the content.
            var total = widths.Sum();
            var tp = new TableProperties();
            if (rtl)
            {
                tp.Append(new BiDiVisual());
            }

            // The table-property elements are appended in schema order: bidiVisual, width, jc,
            // borders, layout, then cell margins.
            tp.Append(new TableWidth { Type = TableWidthUnitValues.Dxa, Width = total.ToString(CultureInfo.InvariantCulture) });
            tp.Append(new TableJustification { Val = center ? TableRowAlignmentValues.Center
                : (rtl ? TableRowAlignmentValues.Right : TableRowAlignmentValues.Left) });
            tp.Append(Borders(!bordered));
            tp.Append(new TableLayout { Type = TableLayoutValues.Fixed });
            // Top and bottom cell padding follow padTwips, while left and right padding stay at 80
            // twips.
            tp.Append(new TableCellMarginDefault(
                new TopMargin { Width = padTwips.ToString(CultureInfo.InvariantCulture), Type = TableWidthUnitValues.Dxa },
                new TableCellLeftMargin { Width = 80, Type = TableWidthValues.Dxa },
                new BottomMargin { Width = padTwips.ToString(CultureInfo.InvariantCulture), Type = TableWidthUnitValues.Dxa },
                new TableCellRightMargin { Width = 80, Type = TableWidthValues.Dxa }));
            var t = new Table(tp);
            // One grid column per width, in array order. When the table is right-to-left, the
            // first width is the rightmost column. Rows are appended later by the caller.
            var grid = new TableGrid();
            foreach (var w in widths)
            {
                grid.Append(new GridColumn { Width = w.ToString(CultureInfo.InvariantCulture) });
            }

            t.Append(grid);
            return t;
        }

        public static TableRow Row(bool repeatHeader = false,
            uint? minHeightTwips = default)
        {
            // Every row is kept whole on one page. A given height is a minimum, so taller content
            // still grows the row, and a header row repeats at the top of each page.
            var rp = new TableRowProperties(new CantSplit());
            if (minHeightTwips is not null)
            {
                rp.Append(new TableRowHeight
                    { Val = minHeightTwips.Value, HeightType = HeightRuleValues.AtLeast });
            }

            if (repeatHeader)
            {
                rp.Append(new TableHeader());
            }

            return new TableRow(rp);
        }

        /// <summary>A cell holding one paragraph (or table). Without this overload the element
        /// would be taken as the list of its own children.</summary>
        /// <param name="brandBackground">Header cells on the brand colour: the cell's lines take
        /// that colour, so a row of them reads as one band.</param>
        public static TableCell Cell(int widthTwips, string fill, OpenXmlElement content,
            string brandBackground = null) =>
            Cell(widthTwips, fill, new[] { content }, null, brandBackground);

        /// <summary>A cell holding several paragraphs, in order.</summary>
        public static TableCell Cell(int widthTwips, string fill, OpenXmlElement first, params OpenXmlElement[] more) =>
            Cell(widthTwips, fill, new[] { first }.Concat(more));

        /// <summary>
        /// Main cell builder that the other overloads call. Cell borders are written only when an
        /// accent or brand colour is given; otherwise the table's borders apply.
        /// </summary>
        public static TableCell Cell(int widthTwips, string fill, IEnumerable<OpenXmlElement> content,
            string accentBottom = null, string brandBackground = null)
        {
            var cp = new TableCellProperties(new TableCellWidth
                { Type = TableWidthUnitValues.Dxa, Width = widthTwips.ToString(CultureInfo.InvariantCulture) });
            // A brand background draws all four sides in that colour. An accent draws a thicker
            // bottom line, 14 eighths of a point, in the accent colour. Without a brand colour,
            // the accent line stands alone.
            if (accentBottom != null || brandBackground != null)
            {
                var line = brandBackground ?? Border;
                var borders = new TableCellBorders();
                if (brandBackground != null)
                {
                    borders.Append(new TopBorder { Val = BorderValues.Single, Size = 4, Color = line },
                        new LeftBorder { Val = BorderValues.Single, Size = 4, Color = line });
                }
                // The sides are appended top, left, bottom, right, which is the schema's order, so
                // the bottom line has to sit between the two brand-only steps.
                borders.Append(accentBottom != null
                    ? new BottomBorder { Val = BorderValues.Single, Size = 14, Color = accentBottom }
                    : new BottomBorder { Val = BorderValues.Single, Size = 4, Color = line });
                if (brandBackground != null)
                {
                    borders.Append(new RightBorder { Val = BorderValues.Single, Size = 4, Color = line });
                }
                cp.Append(borders);
            }

            // Null or empty fill leaves the cell unshaded.
            if (!string.IsNullOrEmpty(fill))
            {
                cp.Append(new Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = fill });
            }

            cp.Append(new TableCellVerticalAlignment { Val = TableVerticalAlignmentValues.Center });
            var tc = new TableCell(cp);
            var any = false;
            foreach (var e in content)
            {
                tc.Append(e);
                any = true;
            }

            // A table cell needs at least one paragraph, so empty content gets one with no
            // spacing.
            if (!any)
            {
                tc.Append(Para([], afterTwips: 0));
            }

            return tc;
        }

        /// <summary>
        /// نوار یک‌سلولیِ بی‌حاشیه با زمینهٔ رنگی به عرض داده‌شده.
        /// </summary>
        public static Table Band(IEnumerable<Run> runs, string fill, int totalTwips = ContentTwips,
            Align align = Align.Start, int padV = 40)
        {
            // A one-column, borderless, right-to-left table whose padding is padV twips above and
            // below. The fill comes from the single cell.
            var t = NewTable([totalTwips], false, true, false, padV);
            // keepNext keeps the band on the same page as whatever follows it.
            var p = Para(runs, true, align, 0, keepNext: true);
            var row = Row();
            row.Append(Cell(totalTwips, fill, p));
            t.Append(row);
            return t;
        }

        /// <summary>تصویر PNG درون‌خطی؛ ابعاد بر حسب پیکسل (۹۶ در اینچ) به EMU تبدیل می‌شود.</summary>
        public static Run Picture(MainDocumentPart main, byte[] png, int cssWidth, int cssHeight,
            string name, uint id)
        {
            // Each call adds a new image part and embeds the PNG bytes into it. The relationship
            // id then links the drawing to that part.
            var img = main.AddImagePart(ImagePartType.Png);
            using (var ms = new System.IO.MemoryStream(png))
            {
                img.FeedData(ms);
            }

            var rid = main.GetIdOfPart(img);
            // Pixels become EMUs at 914400 per inch and 96 pixels per inch, so 9525 EMU per pixel.
            // A 480-pixel width gives 4,572,000 EMU, which is 5 inches. The cast truncates any
            // fraction.
            var cx = (long)(cssWidth / 96.0 * 914400);
            var cy = (long)(cssHeight / 96.0 * 914400);
            var pict = new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties
                        { Id = 0, Name = name + ".png" },
                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),
                new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                    new DocumentFormat.OpenXml.Drawing.Blip { Embed = rid },
                    new DocumentFormat.OpenXml.Drawing.Stretch(new DocumentFormat.OpenXml.Drawing.FillRectangle())),
                new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                    new DocumentFormat.OpenXml.Drawing.Transform2D(
                        new DocumentFormat.OpenXml.Drawing.Offset { X = 0, Y = 0 },
                        new DocumentFormat.OpenXml.Drawing.Extents { Cx = cx, Cy = cy }),
                    new DocumentFormat.OpenXml.Drawing.PresetGeometry(
                            new DocumentFormat.OpenXml.Drawing.AdjustValueList())
                        { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle }));
            // The id becomes the drawing's document-properties id, which Word expects to be
            // distinct for each drawing in a document. The aspect lock keeps width and height in
            // proportion when the picture is resized in Word.
            var inline = new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent { Cx = cx, Cy = cy },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent
                    { LeftEdge = 0, TopEdge = 0, RightEdge = 0, BottomEdge = 0 },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties { Id = id, Name = name },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(
                    new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks { NoChangeAspect = true }),
                new DocumentFormat.OpenXml.Drawing.Graphic(
                    new DocumentFormat.OpenXml.Drawing.GraphicData(pict)
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }));
            // Zero distances keep surrounding text tight against the inline picture.
            inline.DistanceFromTop = 0;
            inline.DistanceFromBottom = 0;
            inline.DistanceFromLeft = 0;
            inline.DistanceFromRight = 0;
            return new Run(new DocumentFormat.OpenXml.Wordprocessing.Drawing(inline));
        }

        #endregion

        #region Styles & headers/footers

        public static void AppendStyles(MainDocumentPart main)
        {
            // Writes document defaults only: FontBody in every script slot and en-US as both
            // language and bidi language. No named styles are defined.
            var part = main.AddNewPart<StyleDefinitionsPart>();
            part.Styles = new Styles(new DocDefaults(
                new RunPropertiesDefault(new RunPropertiesBaseStyle(
                    new RunFonts
                    {
                        Ascii = FontBody,
                        HighAnsi = FontBody,
                        ComplexScript = FontBody
                    },
                    new Languages { Val = "en-US", Bidi = "en-US" }))));
            part.Styles.Save();
        }
        /// <summary>
        /// Appends the section properties with optional header and footer bands, A4 page size and
        /// margins. Call this last, since the section properties must be the body's final child.
        /// </summary>
        public static void AppendSection(MainDocumentPart main, Body body,
            string headerText, WordTheme theme)
        {
            var sp = new SectionProperties();
            if (theme.ShowHeader)
            {
                var header = main.AddNewPart<HeaderPart>();
                // The header band runs left-to-right: four shade cells, then the header text in
                // the last 40 percent. The empty paragraph after the table gives the header the
                // paragraph it needs after a table.
                header.Header = new Header(
                    BrandBand(false, 340,
                        (theme.Shade(5), 49, ""),
                        (theme.Shade(4), 3, ""),
                        (theme.Shade(3), 4, ""),
                        (theme.Shade(2), 4, ""),
                        (theme.Shade(1), 40, headerText ?? "")),
                    new Paragraph());
                sp.Append(new HeaderReference
                {
                    Type = HeaderFooterValues.Default,
                    Id = main.GetIdOfPart(header)
                });
            }

            if (theme.ShowFooter)
            {
                // When the theme has no footer text, a fixed Persian title is used instead.
                var fText = !string.IsNullOrWhiteSpace(theme.FooterText) ? theme.FooterText : "دفترچه محاسبات سازه";
                var footer = main.AddNewPart<FooterPart>();
                // The footer band is right-to-left, so its first cell holds the text across 90
                // percent of the width, starting from the right edge.
                footer.Footer = new Footer(
                    BrandBand(true, 300,
                        (theme.Shade(2), 90, fText),
                        (theme.Shade(3), 4, ""),
                        (theme.Shade(5), 3, ""),
                        (theme.Shade(5), 2, ""),
                        (theme.Shade(5), 1, "")),
                    new Paragraph());
                sp.Append(new FooterReference
                {
                    Type = HeaderFooterValues.Default,
                    Id = main.GetIdOfPart(footer)
                });
            }

            // 11906 × 16838 twips is A4 portrait, 210 × 297 mm.
            sp.Append(new PageSize { Width = 11906, Height = 16838 });
            // A 1134-twip margin is 2 cm. The header and footer sit 709 twips, about 1.25 cm, from
            // the page edge.
            sp.Append(new PageMargin
            {
                Top = 1134, Bottom = 1134, Left = 1134, Right = 1134,
                Header = 709, Footer = 709, Gutter = 0
            });
            body.Append(sp);
        }

        /// <summary>
        /// Builds a one-row, borderless strip across ContentTwips. Each tuple gives a cell's fill,
        /// its percentage of the width and its optional text. heightTwips is the row's minimum
        /// height.
        /// </summary>
        private static Table BrandBand(bool rtl, uint heightTwips,
            params (string Fill, int Pct, string Text)[] cells)
        {
            // Percentages go through Twips, so the cells always fill the content width exactly.
            var widths = Twips(ContentTwips, cells.Select(c => c.Pct).ToArray());
            var t = NewTable(widths, false, rtl);
            var row = Row(false, heightTwips);
            for (var i = 0; i < cells.Length; i++)
            {
                // A cell without text gets no content, and Cell then supplies an empty paragraph.
                if (string.IsNullOrEmpty(cells[i].Text))
                {
                    row.Append(Cell(widths[i], cells[i].Fill, []));
                    continue;
                }

                // The font size shrinks with text length: more than 30 characters gives 18
                // half-points, 25 to 30 gives 20, and 24 or fewer gives 22. A 28-character title
                // is set at 10 pt. The text is white, in FontHead, and centred.
                var sz = cells[i].Text.Length > 30 ? 18 : cells[i].Text.Length > 24 ? 20 : 22;
                row.Append(Cell(widths[i], cells[i].Fill,
                    Para(MixedRuns(cells[i].Text, sz, false, "FFFFFF", FontHead), align: Align.Centre, afterTwips: 0)));
            }

            t.Append(row);
            return t;
        }
        #endregion
    }
}
