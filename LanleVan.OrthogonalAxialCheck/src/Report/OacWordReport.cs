/*
 * Builds a Word document for the orthogonal axial check from an OacViewModel, using the Open XML
 * SDK and WordKit helpers to write it into a caller-supplied stream. Build appends elements in
 * reading order: a title band and a model/date table, then the building result with its badge,
 * trigger table, summary and notices. After that come the inputs and method bullets, the table of
 * all columns with its notes, and a detail page for each confirmed row flagged for the report. One
 * picture counter is passed by reference through every detail page, so each embedded image gets
 * its own id. Colours are hex strings without '#', and sizes are in half-points. Save runs Build
 * into memory and then writes the bytes to a file.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using LanleVan.OrthogonalAxialCheck.Evaluation;
using LanleVan.OrthogonalAxialCheck.Harvest;
using Dalnoro.FeatureKit.Report.Word;
using LanleVan.OrthogonalAxialCheck.Ui;
using PA = Dalnoro.FeatureKit.Report.Word.WordKit.Align;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanleVan.OrthogonalAxialCheck.Report
{
    /// <summary>Word report document of the orthogonal axial check
    /// (B Zar body text, B Titr headings, theme tints).</summary>
    public static class OacWordReport
    {
        // ---- body sizes (half-points) --------------------------------------
        private const int Small = 18;
        /// <summary>
        /// Word measures run sizes in half-points, so Small is 9 pt and Tiny is 7 pt.
        /// </summary>
        private const int Tiny = 14;

        /// <summary>
        /// The package is created on output and disposed at the end of the using block, which
        /// finishes writing it, so output must be writable. The order of the Append calls below is
        /// the order of the content in the document.
        /// </summary>
        public static void Build(OacViewModel vm, DateTime now, WordTheme theme, Stream output)
        {
            // Only vm and theme are checked here; a bad output stream fails inside
            // WordprocessingDocument.Create.
            if (vm == null) throw new ArgumentNullException("vm");
            if (theme == null) throw new ArgumentNullException("theme");
            using (WordprocessingDocument doc = WordprocessingDocument.Create(output,
                WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = doc.AddMainDocumentPart();
                main.Document = new Document();
                Body body = new Body();
                main.Document.Append(body);
                WordKit.AppendStyles(main);
                // Every picture takes ++pictureId, so the first image gets id 1 and later images
                // follow on from it, including images on later detail pages.
                uint pictureId = 0;

                // Shade 2 fills section bands and table headers, and shade 1 fills the title band.
                // Shades 4 and 5 are passed on to the detail pages.
                string brand = theme.Shade(2);
                string sub = theme.Shade(1);
                string tint = theme.Shade(4);
                string tint2 = theme.Shade(5);

                // WordKit.ContentTwips is the full content width used by every band and main table, about 17
                // cm.
                body.Append(WordKit.Band(WordKit.SegRuns(OacReportText.Heading, 28, false,
                    "FFFFFF", "B Titr"), sub, WordKit.ContentTwips, PA.Centre, 80));
                body.Append(WordKit.Fa(vm.Subtitle, Small, false, "5F6B7A",
                    PA.Justify, 80));
                // The model and date table is fixed at 6000 twips and centred, so it is narrower
                // than the full-width bands around it.
                body.Append(KvTable(new[] {
                    ("مدل", new Mixed().L(vm.ModelName)),
                    ("تاریخ", new Mixed().L(OacReportText.Date(now))),
                }, tint2, 6000, true));
                body.Append(WordKit.Gap(8));

                body.Append(SectionBand("نتیجه برای ساختمان", brand));
                string badgeFill;
                string badgeInk;
                // "fail" gives red and "pass" gives green; any other badge kind, including null,
                // falls back to grey.
                if (vm.BadgeKind == "fail") { badgeFill = "FBE2E2"; badgeInk = "B11616"; }
                else if (vm.BadgeKind == "pass") { badgeFill = "E2F0E2"; badgeInk = "1E7A33"; }
                else { badgeFill = "ECEEF2"; badgeInk = "4A5568"; }
                body.Append(WordKit.Band(WordKit.MixedRuns(vm.BadgeText, 22, true, badgeInk, "B Zar"),
                    badgeFill, WordKit.ContentTwips, PA.Centre, 60));
                body.Append(WordKit.SegPara(OacReportText.TriggersIntroFor(vm),
                    Small, false, "5F6B7A", PA.Start, 60));
                body.Append(TriggerTable(vm, brand));
                body.Append(WordKit.Gap(6));
                body.Append(SummaryTable(vm, brand, tint2));
                foreach (OacNotice n in vm.Notices)
                {
                    // "error" notices are red and "warning" notices are amber; any other kind is
                    // shown in blue. Each notice band is preceded by a small gap.
                    string fill = n.Kind == "error" ? "FBE2E2"
                                : n.Kind == "warning" ? "FFF4D6" : "EAF4FB";
                    string ink = n.Kind == "error" ? "B11616"
                               : n.Kind == "warning" ? "8A6100" : "1F5F86";
                    body.Append(WordKit.Gap(4));
                    body.Append(WordKit.Band(WordKit.MixedRuns(n.Text,
                        Small, false, ink, "B Zar"), fill, WordKit.ContentTwips, PA.Start, 30));
                }

                body.Append(WordKit.Gap(8));
                body.Append(SectionBand("داده\u200Cها و روش", brand));
                // The input records are projected into the (Label, Value) tuples KvTable expects,
                // laid out at full content width and not centred.
                body.Append(KvTable(OacReportText.Inputs(vm).Select(i => (i.Label, i.Value)).ToArray(),
                    tint2, WordKit.ContentTwips, false));
                body.Append(WordKit.Gap(6));
                // Each method entry becomes one justified paragraph: a bullet symbol run, a space
                // run, then the entry's own segment runs.
                foreach (Mixed m in OacReportText.MethodFor(vm))
                {
                    body.Append(WordKit.Para(new System.Collections.Generic.List<DocumentFormat.OpenXml.OpenXmlElement>
                        {
                            WordKit.SymbolRun("•", Small, "5F6B7A"),
                            WordKit.FaRun(" ", Small, false, null),
                        }.Concat(WordKit.SegRuns(m, Small)), true, PA.Justify, 40));
                }

                body.Append(WordKit.Gap(8));
                body.Append(SectionBand("همه ستون\u200Cها", brand));
                // Holds the section band and the stack table apart as separate tables. Its exact
                // one-twentieth-point line and zero spacing keep it almost invisible, and KeepNext
                // keeps it on the same page as the table.
                body.Append(TableSeam());
                body.Append(StackTable(vm, brand));
                body.Append(WordKit.Fa(OacReportText.UnitsNote(vm.Units), Tiny, false, "5F6B7A", PA.Start, 40));
                body.Append(WordKit.Fa(OacReportText.DetailNote(vm), Tiny, false, "5F6B7A", PA.Start, 0));

                // Detail pages are written only for rows that are both confirmed and flagged for
                // the report. Each page starts with a page break, so the first one begins on a new
                // page after the stack table.
                foreach (OacRow r in vm.Rows.Where(r => r.IsConfirmed && r.DetailInReport))
                {
                    body.Append(WordKit.PageBreak());
                    // Block's sub and tint parameters receive shades 4 and 5 here, not the title
                    // band's shade 1.
                    Block(main, body, r, OacReportText.RequiredStoreysLine(vm, r), brand, tint, tint2, ref pictureId);
                }

                WordKit.EnsureNoTrailingPageBreak(body);
                // The section carries the report's header text and theme, and it is appended after
                // the body content is complete.
                WordKit.AppendSection(main, body, "کنترل ستون\u200Cهای محل تقاطع", theme);
                main.Document.Save();
            }
        }

        /// <summary>
        /// The whole document is built in memory first, so an exception in Build leaves the target
        /// path untouched. File.WriteAllBytes creates the file or overwrites it.
        /// </summary>
        public static void Save(OacViewModel vm, DateTime now, WordTheme theme, string path)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Build(vm, now, theme, ms);
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        // ---- a band carrying the full page content width ------------------
        private static Table SectionBand(string text, string fill)
            => WordKit.Band(WordKit.MixedRuns(text, 24, false, "FFFFFF", "B Titr"),
                fill, WordKit.ContentTwips, PA.Start, 50);

        /// <summary>The sub section part-head: sub brand fill, dark ink.</summary>
        private static Table SubBand(string text, string fill)
            => WordKit.Band(WordKit.MixedRuns(text, Small, true, theme_inkNavy, "B Zar"),
                fill, WordKit.ContentTwips, PA.Start, 24);

        /// <summary>
        /// This is the dark text colour shared by body cells. The same hex value also appears as a
        /// literal in several calls.
        /// </summary>
        private const string theme_inkNavy = "2F3640";

        /// <summary>
        /// Returns a paragraph with only properties and no runs.
        /// </summary>
        private static Paragraph TableSeam()
        {
            return new Paragraph(new ParagraphProperties(new KeepNext(),
                new SpacingBetweenLines() { Before = "0", After = "0", Line = "1",
                    LineRule = LineSpacingRuleValues.Exact }));
        }

        /// <summary>
        /// Two-column label/value table whose width is split 36:64 between label and value. The
        /// label cell is tinted, bold and centred; the value is laid out by ValueParas so
        /// mixed-direction text stays readable.
        /// </summary>
        private static Table KvTable((string Label, Mixed Value)[] rows, string tint, int total,
            bool centre)
        {
            int[] widths = WordKit.Twips(total, 36, 64);
            var t = WordKit.NewTable(widths, true, true, centre, 16);
            foreach (var kv in rows)
            {
                TableRow r = WordKit.Row();
                r.Append(WordKit.Cell(widths[0], tint, WordKit.Fa(kv.Label, Small, true, "2F3640", PA.Centre)));
                r.Append(WordKit.Cell(widths[1], null, WordKit.ValueParas(kv.Value, Small, false,
                    align: PA.Centre)));
                t.Append(r);
            }
            return t;
        }

        /// <summary>
        /// Builds one header row with white B Titr text on the brand fill. Widths are taken from w
        /// by position, so w needs at least as many entries as there are headers.
        /// </summary>
        private static TableRow HeaderRow(string[] headers, int[] w, string brand, int halfPt)
        {
            TableRow r = WordKit.Row(true);
            for (int i = 0; i < headers.Length; i++)
                r.Append(WordKit.Cell(w[i], brand, WordKit.Fa(headers[i], halfPt, false, "FFFFFF", PA.Centre,
                    font: "B Titr"), brandBackground: brand));
            return r;
        }

        // One row per trigger: its letter, its condition and whether it
        // holds here.
        private static Table TriggerTable(OacViewModel vm, string brand)
        {
            // Letter, condition and "here" columns are given 8, 50 and 42 percent of the content
            // width.
            int[] w = WordKit.Twips(WordKit.ContentTwips, 8, 50, 42);
            var t = WordKit.NewTable(w, true, true);
            t.Append(HeaderRow(OacReportText.TriggerHeaders, w, brand, Small));
            int zebra = 0;
            foreach (TriggerLine line in OacReportText.Triggers(vm))
            {
                TableRow r = WordKit.Row();
                // The post-increment makes the second, fourth and later even-numbered rows pale,
                // while the first row has no fill.
                string fill = (zebra++ % 2) == 1 ? "EDF0F5" : null;
                // An unknown (null) Applies counts as not applying, so such a row keeps the zebra
                // fill and plain ink.
                bool applies = line.Applies ?? false;
                r.Append(WordKit.Cell(w[0], fill, WordKit.Fa(line.Letter, Small, true, theme_inkNavy, PA.Centre)));
                r.Append(WordKit.Cell(w[1], fill, WordKit.Fa(line.Condition, Small, false, theme_inkNavy, PA.Start)));
                // A trigger that applies overrides the zebra fill with red and sets the "here"
                // text in bold red.
                r.Append(WordKit.Cell(w[2], applies ? "FBE2E2" : fill,
                    WordKit.Fa(line.Here, Small, applies,
                        applies ? "B11616" : theme_inkNavy, PA.Start)));
                t.Append(r);
            }
            return t;
        }

        /// <summary>
        /// Lays the summary out across, with labels in a tinted top row and values in a larger bold
        /// LTR row below.
        /// </summary>
        private static Table SummaryTable(OacViewModel vm, string brand, string tint)
        {
            IReadOnlyList<(string Label, string Value)> items = OacReportText.Summary(vm);
            // Columns get equal integer percentages: with three items each gets 100 / 3 = 33, so
            // they sum to 99. With no items the division would throw DivideByZeroException.
            int[] w = WordKit.Twips(WordKit.ContentTwips, Enumerable.Repeat(100 / items.Count, items.Count).ToArray());
            var t = WordKit.NewTable(w, true, true);
            TableRow headerRow = WordKit.Row();
            TableRow valueRow = WordKit.Row();
            for (int i = 0; i < items.Count; i++)
            {
                headerRow.Append(WordKit.Cell(w[i], tint, WordKit.Fa(items[i].Label, Small, false, "5F6B7A",
                    PA.Centre)));
                valueRow.Append(WordKit.Cell(w[i], null,
                    WordKit.Ltr(items[i].Value, 24, true, theme_inkNavy, PA.Centre)));
            }
            t.Append(headerRow);
            t.Append(valueRow);
            return t;
        }

        // ---- the table of all columns ---------------------------------------
        private static Table StackTable(OacViewModel vm, string brand)
        {
            // The per-storey layout has 14 leaf columns and the other layout has 15; both width
            // arrays sum to 100. The number of leaves produced by the header loops below must
            // match the chosen array.
            int[] w = WordKit.Twips(WordKit.ContentTwips, vm.PerStorey ? StackWidthsPctPerStorey : StackWidthsPct);
            // c is the leaf index shared by the lead, group and tail loops, so each header cell
            // takes the width at its own leaf position.
            var t = WordKit.NewTable(w, true, true, false, 10);
            string[] lead = OacReportText.StackLeadHeaders(vm.PerStorey);
            var hr1 = WordKit.Row(true);
            var hr2 = WordKit.Row(true);
            int c = 0;
            foreach (string s in lead)
            {
                // A lead header spans both header rows: the top cell restarts a vertical merge,
                // and an empty continue cell takes its place in the second row.
                hr1.Append(Merge(HeadCell(w[c], s, brand), restart: true));
                hr2.Append(Merge(HeadCell(w[c], "", brand), restart: false));
                c++;
            }
            // a group's width is the sum of the widths of the leaves it spans
            foreach (var g in OacReportText.StackGroupsFor(vm.PerStorey))
            {
                // A group's top cell spans its leaves, so its width is the sum of the next
                // Sub.Length widths. Two leaves of 6 give a 12 percent cell. c is advanced only
                // by the leaf loop below, so the leaves line up with these widths.
                hr1.Append(SpanCells(HeadCell(w.Skip(c).Take(g.Sub.Length).Sum(), g.Group, brand),
                    g.Sub.Length));
                foreach (string leaf in g.Sub)
                    hr2.Append(HeadCell(w[c++], leaf, brand));
            }
            // Tail headers use the same two-row vertical merge as the lead headers, at the leaf
            // positions after all the groups.
            foreach (string tail in OacReportText.StackTailHeaders)
            {
                hr1.Append(Merge(HeadCell(w[c], tail, brand), restart: true));
                hr2.Append(Merge(HeadCell(w[c], "", brand), restart: false));
                c++;
            }
            t.Append(hr1);
            t.Append(hr2);

            int zebra = 0;
            foreach (OacRow r in vm.GridRows)
            {
                TableRow row = WordKit.Row();
                // Margin rows are amber and required rows are red; others use the zebra fill.
                // zebra counts every row, so the stripes keep alternating across coloured rows.
                string fill = r.IsMargin ? "FFF4D6"
                    : r.VerdictKind == "required" ? "FBE2E2" : ((zebra % 2) == 1 ? "EDF0F5" : null);
                zebra++;
                // The LTR state cells fill the leading columns, and only the first one is bold.
                // The intersection cell and the verdict cell then take the next two widths, so
                // each row has stateCells.Length + 2 cells.
                string[] stateCells = OacReportText.StackLtrCells(r, vm.PerStorey);
                foreach (var (cellValue, i) in stateCells.Select((text, k) => (text, k)))
                    row.Append(WordKit.Cell(w[i], fill,
                        WordKit.Ltr(cellValue, Tiny, i == 0, theme_inkNavy, PA.Centre)));
                row.Append(WordKit.Cell(w[stateCells.Length], fill,
                    WordKit.Fa(OacReportText.IntersectionState(r), Tiny, false, theme_inkNavy, PA.Centre)));
                var (verdictFill, ink) = Verdict(r.VerdictKind);
                // A margin row keeps its amber fill in the verdict cell too; otherwise the verdict
                // kind decides the fill.
                row.Append(WordKit.Cell(w[stateCells.Length + 1], r.IsMargin ? "FFF4D6" : verdictFill,
                    WordKit.Fa(r.VerdictText, Tiny, r.VerdictKind == "required", ink, PA.Centre)));
                t.Append(row);
            }
            return t;
        }

        private static TableCell HeadCell(int width, string text, string brand)
            => WordKit.Cell(width, brand, WordKit.Fa(text, Tiny, false, "FFFFFF", PA.Centre,
                font: "B Titr"), brandBackground: brand);

        /// <summary>
        /// Adds a vMerge element after the cell width. Open XML requires tcW to come before vMerge
        /// inside tcPr, so the insertion point matters. This relies on WordKit.Cell having created
        /// the cell properties.
        /// </summary>
        private static TableCell Merge(TableCell c, bool restart)
        {
            var tcpr = c.GetFirstChild<TableCellProperties>();
            tcpr.InsertAfter(new VerticalMerge() { Val = restart
                ? MergedCellValues.Restart : MergedCellValues.Continue },
                tcpr.GetFirstChild<TableCellWidth>());
            return c;
        }

        /// <summary>
        /// Adds a gridSpan of n after the cell width; gridSpan must also come after tcW in tcPr.
        /// The caller supplies a width equal to the sum of the spanned leaves.
        /// </summary>
        private static TableCell SpanCells(TableCell c, int n)
        {
            var tcpr = c.GetFirstChild<TableCellProperties>();
            tcpr.InsertAfter(new GridSpan() { Val = n },
                tcpr.GetFirstChild<TableCellWidth>());
            return c;
        }

        /// <summary>
        /// Maps a verdict kind to fill and ink. An unknown kind returns a null fill (no shading)
        /// with grey ink, and callers substitute their own fill where they need one.
        /// </summary>
        private static (string fill, string ink) Verdict(string kind)
        {
            if (kind == "required") return ("FBE2E2", "B11616");
            if (kind == "notRequired") return ("E2F0E2", "1E7A33");
            if (kind == "notChecked") return ("ECEEF2", "4A5568");
            return (null, "5F6B7A");
        }

        // ---- the per-column verification page ------------------------------
        private static void Block(MainDocumentPart main, Body body, OacRow r,
            Mixed storeysLine, string brand, string sub, string tint, ref uint pictureId)
        {
            // Builds one column's detail page. The head table shows "ستون" and the label beside
            // the verdict, then come the governing and storey lines, the capacity and seismic
            // demand tables, the ratio table, two figures, and any proposal reasons. The governing
            // result supplies the column data and capacity used throughout the page.
            ObjectResult res = OacReportText.Governing(r);
            ColumnObjectData od = res.Column;
            var (fill, ink) = Verdict(r.VerdictKind);
            int[] hw = WordKit.Twips(WordKit.ContentTwips, 60, 40);
            var head = WordKit.NewTable(hw, false, true, false, 50);
            TableRow hr1 = WordKit.Row();
            hr1.Append(WordKit.Cell(hw[0], brand, WordKit.Para(WordKit.SegRuns(
                new Mixed().T("ستون ").L(r.Label), 24, false, "FFFFFF",
                "B Titr"))));
            // When Verdict returns a null fill, the verdict cell is shaded grey so the head never
            // shows an unfilled cell.
            hr1.Append(WordKit.Cell(hw[1], fill ?? "ECEEF2",
                WordKit.Fa(r.VerdictText, Small, true, ink, PA.Centre)));
            head.Append(hr1);
            body.Append(head);
            body.Append(WordKit.SegPara(OacReportText.GoverningLine(od),
                Small, false, null, PA.Start, 80));
            // The storeys line is optional and is omitted when the text helper returns null.
            if (storeysLine != null) body.Append(WordKit.SegPara(storeysLine,
                Small, false, null, PA.Start, 80));
            // A capacity that was not computed is reported with its reason. Otherwise steel data
            // takes precedence over concrete data, and a column with neither gets no capacity
            // table.
            if (!res.Capacity.IsComputed)
                body.Append(WordKit.Fa("بررسی نشد: " + res.Capacity.NotComputed,
                    Small, false, "4A5568", PA.Start, 60));
            else if (od.Steel != null)
                Lines(body, "ظرفیت محوری (فولاد)", OacReportText.SteelLines(od.Steel, res.Capacity, r.Units), sub, tint);
            else if (od.Concrete != null)
                Lines(body, "ظرفیت محوری (بتن)", OacReportText.ConcreteLines(od.Concrete, res.Capacity, r.Units), sub, tint);
            body.Append(WordKit.Gap(6));
            // The demand table always has two lines, for the X and Y directions.
            Lines(body, "نیروی محوری زلزله", new[] { OacReportText.DemandLine("امتداد X", res.X, r.Units), OacReportText.DemandLine("امتداد Y", res.Y, r.Units) }, sub, tint);
            body.Append(WordKit.Gap(6));
            body.Append(SubBand("نسبت\u200Cها", sub));
            // The ratio table is fixed at 5400 twips, narrower than the content width, and split
            // 34/33/33.
            int[] ratioWidths = WordKit.Twips(5400, 34, 33, 33);
            var rt = WordKit.NewTable(ratioWidths, true, true);
            TableRow rr = WordKit.Row(repeatHeader: true);
            for (int i = 0; i < 3; i++)
                rr.Append(WordKit.Cell(ratioWidths[i], tint, WordKit.Fa(OacReportText.RatioHeaders[i], Small, true,
                    "2F3640", PA.Centre)));
            rt.Append(rr);
            // Each direction row shows the compression and tension ratio texts. Each cell is coloured
            // by its numeric ratio rather than by the text.
            foreach (var (label, cText, tText, cVal, tVal) in new[]
            {
                ("امتداد X", r.RatioXc, r.RatioXt, r.RatioXcValue, r.RatioXtValue),
                ("امتداد Y", r.RatioYc, r.RatioYt, r.RatioYcValue, r.RatioYtValue),
            })
            {
                TableRow rw = WordKit.Row();
                rw.Append(WordKit.Cell(ratioWidths[0], null, WordKit.Fa(label, Small, false, "2F3640", PA.Centre)));
                rw.Append(WordKit.Cell(ratioWidths[1], RatioFill(cVal), WordKit.Ltr(cText, Small, true, "2F3640", PA.Centre)));
                rw.Append(WordKit.Cell(ratioWidths[2], RatioFill(tVal), WordKit.Ltr(tText, Small, true, "2F3640", PA.Centre)));
                rt.Append(rw);
            }
            body.Append(rt);
            body.Append(WordKit.Gap(6));
            // Both figure helpers return PNG bytes together with width and height values, which
            // are passed straight to WordKit.Picture.
            var (skPng, skW, skH) = OacFigures.Sketch(OacReport.GoverningEnd(od), r.Label);
            var (barsPng, barsW, barsH) = OacFigures.Bars(r);
            int[] fig = WordKit.Twips(WordKit.ContentTwips, 50, 50);
            var figTable = WordKit.NewTable(fig, false, true);
            TableRow figRow = WordKit.Row();
            // Each picture is named after the column label and receives the next picture id from
            // the counter shared across the whole document.
            figRow.Append(WordKit.Cell(fig[0], null,
                WordKit.Para(new[] { WordKit.Picture(main, skPng, skW, skH, "sketch-" + r.Label, ++pictureId) },
                    align: PA.Centre, before: 40),
                WordKit.Fa("پلان اتصال\u200Cها در انتهای حاکم ستون: تیر گیردار خط پر، تیر مفصلی خط\u200Cچین با دایره مفصل، مهاربند خط دوتایی، دیوار نوار پهن.",
                    Tiny, false, "5F6B7A", PA.Centre)));
            figRow.Append(WordKit.Cell(fig[1], null,
                WordKit.Para(new[] { WordKit.Picture(main, barsPng, barsW, barsH, "bars-" + r.Label, ++pictureId) },
                    align: PA.Centre, before: 40),
                WordKit.Fa("چهار نسبت در برابر خط\u200Cچین 0.20: سبز کمتر از 0.16، زرد تا 0.20، قرمز از 0.20 به بالا.",
                    Tiny, false, "5F6B7A", PA.Centre)));
            figTable.Append(figRow);
            body.Append(figTable);
            // Reasons are printed only when a proposal exists and has at least one reason. They
            // are joined with the Arabic semicolon and formatted for the row's edition flag.
            if (od.Proposal != null && od.Proposal.Reasons.Count > 0)
                body.Append(WordKit.Fa(string.Join("؛ ", OacEdition.Reasons(od.Proposal.Reasons, r.IsEd5)),
                    Tiny, false, "5F6B7A", PA.Justify));
        }

        /// <summary>
        /// Leaf column widths of the stack table as percentages, 15 entries summing to 100.
        /// </summary>
        internal static readonly int[] StackWidthsPct = new[]
            { 5, 6, 10, 7, 7, 6, 6, 6, 6, 6, 6, 5, 7, 5, 12 };

        /// <summary>Per storey table widths, summing to 100.</summary>
        internal static readonly int[] StackWidthsPctPerStorey = new[]
            { 5, 6, 10, 7, 7, 6, 6, 6, 6, 6, 6, 7, 5, 17 };

        /// <summary>
        /// NaN ratios get no shading. A ratio at or above the trigger cut is red, a ratio at or
        /// above OacBar.NearFrom is amber, and anything lower is green; both comparisons use &gt;=,
        /// so a ratio equal to a threshold takes the stronger colour.
        /// </summary>
        private static string RatioFill(double v)
            => double.IsNaN(v) ? null
               : v >= Engine.TriggerResult.Cut ? "FBE2E2"
               : v >= OacBar.NearFrom ? "FFF4D6" : "E2F0E2";

        // One sub-section: a sub-tinted band heading it, then its kv table.
        private static void Lines(Body body, string heading, IReadOnlyList<KvLine> lines,
            string sub, string tint)
        {
            // Each section starts with its sub band, followed by a three-column table of label,
            // value and clause, split 30/30/40.
            body.Append(SubBand(heading, sub));
            int[] w = WordKit.Twips(WordKit.ContentTwips, 30, 30, 40);
            var t = WordKit.NewTable(w, true, true);
            foreach (KvLine ln in lines)
            {
                TableRow r = WordKit.Row();
                r.Append(WordKit.Cell(w[0], tint, WordKit.Fa(ln.Label, Small,
                    false, "2F3640", PA.Start)));
                // the value cells read centred; the derivation note stays
                // aligned to the line start
                r.Append(WordKit.Cell(w[1], null,
                    WordKit.ValueParas(ln.Value, Small, true, "2F3640", PA.Centre)));
                // A Word table cell must contain at least one paragraph, so an empty clause still
                // gets an empty Tiny paragraph instead of no content.
                r.Append(WordKit.Cell(w[2], null, ln.Clause.Plain.Length == 0
                    ? WordKit.Fa("", Tiny)
                    : WordKit.SegPara(ln.Clause, Tiny, false, "5F6B7A", PA.Start, 0)));
                t.Append(r);
            }
            body.Append(t);
        }
    }
}
