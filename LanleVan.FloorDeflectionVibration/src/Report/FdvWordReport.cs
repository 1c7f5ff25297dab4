/*
 * Turns an already-computed view model into a Word document and adds no new calculated values: it
 * formats rows that already exist. Build writes into a single body in a fixed order: title and
 * summary, notices, the ψ and duration inputs, method notes, the inputs of each floor section, the
 * panel and beam result tables, the chart, the story plans, and finally the per-panel and per-beam
 * calculation blocks, each on its own page. Save runs Build into memory and writes the file only
 * after Build finishes. The shared state is a picture counter passed by ref through Block and
 * BeamBlock, so every embedded image gets its own id. Text is carried as Mixed segments
 * (right-to-left text, Latin runs, clause citations), which ValueLines and LatinIslands turn into
 * correctly ordered runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dalnoro.FeatureKit.Report.Word;
using LanleVan.FloorDeflectionVibration.Ui;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace LanleVan.FloorDeflectionVibration.Report
{
    /// <summary>گزارش Word از همان ردیف‌های روی صفحه؛ هیچ مقدار تازه‌ای نمی‌سازد.</summary>
    public static class FdvWordReport
    {
        /// <summary>
        /// Every number goes through the invariant culture, so a value such as 2.5 with format
        /// "0.00" always prints as "2.50" and never with a comma, whatever the machine's regional
        /// settings.
        /// </summary>
        static readonly System.Globalization.CultureInfo IC = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Size constants passed wherever WordKit takes a text size (ValueLines calls this
        /// parameter halfPt); Body is also reused as a paragraph gap value in a few calls.
        /// </summary>
        const int Body = 20, Small = 18, Tiny = 16;

        /// <summary>
        /// Build writes into a MemoryStream first and File.WriteAllBytes runs only if Build
        /// returns. An exception while building therefore leaves any existing file at path as it
        /// was. ToArray is called after Build has disposed the package, so the bytes are the
        /// finished document.
        /// </summary>
        public static void Save(FdvViewModel vm, DateTime now, WordTheme theme, string path)
        {
            using (var buffer = new MemoryStream()) { Build(vm, now, theme, buffer); File.WriteAllBytes(path, buffer.ToArray()); }
        }

        /// <summary>
        /// vm and theme must be non-null; both are checked before anything is written to output.
        /// The WordprocessingDocument is disposed at the end of the using block, and that finishes
        /// the package on the stream. Sections are appended strictly in the order below, so moving
        /// a block moves it in the report.
        /// </summary>
        public static void Build(FdvViewModel vm, DateTime now, WordTheme theme, Stream output)
        {
            if (vm == null) throw new ArgumentNullException("vm");
            if (theme == null) throw new ArgumentNullException("theme");
            using (var doc = WordprocessingDocument.Create(output, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                main.Document = new Document();
                var body = new Body();
                main.Document.Append(body);
                // The style definitions are added to the main part once, before any content that
                // refers to them is appended.
                WordKit.AppendStyles(main);
                // Picture counter shared by every image in the document, including those drawn
                // inside Block and BeamBlock, which receive it by ref. Each Picture call
                // pre-increments it inside the name argument. C# evaluates arguments left to
                // right, so the id argument that follows reads the same new value.
                uint pic = 0;
                string brand = theme.Shade(2);
                // پس‌زمینهٔ نوار سربرگ جدول‌ها: روشنِ همان رنگ، که جدول‌ها بتوانند هم‌نام باشند.
                string tint = theme.Shade(4);
                // The lightest shade fills the key column of the key/value tables and the
                // sub-bands of each floor section.
                string line = theme.Shade(5);

                body.Append(WordKit.Band(WordKit.MixedRuns("گزارش کنترل خیز و ارتعاش سقف", 28, false, "FFFFFF", "B Titr"), theme.Shade(1), WordKit.ContentTwips, WordKit.Align.Center, 80));
                body.Append(WordKit.Fa(vm.Subtitle, Small, false, "5F6B7A", WordKit.Align.Left, 80));
                // The header table is 6000 wide and centred, unlike the later full-width key/value
                // tables; the date is formatted with the invariant culture.
                body.Append(Kv(new[] { ("مدل", new Mixed().L(vm.ModelName)),
                                       ("تاریخ", new Mixed().L(now.ToString("yyyy-MM-dd HH:mm", IC))) }, line, 6000, true));
                body.Append(WordKit.Gap(8));

                body.Append(SectionBand("خلاصه محاسبات", brand));
                string fill, ink;
                // Only the three exact strings "fail", "pass" and "attention" get their own fill
                // and ink; any other value, including null, falls through to the neutral default
                // pair.
                switch (vm.BadgeKind)
                {
                    case "fail": fill = "FBE2E2"; ink = "B11616"; break;
                    case "pass": fill = "E2F0E2"; ink = "1E7A33"; break;
                    case "attention": fill = "FFF4D6"; ink = "8A6100"; break;
                    default: fill = "ECEEF2"; ink = "4A5568"; break;
                }
                body.Append(WordKit.Band(WordKit.MixedRuns(vm.BadgeText, 22, true, ink, "B Zar"), fill, WordKit.ContentTwips, WordKit.Align.Center, 60));
                body.Append(WordKit.Gap(6));
                body.Append(Summary(vm, brand, tint));
                // When both flags are set, IsError wins over IsWarning; a notice with neither flag
                // gets the informational colours.
                foreach (var n in vm.Notices)
                {
                    string nf = n.IsError ? "FBE2E2" : n.IsWarning ? "FFF4D6" : "EAF4FB";
                    string ni = n.IsError ? "B11616" : n.IsWarning ? "8A6100" : "1F5F86";
                    body.Append(WordKit.Gap(4));
                    body.Append(WordKit.Band(WordKit.MixedRuns(n.Text, Small, false, ni, "B Zar"), nf, WordKit.ContentTwips, WordKit.Align.Right, 30));
                }
                body.Append(WordKit.Gap(6));

                // With a value, ψ prints with two decimals, so 0.3 becomes "0.30". Without one, a
                // "not determined" text is used. Either way a suffix follows saying whether the
                // share is the default or the designer's choice.
                var psi = new Mixed();
                if (vm.PsiValue.HasValue) psi.L(vm.PsiValue.Value.ToString("0.00", IC));
                else psi.T("تعیین نشده");
                psi.T(vm.Psi.IsDefault ? " (پیش‌فرض؛ آیین‌نامه سهمی تعیین نمی‌کند)" : " (انتخاب طراح)");
                body.Append(Kv(new[] { ("سهم دائمی بار زنده ψ", psi),
                                       ("مدت بار دائمی", new Mixed().T(vm.Duration.Options.First(o => o.IsChecked).Label + (vm.Duration.IsDefault ? " (پیش‌فرض)" : ""))) }, line, WordKit.ContentTwips, false));
                body.Append(WordKit.Gap(8));

                body.Append(SectionBand("روش و ضوابط", brand));
                // The note on continuous joist lines is included only if at least one row's input
                // has a Line; the steel-beam notes follow only when the model has beams.
                bool onLines = vm.Rows.Any(r => r.Input?.Line != null);
                IEnumerable<Mixed> met = Method(onLines);
                if (vm.HasBeams) met = met.Concat(SteelMethod());
                // Each method item becomes its own paragraph: a bullet symbol and a space,
                // followed by the item's segments converted to runs.
                foreach (var m in met) body.Append(WordKit.Para(new DocumentFormat.OpenXml.OpenXmlElement[]
                    { WordKit.SymbolRun("•", Small, "5F6B7A"), WordKit.FaRun(" ", Small) }.Concat(WordKit.SegRuns(m, Small, false)), true, WordKit.Align.Left, 40));
                body.Append(WordKit.Gap(8));

                body.Append(SectionBand("مقطع‌های سقف و ورودی‌های طراح", brand));
                // Each section takes one of three paths. If concrete inputs are hidden but answers
                // exist, it gets an optional reason, the beams text and the group choices. If it
                // is not computable, it gets the reason only. Otherwise it gets the full input
                // table and one load bar per load group.
                foreach (var p in vm.Properties)
                {
                    body.Append(SubBand(new Mixed().L(p.Name).T(" ؛ " + p.SystemText + "، " + p.PanelCountText), line));
                    if (!p.ShowConcreteInputs && p.HasAnswers)
                    {
                        // The reason is shown here only when the section is not computable and the
                        // reason text is non-empty; ReasonText must therefore be non-null on this
                        // path.
                        if (!p.Computable && p.ReasonText.Length > 0)
                            body.Append(WordKit.Fa(p.ReasonText, Small, false, "5F6B7A", WordKit.Align.Right, 40));
                        body.Append(WordKit.Fa(p.BeamsText, Small, false, "5F6B7A", WordKit.Align.Right, 40));
                        // Only the group keyed "Shored" gets a special default suffix, marking the
                        // value as taken from the model's composite design settings and
                        // unconfirmed. Every other default group gets the plain default marker.
                        body.Append(Kv(p.Groups.Select(g => (g.Title, new Mixed().T(g.Options.First(o => o.IsChecked).Label + (g.IsDefault ? (g.Key == "Shored" ? " (از تنظیمات طراحی مختلط ایتبس؛ تأیید نشده)" : " (پیش‌فرض)") : "")))).ToArray(), line, WordKit.ContentTwips, false));
                        continue;
                    }
                    // A non-computable section with concrete inputs shown prints only its reason
                    // and skips the input table and load bars.
                    if (!p.Computable) { body.Append(WordKit.Fa(p.ReasonText, Small, false, "5F6B7A", WordKit.Align.Right, 80)); continue; }
                    // ردیف‌های این گزارش با همان عنوان و مقدار ستون‌های ورودیِ همین جدول پر می‌شوند؛
                    // پس هر مقدار و منبعی که آن‌جا هست، این‌جا نیز هست و در ردیف‌های جداگانه تکرار نمی‌شود.
                    var rows = p.Groups.Select(g => (g.Title, new Mixed().T(g.Options.First(o => o.IsChecked).Label + (g.IsDefault ? " (پیش‌فرض)" : "")))).ToList();
                    // For an engineer-defined joist, the dimension row is inserted at index 0 and
                    // the rib-weight row (when present) at index 1, so both come before the group
                    // rows. A depth that is not greater than zero prints "not determined" instead
                    // of the hb/bw dimensions.
                    if (p.IsJoistFromEngineer) { rows.Insert(0, ("ابعاد تیرچه (بر اساس نظر مهندس طراح)", p.Settings.JoistDepthMm > 0 ? new Mixed().L("hb = " + p.JoistDepthText + " mm, bw = " + p.JoistWidthText + " mm").T(p.JoistWidthIsDefault ? " (عرض پیش‌فرض)" : "") : new Mixed().T("تعیین نشده"))); if (p.RibWeight != null) rows.Insert(1, (p.RibWeight.Title, new Mixed().T(p.RibWeight.Options.First(o => o.IsChecked).Label + (p.RibWeight.IsDefault ? " (پیش‌فرض)" : "")))); }
                    // Format "0.#" drops a trailing zero, so an area of 402.12 prints as "402.1"
                    // and 400 prints as "400"; a zero or negative area prints "not determined".
                    rows.Add((p.BarsTitle, p.Settings.AsBottom > 0 ? new Mixed().L("As = " + p.Settings.AsBottom.ToString("0.#", IC) + " mm², d = " + p.DText + " mm, fy = " + p.FyText + " MPa") : new Mixed().T("تعیین نشده")));
                    rows.Add(("مدول بتن طبق آیین‌نامه", new Mixed().L(p.EcClauseText)));
                    rows.Add(("مدول در مدل، فقط برای مقایسه", new Mixed().L(p.EModelText)));
                    body.Append(Kv(rows.ToArray(), line, WordKit.ContentTwips, false));
                    // One 420 × 20 load-bar picture per load group, followed by that group's panel
                    // count; the final flag passed to Para is true only for the last bar of the
                    // section.
                    for (int i = 0; i < p.LoadGroups.Count; i++) body.Append(WordKit.Para(new DocumentFormat.OpenXml.OpenXmlElement[]
                        { WordKit.Picture(main, FdvReportSvg.LoadBarPng(p.LoadGroups[i], 420), 420, 20, "loads-" + (++pic), pic),
                          WordKit.FaRun("  ", Tiny), WordKit.LtrRun(p.LoadGroups[i].Count.ToString(IC), Tiny, color: "5F6B7A"),
                          WordKit.FaRun(" پانل", Tiny, color: "5F6B7A") }, true, WordKit.Align.Right, Body, i == p.LoadGroups.Count - 1));
                    // The legend naming the four stacked load parts appears only when the section
                    // has loads.
                    if (p.HasLoads) body.Append(WordKit.Fa("وزن سقف، بار مرده سطحی مدل، سهم دائمی زنده و بقیه بار زنده (kPa)", Tiny, false, "5F6B7A", WordKit.Align.Right, 80));
                }
                body.Append(WordKit.Gap(8));

                body.Append(SectionBand("نتیجه همه پانل‌ها", brand));
                body.Append(Rows(vm, brand));
                body.Append(WordKit.Gap(8));

                if (vm.HasBeams)
                {
                    body.Append(SectionBand("تیرهای کف فولادی", brand));
                    body.Append(WordKit.Fa(vm.BeamSummaryText, Small, false, "2F3640", WordKit.Align.Right, 40));
                    // The pattern "is double qc" matches only when ConstructionKPa has a value.
                    // With format "0.###", 1.5 prints as "1.5". Without a value, the text says
                    // that stage 1 and the summed stages of unshored composite beams were not
                    // checked.
                    if (vm.ShowConstruction) body.Append(WordKit.SegPara(vm.ConstructionKPa is double qc
                        ? new Mixed().T("بار حین ساخت: ").L(qc.ToString("0.###", IC) + " kN/m²").T(" (مقدار بر اساس نظر مهندس طراح)")
                        : new Mixed().T("بار حین ساخت: تعیین نشده؛ مرحله 1 و جمع مراحل تیرهای مختلط بدون شمع بررسی نشد."), Small, color: "5F6B7A", gap: 40));
                    body.Append(BeamRows(vm, brand));
                    body.Append(WordKit.Gap(8));
                }
                // The chart is rendered at 720 × 330 and placed at 640 × 293, which keeps almost
                // the same aspect ratio: 330/720 ≈ 0.458 and 293/640 ≈ 0.458.
                if (vm.ChartPoints.Count > 0)
                {
                    body.Append(SectionBand("فرکانس طبیعی هر پانل در برابر خیز آنی آن", brand));
                    body.Append(WordKit.Para(new[] { WordKit.Picture(main, FdvReportSvg.ChartPng(vm.ChartPoints, 720, 330), 640, 293, "chart", ++pic) }, true, WordKit.Align.Center, 40, true));
                    body.Append(WordKit.Fa("منحنی: رابطه آیین‌نامه؛ خط‌چین: حداقل فرکانس هر کاربری؛ سبز قبول، زرد کمتر از 10 درصد بیشتر از حداقل یا خارج از محدوده بند، قرمز کمتر از حداقل.", Tiny, false, "5F6B7A", WordKit.Align.Right, 80));
                }

                // Stories are drawn in the order of the story options. Each option's Value is cast
                // to string, and the cast throws if a Value is not a string.
                var levels = vm.Story.Options.Select(o => (string)o.Value).ToList();
                bool planHeadingWritten = false;
                foreach (string st in levels)
                {
                    // Only panels with at least three plan corners are drawn, because fewer cannot
                    // form a polygon; stories with no such panel are skipped entirely.
                    var panels = vm.Rows.Where(r => r.Panel != null && r.Story == st && !(r.Panel.CornersX.Count < 3)).Select(r => new Ui.PlanPanel(r, r.MaxRatioTrue, r.MaxRatio)).ToList();
                    if (panels.Count == 0) continue;
                    // The page break, heading and colour legend are written once, before the first
                    // story that has drawable panels. If no story qualifies, the whole plan
                    // section is left out.
                    if (!planHeadingWritten)
                    {
                        BreakPage(body);
                        body.Append(SectionBand("نقشه طبقات: رنگ هر پانل بیشترین نسبت آن به حد", brand));
                        body.Append(WordKit.SegPara(new Mixed().T("خاکستری بررسی نشد؛ سبز روشن کمتر از ").L("0.5").T("؛ سبز ")
                            .L("0.5").T(" تا ").L("0.9").T("؛ زرد ").L("0.9").T(" تا ").L("1").T("؛ قرمز روشن ").L("1").T(" تا ").L("1.25")
                            .T("؛ قرمز بیش از ").L("1.25").T("."), Tiny, color: "5F6B7A", gap: 60));
                        planHeadingWritten = true;
                    }
                    // Beams are matched to the story by their own Story value, so a story's
                    // drawing contains only its own beams.
                    var beamsHere = vm.BeamRows.Where(b => b.Mapping.Beam.Story == st).Select(b => new Ui.PlanBeam(b, b.MaxRatio)).ToList();
                    var (pngP, wtP, htP) = FdvReportSvg.PlanPng(panels, 720, 300, beamsHere);
                    body.Append(WordKit.SegPara(new Mixed().T("طبقه ").L(st), Small, true, "2F3640", gap: Body, keepNext: true));
                    // The picture is 600 wide and its height keeps the drawing's proportions. For
                    // example, a 720 × 300 drawing gives round(300 × 600 / 720) = 250.
                    body.Append(WordKit.Para(new[] { WordKit.Picture(main, pngP, 600, (int)Math.Round(htP * 600 / wtP), "plan-" + (++pic), pic) }, true, WordKit.Align.Center, 80));
                }

                // The selected panel rows come from FdvReport.BlockRows; the heading and count
                // line are written only when at least one row is selected.
                var stacked = FdvReport.BlockRows(vm);
                if (stacked.Count > 0)
                {
                    BreakPage(body);
                    body.Append(SectionBand("محاسبات پانل‌های منتخب", brand));
                    body.Append(WordKit.SegPara(new Mixed().T("هر پانل مردود یا نیازمند توجه، و پانل حاکم هر مقطع (بیشترین نسبت به حد): ").L(stacked.Count.ToString(IC)).T(" پانل."), Small, color: "5F6B7A", gap: 0));
                }
                bool firstBlock = true;
                foreach (var r in stacked)
                {
                    // The first block follows the heading after a small gap, and every later block
                    // starts on a new page; BreakPage also strips empty paragraphs left before the
                    // break.
                    if (!firstBlock) BreakPage(body); else body.Append(WordKit.Gap(6));
                    firstBlock = false;
                    Block(main, body, vm, r, brand, tint, ref pic);
                }
                // The beam blocks are capped at FdvReportBeams.MaxBlocks. Each block can stand for
                // several beams with identical numbers, so the count line sums Same.Count to give
                // the number of beams covered.
                var beamStacked = FdvReportBeams.Blocks(vm, FdvReportBeams.MaxBlocks);
                if (beamStacked.Count > 0)
                {
                    BreakPage(body);
                    body.Append(SectionBand("محاسبات تیرهای منتخب", brand));
                    // When fewer blocks than the cap were produced, the sentence ends with a full
                    // stop. When the cap is reached, it adds that the remaining beams are only in
                    // the beam table.
                    body.Append(WordKit.SegPara(new Mixed().T("هر تیر مردود یا نیازمند توجه با اعداد متمایز، و تیر حاکم هر مقطع سقف؛ تیرهای با اعداد یکسان در یک بلوک: ").L(beamStacked.Count.ToString(IC)).T(" بلوک برای ").L(beamStacked.Sum(b => b.Same.Count).ToString(IC)).T(" تیر" + (beamStacked.Count < FdvReportBeams.MaxBlocks ? "." : "؛ بقیه در جدول تیرها.")), Small, color: "5F6B7A", gap: 0));
                    bool firstBeam = true;
                    foreach (var bb in beamStacked) { if (!firstBeam) BreakPage(body); else body.Append(WordKit.Gap(6)); firstBeam = false; BeamBlock(main, body, vm, bb, brand, tint, ref pic); }
                }

                // After any trailing page break is removed, the body ends with a paragraph whose
                // mark is hidden, with an exact line height of 1 twentieth of a point and a
                // 1-point mark size. It closes the body while taking almost no vertical space
                // before AppendSection adds the section.
                WordKit.EnsureNoTrailingPageBreak(body);
                body.Append(new Paragraph(
                    new ParagraphProperties(
                        new SpacingBetweenLines { Before = "0", After = "0", Line = "1", LineRule = LineSpacingRuleValues.Exact },
                        new ParagraphMarkRunProperties(new Vanish(), new FontSize { Val = "2" }))));
                WordKit.AppendSection(main, body, "گزارش کنترل خیز و ارتعاش سقف", theme);
                // The main part is saved explicitly before the using block disposes the package.
                main.Document.Save();
            }
        }

        /// <summary>
        /// Citation prefix words, each ending in a space; CitationWord in LatinIslands recognises
        /// the same four words.
        /// </summary>
        const string ClauseWord = "بند ";
        const string TableWord = "جدول ";
        const string NoteWord = "تبصره ";
        const string EquationWord = "رابطه ";

        /// <summary>
        /// Every member builds a new Mixed on each access, so callers can keep appending to the
        /// result with T, L or Add without changing what the next caller gets. Chapter 9 numbers
        /// are added as citation segments (C), while chapter 10 and other references are added as
        /// Latin segments (L).
        /// </summary>
        static class Cl
        {
            public static Mixed Service { get { return new Mixed().T(ClauseWord).C("9-19-2-1-2"); } }
            public static Mixed Ec { get { return new Mixed().T(EquationWord).C("9-3-2-ب").T(" " + ClauseWord).C("9-3-6-1"); } }
            public static Mixed EcByWeight { get { return new Mixed().T(EquationWord).C("9-3-2-الف").T(" " + ClauseWord).C("9-3-6-1"); } }
            /// <summary>
            /// Only EcRule.ByWeight selects the weight-based equation; every other rule value gets
            /// the default Ec citation.
            /// </summary>
            public static Mixed EcFor(Engine.EcRule rule) { return rule == Engine.EcRule.ByWeight ? EcByWeight : Ec; }
            public static Mixed Fr { get { return new Mixed().T(EquationWord).C("9-3-1").T(" " + ClauseWord).C("9-3-5-1"); } }
            public static Mixed Flange { get { return new Mixed().T(ClauseWord).C("9-6-3-3-1").T("، " + TableWord).C("9-6-1"); } }
            public static Mixed Ie { get { return new Mixed().T(TableWord).C("9-19-1"); } }
            public static Mixed IeContinuous { get { return new Mixed().T(ClauseWord).C("9-19-2-2-4").T(" و " + EquationWord).C("9-19-2"); } }
            public static Mixed Elastic { get { return new Mixed().T(ClauseWord).C("9-19-2-2-1"); } }
            public static Mixed LivePattern { get { return new Mixed().T(ClauseWord).C("9-6-4-2").T("، الف"); } }
            public static Mixed LongTerm { get { return new Mixed().T(ClauseWord).C("9-19-2-2-5").T("، " + EquationWord).C("9-19-3").T("، " + TableWord).C("9-19-2"); } }
            public static Mixed Limits { get { return new Mixed().T(TableWord).C("9-19-3"); } }
            public static Mixed Ordinary { get { return new Mixed().T(ClauseWord).C("9-19-2-4-2"); } }
            public static Mixed Vibration { get { return new Mixed().T(ClauseWord).C("9-19-5").T("، " + TableWord).C("9-19-4").T("، " + EquationWord).C("9-19-6"); } }
            public static Mixed Shortcut { get { return new Mixed().T(ClauseWord).C("9-6-6-2-2").T("، " + TableWord).C("9-6-2-الف"); } }
            public static Mixed HminJoist { get { return new Mixed().T(ClauseWord).C("9-11-2-6").T("، " + TableWord).C("9-11-1"); } }
            public static Mixed HminSlab { get { return new Mixed().T(ClauseWord).C("9-9-3-1").T("، " + TableWord).C("9-9-1"); } }
            public static Mixed AsMinJoist { get { return new Mixed().T(ClauseWord).C("9-11-5-1-2"); } }
            public static Mixed AsMinSlab { get { return new Mixed().T(ClauseWord).C("9-9-6-1"); } }
            public static Mixed S10Limits { get { return new Mixed().T(ClauseWord).L("10-2-10-2"); } }
            public static Mixed S10Cantilever { get { return new Mixed().T(NoteWord + "2 " + ClauseWord).L("10-2-10-2"); } }
            public static Mixed S10Creep { get { return new Mixed().T(NoteWord + "1 " + ClauseWord).L("10-2-10-2"); } }
            public static Mixed S10Vibration { get { return new Mixed().T(ClauseWord).L("10-2-10-4").T("، " + TableWord).L("10-2-10-1").T("، " + EquationWord).L("10-2-10-1"); } }
            public static Mixed S10Width { get { return new Mixed().T(ClauseWord).L("10-2-8-3-1").T(" الف"); } }
            public static Mixed S10Deck { get { return new Mixed().T(ClauseWord).L("10-2-8-3-3").T(" (عرشه فولادی)"); } }
            public static Mixed S10Ieq { get { return new Mixed().T(ClauseWord).L("10-2-8-3-4").T("، " + EquationWord).L("10-2-8-23"); } }
            public static Mixed S10Es { get { return new Mixed().T("فصل ").L("10-1").T(" (مدول الاستیسیته فولاد)"); } }
            public static Mixed S10Transformed { get { return new Mixed().T("تعریف مقطع تبدیل‌یافته، فصل ").L("10-1"); } }
            public static Mixed S10ShearModulus { get { return new Mixed().T("علائم رابطه ").L("10-2-4-7").T("، صفحه ").L("71"); } }
            public static Mixed S10LimitsPage { get { return new Mixed().T(ClauseWord).L("10-2-10-2").T("، صفحه ").L("244"); } }
            public static Mixed ShearParent { get { return new Mixed().L("AISC 360-16").T("، شرح بند ").L("L3"); } }
            public static Mixed S6Construction { get { return new Mixed().T("مبحث ششم، " + ClauseWord).L("6-5-1").T(" (بار حین ساخت)"); } }
        }

        /// <summary>
        /// Lazy iterator: items are produced in this fixed order each time the sequence is
        /// enumerated. The continuous-joist-line item is yielded only when onLines is true.
        /// </summary>
        static IEnumerable<Mixed> Method(bool onLines) { yield return new Mixed().T("بارهای سرویس بدون ضریب، به تفکیک نوع الگوی بار: مرده و مرده اضافی به عنوان مرده، زنده و زنده کاهش‌پذیر و زنده بام به عنوان زنده؛ برف و الگوهای دیگر فهرست می‌شوند و به کار نمی‌روند: ").Add(Cl.Service);
            yield return new Mixed().T("مدول الاستیسیته بتن از رابطه آیین‌نامه، نه از مدل: ").L("Ec = 4700 √f′c").T("؛ ").Add(Cl.Ec)
            .T("؛ برای بتن با وزن مخصوص کمتر از ").L(FdvReport.Nb("2155 kg/m³"))
            .T(": ").L(FdvReport.Nb("Ec = 0.043 wc^1.5 √f′c")).T("؛ ").Add(Cl.EcByWeight);
            yield return new Mixed().T("مدول گسیختگی: ").L("fr = 0.62 √f′c").T("؛ ").Add(Cl.Fr);
            yield return new Mixed().T("عرض مؤثر بال تیرچه: ").Add(Cl.Flange);
            yield return new Mixed().T("لختی مؤثر: ").Add(Cl.Ie).T("؛ عضو پیوسته: کمترین مقدار میان وسط دهانه و رابطه یک‌چهارم، ").Add(Cl.IeContinuous);
            if (onLines) yield return new Mixed().T("تیرچه پیوسته به پانل‌های مجاور (از مدل): پانل‌هایی که روی یک تیر تکیه‌گاهی مشترک به هم می‌رسند یک خط تیرچه‌اند؛ لنگرها از تحلیل الاستیک خط با دو انتهای ساده، ").Add(Cl.Elastic)
            .T("؛ بار زنده روی دهانه و دهانه‌های یک در میان، ").Add(Cl.LivePattern).T("؛ فرکانس هر پانل کمترین فرکانس دهانه‌های خط، هر دهانه به صورت ساده.");
            yield return new Mixed().T("خیز درازمدت: ").L("λΔ = ξ / (1 + 50ρ′)").T("؛ ").Add(Cl.LongTerm);
            yield return new Mixed().T("حدود خیز: ").Add(Cl.Limits).T("؛ ساختمان‌های متعارف مسکونی، اداری و تجاری: ").Add(Cl.Ordinary);
            yield return new Mixed().T("خیز آنی به روش جایگزین با ").L("1.4 I").T(" در کنار روش اصلی: ").Add(Cl.Shortcut);
            yield return new Mixed().T("ارتعاش: ").L("f = 18 / √Δis").T("، ").L("Ec,dyn = 1.25 Ec").T("، ").L("Δis").T(" زیر بار مرده و سهم دائمی زنده با لختی مؤثر بار مرده و زنده؛ ").Add(Cl.Vibration);
            yield return new Mixed().T("دهانه: بلندترین وتر پانل در جهت محور محلی یک، میان دو تیر تکیه‌گاهی.");
            yield return new Mixed().T("سهم دائمی بار زنده را آیین‌نامه تعیین نمی‌کند؛ این سهم انتخاب طراح است.");
        }

        /// <summary>فصل ۱۰: همان ردیف‌های روی صفحهٔ تیرهای فولادی، با مرجع‌های واژهٔ فصل ۱۰.</summary>
        static IEnumerable<Mixed> SteelMethod()
        {
            // These items are appended after the concrete method items only when the model has
            // beams; each is one bullet paragraph.
            yield return new Mixed().T("تیرهای کف فولادی: خیز نسبی هر تیر میان دو گره انتهایی آن، از نمودار لنگر تحلیل مدل (حالت‌های بار خطی، جمع بر پایه نوع الگو: مرده، مرده اضافی، زنده و برف) با ").L("Es = 200000 MPa").T(" و لختی مقطع فولادی؛ مدول مدل فقط برای مقایسه چاپ می‌شود: ").Add(Cl.S10Es);
            yield return new Mixed().T("روش: خمش به‌اضافه تغییرشکل برشی: ").L("w'' = −M / (Es I)").T(" و ").L("θ′ = V / (G As2)").T("، ").L("G = Es / 2.6").T(" (").Add(Cl.S10ShearModulus).T(")؛ ناحیه صلب دو سر تیر نه انحنا دارد و نه کرنش برشی؛ در تیر مختلط، سطح برشی همان جان تیر فولادی است. ").Add(Cl.S10LimitsPage).T(" تغییرشکل حداکثر را محدود می‌کند و روش محاسبه آن را تعیین نمی‌کند؛ منظور کردن تغییرشکل برشی برداشت ماست، با پشتوانه ").Add(Cl.ShearParent).T(" که تفسیر است، نه ضابطه.");
            yield return new Mixed().T("تیر فولادی و تیر مختلط با شمع: ").L("D + L ≤ L/240").T(" و ").L("L ≤ L/360").T("؛ تیر مختلط بدون شمع: مرحله 1 (بارهای نوع مرده و بار حین ساخت روی مقطع فولادی) ").L("≤ L/360").T("، جمع مراحل ").L("≤ L/240").T(" و مرحله 3 (زنده) ").L("≤ L/360").T("؛ ").Add(Cl.S10Limits).T("؛ طره با دو برابر حد، ").Add(Cl.S10Cantilever);
            yield return new Mixed().T("تیر مختلط: عرض مؤثر دال ").Add(Cl.S10Width).T("؛ بتن داخل کنگره‌های عرشه شمرده نمی‌شود، ").Add(Cl.S10Deck).T("؛ مقطع تبدیل‌یافته با ").L("n = Es / Ec").T(" در عملکرد مختلط کامل؛ ").L("I_eq = 0.75 (α I_pos + β I_neg)").T("، ").Add(Cl.S10Ieq).T("؛ لختی منفی تیر پیوسته همان مقطع فولادی است.");
            yield return new Mixed().T("مقدار بار حین ساخت را مهندس می‌دهد: آیین‌نامه مقداری چاپ نمی‌کند، ").Add(Cl.S6Construction).T("؛ لنگر آن: لنگر بار مرده، به نسبت این بار به وزن عرشه و بار مرده سطحی.");
            yield return new Mixed().T("ارتعاش تیر: ").L("f = 0.18 √(g / Δis)").T("، ").L("g = 9810 mm/s²").T("؛ ").L("Δis").T(" تیر مختلط بدون شمع جمع مراحل است و مقدار با همه بارها روی ").L("I_eq").T(" کنار آن چاپ می‌شود؛ ").Add(Cl.S10Vibration);
            yield return new Mixed().T("خزش و جمع‌شدگی بتن، ").Add(Cl.S10Creep).T(": فقط یادآوری؛ آیین‌نامه روشی چاپ نمی‌کند و ضریبی وارد نشده است.");
            yield return new Mixed().T("خود دال عرشه محاسبه نمی‌شود؛ ردیف هر پانل عرشه، تیر حاکم آن را نشان می‌دهد.");
        }

        /// <summary>
        /// Removes trailing paragraphs from the end of the body, one by one, while they have no
        /// non-empty text, no drawing, no page-break-before and no section properties. It then
        /// appends the break. The loop stops at the first child that is not a paragraph (such as a
        /// table) or that holds content. For example, a table followed by a text-less spacing
        /// paragraph becomes the table followed directly by the break.
        /// </summary>
        static void BreakPage(Body body)
        {
            while ((body.LastChild as Paragraph) is Paragraph last && !last.Descendants<Text>().Any(x => x.Text.Length > 0) && !last.Descendants<Drawing>().Any() && last.ParagraphProperties?.GetFirstChild<PageBreakBefore>() == null && last.ParagraphProperties?.GetFirstChild<SectionProperties>() == null)
                last.Remove();
            body.Append(WordKit.PageBreak());
        }

        /// <summary>
        /// Full-width section heading: white text on the given fill, right-aligned.
        /// </summary>
        static Table SectionBand(string text, string fill)
        { return WordKit.Band(WordKit.MixedRuns(text, 24, false, "FFFFFF", "B Titr"), fill, WordKit.ContentTwips, WordKit.Align.Right, 50); }

        /// <summary>
        /// Sub-heading band: bold segmented text on the light fill, right-aligned.
        /// </summary>
        static Table SubBand(Mixed m, string fill)
        { return WordKit.Band(WordKit.SegRuns(m, Small, true, "2F3640"), fill, WordKit.ContentTwips, WordKit.Align.Right, 24); }

        /// <summary>
        /// Every paragraph in the row gets KeepNext, and ParagraphProperties is created first where
        /// it is missing. Both header rows of a table pass through here, so they stay on the same
        /// page as the row after them.
        /// </summary>
        static TableRow KeepWithNext(TableRow row)
        {
            foreach (var paragraph in row.Descendants<Paragraph>())
            {
                var properties = paragraph.ParagraphProperties
                    ?? paragraph.PrependChild(new ParagraphProperties());
                if (properties.KeepNext == null) properties.KeepNext = new KeepNext();
            }
            return row;
        }

        /// <summary>
        /// Splits text into right-to-left text and Latin runs. A Latin run becomes a clause
        /// citation (C) only if it has the chapter 9 form and the text before it ends with one of
        /// the four citation words. For example, "بند 9-19-5" gives T("بند ") and C("9-19-5"),
        /// while "L/240" gives L("L/240"). Null is treated as empty and yields one empty text
        /// segment.
        /// </summary>
        internal static Mixed LatinIslands(string text)
        {
            var m = new Mixed();
            int at = 0;
            if (text == null) text = "";
            foreach (Match run in LatinRun.Matches(text))
            {
                m.T(text.Substring(at, run.Index - at));
                // run.Index > 0 means there is some prefix to test. CitationWord is anchored at
                // the end, so the citation word must sit immediately before the number, with only
                // whitespace between them.
                if (Ch9Citation.IsMatch(run.Value) && run.Index > 0 && CitationWord.IsMatch(text.Substring(0, run.Index)))
                    m.C(run.Value);
                else m.L(run.Value);
                at = run.Index + run.Length;
            }
            // Text after the last Latin run is appended as right-to-left text, even when it is
            // empty.
            return m.T(text.Substring(at));
        }

        /// <summary>
        /// The whole run must be "9" followed by one or more "-digits" groups: "9-19-2" matches,
        /// but "10-2-10-2" or "9" alone do not.
        /// </summary>
        static readonly Regex Ch9Citation = new Regex(@"^9(?:-[0-9]+)+$");
        static readonly Regex CitationWord = new Regex(@"(?:بند|جدول|تبصره|رابطه)\s*$");
        /// <summary>
        /// A Latin run starts and ends with an ASCII letter or digit. Inside it may contain . , / =
        /// × _ - and single spaces followed by a letter, digit or "=". So "Ec = 4700" is one run,
        /// while a trailing full stop stays outside. The last alternative catches single-character
        /// runs.
        /// </summary>
        static readonly Regex LatinRun = new Regex(@"[0-9A-Za-z](?:[0-9A-Za-z.,/=×_\-]| (?=[0-9A-Za-z=]))*[0-9A-Za-z]|[0-9A-Za-z]");
        /// <summary>
        /// True when the first character, after any spaces or "(", is in the Arabic-script block
        /// U+0600–U+06FF; ValueLines uses it to decide a paragraph's direction.
        /// </summary>
        static readonly Regex PersianFirst = new Regex(@"^[\s(]*[\u0600-\u06FF]");
        /// <summary>
        /// Two-column key/value table that splits total 34/66. The key cell is filled with the
        /// given shade and the value cell has no fill, with the value's segments rendered by
        /// ValueParas. An empty rows array gives a table with no rows.
        /// </summary>
        static Table Kv((string, Mixed)[] rows, string tint, int total, bool centre)
        {
            var w = WordKit.Twips(total, new[] { 34, 66 });
            var table = WordKit.NewTable(w, true, true, centre, Tiny);
            foreach (var (k, v) in rows)
            {
                var row = WordKit.Row();
                row.Append(WordKit.Cell(w[0], tint, new[] { WordKit.Fa(k, Small, false, "5F6B7A", WordKit.Align.Right) }));
                row.Append(WordKit.Cell(w[1], null, WordKit.ValueParas(v, Small, false, null, WordKit.Align.Right)));
                table.Append(row);
            }
            return table;
        }

        /// <summary>
        /// Eight label/value pairs laid out as two rows: labels in the tinted top row, values in
        /// larger bold left-to-right text beneath them.
        /// </summary>
        static Table Summary(FdvViewModel vm, string brand, string tint)
        {
            var items = new[]
            {
                new[] { "پانل‌ها", vm.PanelCount.ToString(IC) },
                new[] { "بررسی‌شده", vm.CheckedCount.ToString(IC) },
                new[] { "قبول", vm.PassCount.ToString(IC) },
                new[] { "مردود", vm.FailedCount.ToString(IC) },
                new[] { "نیازمند توجه", vm.AttentionCount.ToString(IC) },
                new[] { "بررسی نشد", vm.NotCheckedCount.ToString(IC) },
                new[] { "کمترین فرکانس Hz", vm.MinFrequencyText },
                new[] { "بیشترین نسبت به حد", vm.MaxRatioText },
            };
            // Each column's share is 100 / items.Length in integer division: with eight items that
            // is 12, so the shares passed add up to 96.
            var w = WordKit.Twips(WordKit.ContentTwips, Enumerable.Repeat(100 / items.Length, items.Length).ToArray());
            var table = WordKit.NewTable(w, true, true, false, Tiny);
            var heads = WordKit.Row();
            var values = WordKit.Row();
            for (int i = 0; i < items.Length; i++)
            {
                heads.Append(WordKit.Cell(w[i], tint, new[] { WordKit.Fa(items[i][0], Tiny, false, "5F6B7A", WordKit.Align.Center) }));
                values.Append(WordKit.Cell(w[i], null, new[] { WordKit.Ltr(items[i][1], 22, true, "2F3640", WordKit.Align.Center) }));
            }
            table.Append(heads);
            table.Append(values);
            return table;
        }

        /// <summary>
        /// Panel result table with 13 column shares that add up to 100. BodyRow indexes w by cell
        /// position, so a row from PanelCells must not have more cells than there are widths.
        /// </summary>
        static Table Rows(FdvViewModel vm, string brand)
        {
            var items = FdvTableText.PanelItems;
            var w = WordKit.Twips(WordKit.ContentTwips, new[] { 8, 6, 11, 6, 8, 6, 6, 6, 6, 6, 6, 7, 18 });
            var table = WordKit.NewTable(w, true, true, false, Tiny);
            AppendHead(table, items, w, brand);
            foreach (var r in vm.Rows)
                table.Append(BodyRow(items, FdvTableText.PanelCells(r), w,
                                     r.VerdictKind));
            return table;
        }

        static Table BeamRows(FdvViewModel vm, string brand)
        {
            var items = FdvTableText.BeamItems(false);
            // Beam result table with 14 shares that add up to 100, built the same way as the panel
            // table with the beam column layout.
            var w = WordKit.Twips(WordKit.ContentTwips, new[] { 5, 6, 12, 8, 5, 5, 5, 5, 5, 5, 5, 7, 7, 20 });
            var table = WordKit.NewTable(w, true, true, false, Tiny);
            AppendHead(table, items, w, brand);
            foreach (var r in vm.BeamRows)
                table.Append(BodyRow(items, FdvTableText.BeamCells(r, false), w,
                                     r.VerdictKind));
            return table;
        }

        /// <summary>سربرگ گروه و عنوان ستون‌ها، از همان الگوی جدول روی صفحه.</summary>
        static void AppendHead(Table t, IReadOnlyList<FdvTableText.Item> items, int[] w, string brand)
        {
            var titleRow = WordKit.Row(repeatHeader: true);
            var groupRow = WordKit.Row(repeatHeader: true);
            int at = 0;
            foreach (var item in items)
            {
                if (!item.IsGroup)
                {
                    titleRow.Append(Merge(HeadCell(w[at], item.Cols[0], brand), true));
                    // The continuing half of the vertical merge still needs a paragraph; it
                    // carries empty text on the same fill.
                    groupRow.Append(Merge(WordKit.Cell(w[at], brand, new[] { WordKit.Fa("", Tiny, bold: false, color: null, gap: 60) }), false));
                    at++; continue;
                }
                int n = item.Cols.Count;
                titleRow.Append(SpanCells(WordKit.Cell(w.Skip(at).Take(n).Sum(), brand, new[] { WordKit.Fa(item.Title, Tiny, bold: true, color: "FFFFFF", WordKit.Align.Center) }), n));
                foreach (var c in item.Cols) groupRow.Append(HeadCell(w[at++], c, brand));
            }
            t.Append(KeepWithNext(titleRow));
            t.Append(KeepWithNext(groupRow));
        }

        /// <summary>
        /// Column head in Latin or right-to-left form depending on col.Latin, plus a second
        /// left-to-right paragraph for the unit only when the unit text is non-empty.
        /// </summary>
        static TableCell HeadCell(int width, FdvTableText.Col col, string brand)
        {
            var runs = new List<DocumentFormat.OpenXml.OpenXmlElement>
            {
                col.Latin ? WordKit.Ltr(col.Head, Tiny, true, "FFFFFF", WordKit.Align.Center)
                          : WordKit.Fa(col.Head, Tiny, true, "FFFFFF", WordKit.Align.Center),
            };
            if (col.Unit.Length > 0) runs.Add(WordKit.Ltr(col.Unit, Tiny, false, "FFFFFF", WordKit.Align.Center));
            return WordKit.Cell(width, brand, runs);
        }

        /// <summary>
        /// A row is filled only for "fail" and "attention"; the ink set by kind colours only the
        /// last (status) cell. Cell i takes the width w[i] and the leaf column cols[i], so the cell
        /// list must line up with the leaf columns. Among the other cells, right-to-left ones use
        /// Persian text. Latin ones are centred, and the two limit columns get a muted ink.
        /// </summary>
        static TableRow BodyRow(IReadOnlyList<FdvTableText.Item> items, IReadOnlyList<(string, bool)> cells, int[] w, string kind)
        {
            var fill = kind == "fail" ? "FBE2E2" : kind == "attention" ? "FFF4D6" : null;
            var ink = kind == "fail" ? "B11616" : kind == "pass" ? "1E7A33" : kind == "attention" ? "8A6100" : "5F6B7A";
            var cols = FdvTableText.Leaves(items).ToList();
            var row = WordKit.Row();
            for (int i = 0; i < cells.Count; i++)
            {
                var (text, rtl) = cells[i];
                // وضعیت همیشه در آخر ستون می‌آید، از هر پشتهٔ گروهی که باشد
                DocumentFormat.OpenXml.OpenXmlElement el = i == cells.Count - 1
                    ? WordKit.SegPara(LatinIslands(text), Tiny, bold: kind != "notChecked", color: ink,
                                      WordKit.Align.Right, gap: 0)
                    : rtl ? WordKit.Fa(text, Tiny, false, "2F3640", WordKit.Align.Right, 0)
                    : (cols[i].Head == "حد مجاز" || cols[i].Head == "حداقل فرکانس")
                        ? WordKit.Ltr(text, Tiny, false, "5F6B7A", WordKit.Align.Center)
                        : WordKit.Ltr(text, Tiny, false, null, WordKit.Align.Center);
                row.Append(WordKit.Cell(w[i], fill, new[] { el }));
            }
            return row;
        }

        /// <summary>
        /// Inserts the vertical merge right after the cell width inside the cell's properties,
        /// which keeps the Open XML element order. The cell must already have TableCellProperties
        /// with a TableCellWidth child.
        /// </summary>
        static TableCell Merge(TableCell c, bool restart)
        {
            var p = c.GetFirstChild<TableCellProperties>();
            p.InsertAfter(new VerticalMerge { Val = restart ? MergedCellValues.Restart : MergedCellValues.Continue },
                          p.GetFirstChild<TableCellWidth>());
            return c;
        }

        /// <summary>
        /// GridSpan also goes directly after the width, where the schema expects it, so the cell
        /// covers n grid columns.
        /// </summary>
        static TableCell SpanCells(TableCell c, int n)
        {
            var p = c.GetFirstChild<TableCellProperties>();
            p.InsertAfter(new GridSpan { Val = n }, p.GetFirstChild<TableCellWidth>());
            return c;
        }

        /// <summary>
        /// One calculation block for a group of beams with identical numbers, described by bb.Row.
        /// It writes a heading band, a verdict band, an optional list of same-numbered beams and
        /// the deflected-shape picture. Then comes a three-column step/value/clause table built
        /// from (key, value, clause) triples. Any verdict kind other than fail or attention gets
        /// the pass colours.
        /// </summary>
        static void BeamBlock(MainDocumentPart main, Body body, FdvViewModel vm, BeamBlock bb,
                              string brand, string tint, ref uint pic)
        {
            var b = bb.Row; var map = b.Mapping; var beam = map.Beam; var input = map.Input; var r = b.Result; var comp = map.Composite;
            var (fill, ink) = b.VerdictKind == "fail" ? ("FBE2E2", "B11616") : b.VerdictKind == "attention" ? ("FFF4D6", "8A6100") : ("E2F0E2", "1E7A33");
            body.Append(WordKit.Band(WordKit.SegRuns(new Mixed().T("تیر ").L(b.Name).T(" ؛ ").L(b.Section)
                .T(" ؛ " + b.Kind), 22, true, "FFFFFF"), brand, WordKit.ContentTwips, WordKit.Align.Right, 40));
            body.Append(WordKit.Band(WordKit.MixedRuns(b.Verdict, Small, true, ink), fill, WordKit.ContentTwips, WordKit.Align.Right, 24));
            // When more than one beam shares these numbers, up to 24 names are listed, and an
            // ellipsis is added if there are more.
            if (bb.Same.Count > 1) body.Append(WordKit.SegPara(new Mixed().T("همین اعداد برای ").L(bb.Same.Count.ToString(IC)).T(" تیر: ").L(string.Join(", ", bb.Same.Take(24).Select(z => z.Name)) + (bb.Same.Count > 24 ? " …" : "")), Tiny, color: "5F6B7A", gap: Body));
            body.Append(WordKit.Gap(4));
            body.Append(WordKit.Para(new[] { WordKit.Picture(main, FdvReportSvg.BeamShapePng(b, 520, 170), 520, 170, "beam-" + (++pic), pic) }, true, WordKit.Align.Center, 0, true));
            body.Append(WordKit.Fa("تیر و خیز کل آن در طول دهانه (مقیاس قائم بزرگ‌نمایی شده)", Tiny, false, "5F6B7A", WordKit.Align.Center, 40));
            var rows = new List<(string k, Mixed v, Mixed extra)>();
            // I33 is divided by 1e6 to print in ×10⁶ mm⁴, so 8.69e7 prints as "86.90"; area and
            // depth are rounded to whole millimetres.
            rows.Add(("مقطع فولادی", new Mixed().L("A = " + beam.AreaMm2.ToString("0", IC) + " mm², I = " + (beam.I33 / 1e6).ToString("0.00", IC) +
                                          " ×10⁶ mm⁴, d = " + beam.DepthMm.ToString("0", IC) + " mm").T(" (مقطع مدل)"), null));
            rows.Add(("مدول فولاد", new Mixed().L("Es = 200000 MPa").T(" (در مدل ").L(beam.ModelEMpa.ToString("0", IC) + " MPa").T("، فقط برای مقایسه)"), Cl.S10Es));
            string support = beam.Cantilever ? "طره، ریشه در گره " + (beam.RootAtStart ? "I" : "J") : (beam.ReleasedI && beam.ReleasedJ ? "دو سر مفصل" : "پیوسته یا در قاب خمشی");
            rows.Add(("دهانه و تکیه‌گاه", new Mixed().L("L = " + beam.LengthMm.ToString("0", IC) + " mm").T(" (" + support + ")"), null));
            rows.Add(("لنگر بیشینه هر دسته بار از تحلیل", new Mixed().L("D " + MaxMoment(beam.Dead) + ", SD " + MaxMoment(beam.SuperDead) + ", L " + MaxMoment(beam.Live) + ", S " + MaxMoment(beam.Snow)), null));
            // The slab, transformed-section, equivalent-inertia and shoring rows appear only when
            // the input is composite and composite data exists. The construction-load row is added
            // only for unshored beams.
            if (input.Composite && comp != null)
            {
                rows.Add(("دال و عرض مؤثر", new Mixed().L("tc = " + comp.Tc.ToString("0", IC) + " mm" + (comp.Gap > 0 ? ", hr = " + comp.Gap.ToString("0", IC) + " mm" : "") + ", be = " + comp.BeLeft.ToString("0", IC) + " + " + comp.BeRight.ToString("0", IC) + " = " + comp.Be.ToString("0", IC) + " mm").T(" (" + (comp.RibsPerpendicular ? "کنگره‌ها عمود بر تیر" : "کنگره‌ها موازی تیر") + (comp.Gap > 0 ? "؛ بتن داخل کنگره‌ها شمرده نمی‌شود" : "") + ")"), new Mixed().Add(Cl.S10Width).T("؛ ").Add(Cl.S10Deck)));
                rows.Add(("مقطع تبدیل‌یافته", new Mixed().L("f′c = " + comp.FcMpa.ToString("0.#", IC) + " MPa, Ec = " + comp.Ec.ToString("0", IC) + " MPa, n = " + comp.N.ToString("0.00", IC) +
                                              ", I_pos = " + (comp.IPos / 1e6).ToString("0.0", IC) + " ×10⁶ mm⁴"), new Mixed().Add(Cl.S10Transformed).T("؛ ").Add(Cl.EcFor(comp.EcRule))));
                // A simple beam uses α = 1.0 and β = 0, and any other beam uses 0.6 and 0.4, the
                // coefficients in the method note's I_eq = 0.75 (α I_pos + β I_neg).
                rows.Add(("لختی معادل", new Mixed().L("α = " + (comp.Simple ? "1.0" : "0.6") + ", β = " + (comp.Simple ? "0" : "0.4") + ", I_eq = " + (comp.IEq / 1e6).ToString("0.0", IC) + " ×10⁶ mm⁴"), Cl.S10Ieq));
                rows.Add(("شمع‌بندی", new Mixed().T(input.Shored ? "با شمع: همه بارها روی " : "بدون شمع: مرحله 1 روی مقطع فولادی، مراحل 2 و 3 روی ").L("I_eq"), null));
                if (!input.Shored) rows.Add(("بار حین ساخت", input.ConstructionFactor.HasValue ? new Mixed().L("q_c / q_D = " + input.ConstructionFactor.Value.ToString("0.000", IC) + " (q_D = " + comp.QDeadAreaKPa.ToString("0.00", IC) + " kPa), Δc = " + r.DeltaConstruction.ToString("0.00", IC) + " mm") : new Mixed().T("تعیین نشده"), Cl.S6Construction));
            }
            // The shear-deformation row appears only when the result includes shear, and for
            // composite beams it notes that the shear area is the steel web.
            if (r.ShearIncluded) rows.Add(("تغییرشکل برشی", new Mixed().L("As2 = " + input.ShearAreaMm2.ToString("0", IC) + " mm², G = " + r.ShearModulusMpa.ToString("0", IC) + " MPa, Δ shear = " + r.TotalShearMm.ToString("0.00", IC) + " mm").T(" (" + (input.Composite ? "جان تیر فولادی؛ " : "") + "سهم برش در خیز کل)"), Cl.S10ShearModulus));
            foreach (string note in map.Notes) rows.Add(("یادداشت", LatinIslands(note), null));
            rows.Add(("خیز هر دسته بار", new Mixed().L("Δ(D) = " + r.DeltaDead.ToString("0.00", IC) + ", Δ(SD) = " + r.DeltaSuperDead.ToString("0.00", IC) + ", Δ(L) = " + r.DeltaLive.ToString("0.00", IC) + ", Δ(S) = " + r.DeltaSnow.ToString("0.00", IC) + " mm"), null));
            // One row per steel check. The label falls back to stage 3 (live) for any check not
            // named before it. A not-applicable check prints "—" for its deflection. The limit
            // shows "x 2" when LimitFactor > 1, and the sub-span length when SubSpan > 0. Any
            // status other than Pass or Fail reads as construction load not determined.
            foreach (var row in r.Rows)
                rows.Add((row.Check == Engine.SteelCheck.Total ? "خیز مرده و زنده" : row.Check == Engine.SteelCheck.LiveImmediate ? "خیز آنی بار زنده" : row.Check == Engine.SteelCheck.Phase1 ? "مرحله 1" : row.Check == Engine.SteelCheck.PhasesSummed ? "جمع مراحل 1، 2 و 3" : "مرحله 3 (زنده)",
                    new Mixed().L((row.Status == Engine.SteelRowStatus.NotApplicable ? "—" : row.Deflection.ToString("0.00", IC)) + " / " + row.Limit.ToString("0.00", IC) + " mm (L/" + row.Divisor.ToString("0", IC) + (r.LimitFactor > 1 ? " x 2" : "") + (row.SubSpan > 0 ? ", L = " + row.SpanMm.ToString("0", IC) + " mm" : "") + ")")
                        .T(row.Status == Engine.SteelRowStatus.Pass ? " قبول" : row.Status == Engine.SteelRowStatus.Fail ? " مردود" : " بار حین ساخت تعیین نشده"), r.LimitFactor > 1 ? new Mixed().Add(Cl.S10Limits).T("؛ ").Add(Cl.S10Cantilever) : Cl.S10Limits));
            // The status prints as pass, fail or, for any other value, outside the clause's range.
            // The comparison line with all loads on I_eq appears only when DeltaIsAllOnIeq has a
            // value, and its frequency falls back to 0 when missing.
            if (r.FrequencyStatus != Engine.FrequencyStatus.NotApplicable)
                rows.Add(("ارتعاش", new Mixed().L("Δis = " + r.DeltaIs.ToString("0.00", IC) + " mm, f = " + r.Frequency.ToString("0.00", IC) + " Hz, f_min = " + r.FrequencyMinimum.ToString("0.0", IC) + " Hz")
                    .T(r.FrequencyStatus == Engine.FrequencyStatus.Pass ? " قبول" : r.FrequencyStatus == Engine.FrequencyStatus.Fail ? " مردود" : " خارج از دامنه بند")
                    .T(r.DeltaIsAllOnIeq.HasValue ? "\nبا همه بارها روی I_eq برای مقایسه: " : "").L(r.DeltaIsAllOnIeq.HasValue ? "Δis = " + r.DeltaIsAllOnIeq.Value.ToString("0.00", IC) + " mm, f = " + r.FrequencyAllOnIeq.GetValueOrDefault().ToString("0.00", IC) + " Hz" : ""), Cl.S10Vibration));
            else rows.Add(("ارتعاش", new Mixed().T("بررسی نشد: کاربری تعیین نشده"), Cl.S10Vibration));
            rows.Add(("خزش و جمع‌شدگی", new Mixed().T("یادآوری: آیین‌نامه روشی چاپ نمی‌کند؛ در این محاسبه وارد نشده است."), Cl.S10Creep));
            // Same 19/55/26 layout as the panel block; the header row repeats on every page the
            // table spans.
            var w = WordKit.Twips(WordKit.ContentTwips, new[] { 19, 55, 26 });
            var table = WordKit.NewTable(w, true, true, false, Tiny);
            var hr = WordKit.Row(repeatHeader: true);
            foreach (var (h, i2) in new[] { ("گام", 0), ("مقدار", 1), ("ضابطه", 2) }) hr.Append(WordKit.Cell(w[i2], brand, new[] { WordKit.Fa(h, Tiny, true, "FFFFFF", WordKit.Align.Center) }));
            table.Append(hr);
            foreach (var (k, v, extra) in rows)
            {
                var row = WordKit.Row();
                // Key and clause paragraphs get tight line spacing here, while ValueLines tightens
                // the value paragraphs itself.
                row.Append(WordKit.Cell(w[0], tint, new[] { Tight(WordKit.Fa(k, Tiny, color: "2F3640")) }));
                row.Append(WordKit.Cell(w[1], null, ValueLines(v, Tiny)));
                row.Append(WordKit.Cell(w[2], null, new[] { Tight(extra == null ? WordKit.Fa("", Tiny) : WordKit.SegPara(extra, Tiny, color: "5F6B7A")) }));
                table.Append(row);
            }
            body.Append(table);
        }

        /// <summary>
        /// One calculation block for a panel row: heading, verdict, a row of figures, then the
        /// step/value/clause table. The section lookup by name may find nothing, and then no
        /// section sketch is drawn. Rows depending on the mapping, the panel or a joist line appear
        /// only when these exist.
        /// </summary>
        static void Block(MainDocumentPart main, Body body, FdvViewModel vm,
                          FdvRow r, string brand, string tint, ref uint pic)
        {
            var input = r.Input; var res = r.Result; var panel = r.Panel; var m = r.Mapping;
            var prop = vm.Properties.FirstOrDefault(p => p.Name == r.Property);
            // سربرگ هر پانل، رنگ همان وضعیت در جدول روی صفحه.
            var (fill, ink) = r.VerdictKind == "fail" ? ("FBE2E2", "B11616")
                            : r.VerdictKind == "attention" ? ("FFF4D6", "8A6100")
                            : ("E2F0E2", "1E7A33");
            // نام پانل و مقطع، روشن روی سربرگ تیره، هم‌پایهٔ متن انگلیسی دیگر سربرگ‌ها
            body.Append(WordKit.Band(WordKit.SegRuns(new Mixed().T("پانل ").L(r.Name)
                .T(" ؛ مقطع ").L(r.Property), 22, true, "FFFFFF"), brand, WordKit.ContentTwips, WordKit.Align.Right, 40));
            // حکم پیش از اشکال می‌آید: خواندن گزارش با تصویر، از وسط شروع نمی‌شود
            body.Append(WordKit.Band(res.FrequencyGovernedBy == null ? WordKit.MixedRuns(r.Verdict, Small, true, ink)
                                     : WordKit.SegRuns(LatinIslands(r.Verdict), Small, true, ink), fill,
                                     WordKit.ContentTwips, WordKit.Align.Right, 24));
            body.Append(WordKit.Gap(4));

            var figs = new List<(byte[] png, string cap)>();
            // Up to three figures: the bay plan (only with at least three corners), the section
            // sketch (only when the section was found), and the chart with this panel marked (only
            // when a chart point has this panel's name).
            if (panel != null && panel.CornersX.Count >= 3)
                figs.Add((FdvReportSvg.BayPng(panel, 250, 210), "دهانه در پلان و تیرهای تکیه‌گاهی"));
            if (prop != null)
            {
                // A slab section is drawn as a strip; rib spacing is passed only for joists, and
                // it is 0 when the panel is null.
                var sk = new Ui.SketchModel { Bf = input.Section.FlangeWidth, Tf = input.Section.FlangeThickness, Bw = input.Section.WebWidth, H = input.Section.Height, D = input.DBottomFromTop, As = input.AsBottom, IsStrip = !prop.IsJoist };
                figs.Add((FdvReportSvg.SectionPng(sk, prop.IsJoist ? (panel?.RibSpacing ?? 0) : 0, 230, 210),
                          prop.IsJoist ? "مقطع تیرچه" : "نوار یک متری دال"));
            }
            var pt = vm.ChartPoints.FirstOrDefault(p => p.Label == r.Name);
            if (pt != null) figs.Add((FdvReportSvg.ChartPng(vm.ChartPoints, 270, 210, pt), "این پانل روی منحنی فرکانس"));
            if (figs.Count > 0)
            {
                // Each figure gets 100 / count percent of the width: 100, 50 or 33. Figures are
                // placed smaller (131 × 110 instead of 179 × 150) when the panel is on a joist
                // line.
                var fw = WordKit.Twips(WordKit.ContentTwips, Enumerable.Repeat(100 / figs.Count, figs.Count).ToArray());
                var t = WordKit.NewTable(fw, bordered: false, rtl: true, center: false, padTwips: Tiny);
                var cr = WordKit.Row();
                for (int i = 0; i < figs.Count; i++)
                    cr.Append(WordKit.Cell(fw[i], null, new DocumentFormat.OpenXml.OpenXmlElement[] {
                        WordKit.Para(new[] { (input.Line == null
                            ? WordKit.Picture(main, figs[i].png, 179, 150, "fig-" + (++pic), pic)
                            : WordKit.Picture(main, figs[i].png, 131, 110, "fig-" + (++pic), pic)) }, true, WordKit.Align.Center, 0),
                        WordKit.Fa(figs[i].cap, Tiny, false, "5F6B7A", WordKit.Align.Center) }));
                t.Append(cr);
                body.Append(t);
                body.Append(WordKit.Gap(4));
            }
            var rows = new List<(string k, Mixed v, Mixed r)>();
            if (m != null && panel != null)
            {
                // Each model load is multiplied by 1000 to show kPa, so 0.0025 prints as "2.50".
                // Each load ends with a newline segment, which ValueLines turns into a line break.
                // The final newline leaves an empty piece that adds no runs, so no blank paragraph
                // follows.
                var ld = new Mixed(); foreach (var ll in panel.Loads) ld.L(ll.Pattern + " " + (ll.Value * 1000).ToString("0.00", IC) + " kPa").T(" (" + LoadKind(ll.PatternType) + ")").T("\n");
                rows.Add(("بارهای سطحی مدل", ld, Cl.Service));
                // Self-weight is turned from a line load back into an area load by dividing by the
                // width and multiplying by 1000 for kPa.
                rows.Add(("وزن خود سقف", new Mixed().L(((m.SelfWeightLine / m.Width * 1000).ToString("0.00", IC)) + " kPa"), new Mixed().T(FdvReport.OwnWeightSource(panel, prop))));
            }
            // The width prints as 0 when there is no mapping.
            rows.Add(("بار گسترده خطی", new Mixed().L("wD = " + input.WDead.ToString("0.000", IC) + " N/mm, wL = " + input.WLive.ToString("0.000", IC) + " N/mm, b = " + (m?.Width ?? 0).ToString("0", IC) + " mm"), null));
            rows.Add(("مدول الاستیسیته", new Mixed().L("f′c = " + input.FcMpa.ToString("0.#", IC) + " MPa, Ec = " + res.Ec.ToString("0", IC) + " MPa, n = " + res.N.ToString("0.00", IC) +
                                          (input.EcRule == Engine.EcRule.ByWeight
                                              ? ", wc = " + input.UnitWeightKgM3.ToString("0", IC) + " kg/m³" : "")), Cl.EcFor(input.EcRule)));
            rows.Add(("مدول گسیختگی", new Mixed().L("fr = " + res.Fr.ToString("0.000", IC) + " MPa"), Cl.Fr));
            rows.Add(("مقطع و عرض مؤثر بال", new Mixed().L("bf = " + input.Section.FlangeWidth.ToString("0", IC) + ", tf = " + input.Section.FlangeThickness.ToString("0", IC) +
                                                  ", bw = " + input.Section.WebWidth.ToString("0", IC) + ", h = " + input.Section.Height.ToString("0", IC) + " mm")
                .T(panel != null && panel.JoistFromEngineer ? "\n" + FdvReport.JoistSource(panel) : ""), Cl.Flange));
            var line = input.Line;
            // Null-propagation prints 0 for Icr when there is no cracked sagging result, and the
            // same holds for the hogging value below.
            var ie = new Mixed().L("Ig = " + (res.Ig / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Mcr = " +
                                   (res.McrSagging / 1e6).ToString("0.00", IC) + " kN·m, Icr = " + (res.CrackedSagging?.Icr / 1e6 ?? 0).ToString("0.00", IC) + " ×10⁶ mm⁴");
            // Hogging-side reinforcement, cracking moment and inertia are shown only for panels on
            // a joist line.
            if (line != null) ie.T("\n").L("As′ = " + input.AsTopSupport.ToString("0.#", IC) + " mm², d′ = " +
                                   input.DTopFromTop.ToString("0.#", IC) + " mm, Mcr− = " + (res.McrHogging / 1e6).ToString("0.00", IC) + " kN·m, Icr− = " +
                                   (res.CrackedHogging?.Icr / 1e6 ?? 0).ToString("0.00", IC) + " ×10⁶ mm⁴");
            rows.Add((line == null ? "لختی و لنگر ترک‌خوردگی" : "لختی و لنگر ترک‌خوردگی، وسط دهانه و روی تکیه‌گاه", ie, Cl.Ie));
            if (line != null)
            {
                var lp = new Mixed().T("پانل‌ها به ترتیب ");
                var idList = r.LinePanels ?? Array.Empty<string>();
                for (int i = 0; i < idList.Count; i++) { if (i > 0) lp.T("، "); lp.L(idList[i]); }
                // Spans are converted from mm to m with two decimals, so 4250 prints as "4.25".
                // The span index is shown 1-based: Index 0 of 3 reads "1 of 3".
                lp.T("\nدهانه‌ها ").L(string.Join(" | ", line.Spans.Select(l => (l / 1000).ToString("0.00", IC))) + " m").T("؛ این پانل دهانه ").L((line.Index + 1).ToString(IC)).T(" از ").L(line.Count.ToString(IC)).T("\nبار مرده روی همه دهانه‌ها؛ بار زنده روی این دهانه و یک در میان: دهانه ");
                // Spans carrying live load are those where CarriesLive is true; they are listed
                // 1-based and separated by commas.
                var liveSpans = Enumerable.Range(0, line.Count).Where(line.CarriesLive).ToList();
                for (int i = 0; i < liveSpans.Count; i++) { if (i > 0) lp.T("، "); lp.L((liveSpans[i] + 1).ToString(IC)); }
                rows.Add(("خط تیرچه و چیدمان بار زنده", lp, new Mixed().Add(Cl.Elastic).T("؛ ").Add(Cl.LivePattern)));
            }
            // One row each for the D, D + ψL and D + L levels. A simple span shows the midspan
            // moment and member Ie. A joist line shows the hogging moments at both ends and the
            // sagging moment, and Ie at left, mid and right leading to the member value.
            foreach (var (tag, lvl) in new[] { ("D", res.Dead), ("D + ψL", res.Sustained), ("D + L", res.Total) })
                rows.Add(("تراز بار " + tag, line == null
                    ? new Mixed().L("w = " + lvl.W.ToString("0.000", IC) + " N/mm, Ma = " +
                        (lvl.Moments.Mid / 1e6).ToString("0.00", IC) + " kN·m, Ie = " + (lvl.IeMember / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δ = " + lvl.Deflection.ToString("0.00", IC) + " mm")
                    : new Mixed().L("w = " + lvl.W.ToString("0.000", IC) + " N/mm, M− = " + (lvl.Moments.HogLeft / 1e6).ToString("0.00", IC) + " | " + (lvl.Moments.HogRight / 1e6).ToString("0.00", IC) + " kN·m, M+ = " + (lvl.Moments.Mid / 1e6).ToString("0.00", IC) + " kN·m")
                        .T("\n").L("Ie = " + (lvl.IeLeft / 1e6).ToString("0.00", IC) + " | " + (lvl.IeMid / 1e6).ToString("0.00", IC) + " | " + (lvl.IeRight / 1e6).ToString("0.00", IC) + " → " + (lvl.IeMember / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δ = " + lvl.Deflection.ToString("0.00", IC) + " mm"), null));
            rows.Add(("خیز آنی بار زنده و پس از اتصال", new Mixed().L("Δlive = " + res.DeltaLive.ToString("0.00", IC) + " mm, λΔ = " + res.LambdaDelta.ToString("0.00", IC) +
                                                              ", Δafter = " + res.DeltaAfterAttachment.ToString("0.00", IC) + " mm"), Cl.LongTerm));
            // One row per deflection limit, numbered by its row value, with the divisor from
            // DeflectionLimits. Any status other than Pass prints as fail. The ordinary-building
            // clause is added when that shortcut is used.
            foreach (var row in res.Rows)
                rows.Add(("حد خیز ردیف " + ((int)row.Row).ToString(IC), new Mixed().L(row.Deflection.ToString("0.00", IC) + " / " + row.Limit.ToString("0.00", IC) + " mm (l/" + Engine.DeflectionLimits.Divisor(row.Row).ToString("0", IC) + ")")
                    .T(row.Status == Engine.RowStatus.Pass ? " قبول" : " مردود"), input.OrdinaryBuildingShortcut ? new Mixed().Add(Cl.Limits).T("؛ ").Add(Cl.Ordinary) : Cl.Limits));
            rows.Add(("روش جایگزین خیز آنی (اطلاعاتی)", new Mixed().L("I = " + (res.IShortcut / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δlive = " + res.DeltaLiveShortcut.ToString("0.00", IC) + " mm"), Cl.Shortcut));
            // Three vibration texts. A simple span shows its own values. A line panel governed by
            // another panel shows its own span frequency, then the governing panel and the line
            // frequency. A line panel that is itself the governing one says its frequency is the
            // line minimum.
            if (res.FrequencyStatus != Engine.FrequencyStatus.NotApplicable)
                rows.Add(("ارتعاش", (line == null
                    ? new Mixed().L("Ec,dyn = " + res.EcDynamic.ToString("0", IC) + " MPa, Ie = " + (res.IeVibration / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δis = " + res.DeltaIs.ToString("0.00", IC) + " mm, f = " + res.Frequency.ToString("0.00", IC) + " Hz, f_min = " + res.FrequencyMinimum.ToString("0.0", IC) + " Hz")
                    : res.FrequencyGovernedBy != null
                        ? new Mixed().L("Ec,dyn = " + res.EcDynamic.ToString("0", IC) + " MPa, Ie = " + (res.IeVibration / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δis = " + res.DeltaIs.ToString("0.00", IC) + " mm, f_span = " + res.FrequencyOwn.ToString("0.00", IC) + " Hz").T(" (دهانه ساده)\nفرکانس خط تیرچه از پانل ").L(res.FrequencyGovernedBy)
                          .T("\n").L("f = " + res.Frequency.ToString("0.00", IC) + " Hz, f_min = " + res.FrequencyMinimum.ToString("0.0", IC) + " Hz")
                        : new Mixed().L("Ec,dyn = " + res.EcDynamic.ToString("0", IC) + " MPa, Ie = " + (res.IeVibration / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δis = " + res.DeltaIs.ToString("0.00", IC) + " mm, f = " + res.FrequencyOwn.ToString("0.00", IC) + " Hz").T(" (دهانه ساده)\nاین کمترین فرکانس پانل‌های خط تیرچه است؛ ").L("f_min = " + res.FrequencyMinimum.ToString("0.0", IC) + " Hz"))
                      .T(res.FrequencyStatus == Engine.FrequencyStatus.Pass ? " قبول" : res.FrequencyStatus == Engine.FrequencyStatus.Fail ? " مردود" : " خارج از محدوده کاربرد بند"), Cl.Vibration));
            else rows.Add(("ارتعاش", new Mixed().T("بررسی نشد: کاربری تعیین نشده"), Cl.Vibration));
            // Joist members cite the joist clauses for minimum thickness and minimum steel, and
            // every other member cites the slab clauses.
            var isJoist = input.MemberRow == Engine.ShortcutMemberRow.Joist;
            rows.Add(("حداقل ضخامت", new Mixed().L("h_min = " + res.HMin.ToString("0", IC) + " mm, h = " + input.Section.Height.ToString("0", IC) + " mm")
                                                 .T(res.HMinMet ? "" : " (کمتر از حداقل: محاسبه خیز لازم است)"), isJoist ? Cl.HminJoist : Cl.HminSlab));
            rows.Add(("حداقل آرماتور کششی", new Mixed().L("As,min = " + res.AsMin.ToString("0", IC) + " mm², As = " + input.AsBottom.ToString("0.#", IC) + " mm²")
                                                        .T(res.BelowMinimumSteel ? " کمتر از حداقل" : ""), isJoist ? Cl.AsMinJoist : Cl.AsMinSlab));
            var w = WordKit.Twips(WordKit.ContentTwips, new[] { 19, 55, 26 });
            var table = WordKit.NewTable(w, true, true, false, Tiny);
            var hr = WordKit.Row(repeatHeader: true);
            foreach (var (h, i) in new[] { ("گام", 0), ("مقدار", 1), ("ضابطه", 2) }) hr.Append(WordKit.Cell(w[i], brand, new[] { WordKit.Fa(h, Tiny, true, "FFFFFF", WordKit.Align.Center) }));
            table.Append(hr);
            foreach (var (k, v, extra) in rows)
            {
                var row = WordKit.Row();
                row.Append(WordKit.Cell(w[0], tint, new[] { Tight(WordKit.Fa(k, Tiny, color: "2F3640")) }));
                row.Append(WordKit.Cell(w[1], null, ValueLines(v, Tiny)));
                row.Append(WordKit.Cell(w[2], null, new[] { Tight(extra == null ? WordKit.Fa("", Tiny) : WordKit.SegPara(extra, Tiny, color: "5F6B7A")) }));
                table.Append(row);
            }
            body.Append(table);
        }

        /// <summary>بیشترین قدرمطلق لنگر نمودار، به kN·m.</summary>
        static string MaxMoment(Engine.MomentDiagram d)
        {
            // Returns "—" for a missing diagram. Otherwise it takes the largest absolute moment
            // divided by 1e6, so values of 80e6 and -125e6 give "125.00 kN·m". M must not be
            // empty, since Max throws on an empty sequence.
            return d == null ? "—" : (d.M.Select(x => Math.Abs(x)).Max() / 1e6).ToString("0.00", IC) + " kN·m";
        }

        /// <summary>نوع الگوی بار مدل: مرده و مرده اضافی؛ زنده، زنده کاهش‌پذیر و زنده بام؛ بقیه به کار نمی‌روند.</summary>
        static string LoadKind(int type)
        {
            // Dead and superimposed dead map to dead, and live, reducible live and roof live map
            // to live; every other pattern type is marked as not used.
            switch (type) { case Engine.PanelLoadPattern.Dead: case Engine.PanelLoadPattern.SuperDead: return "مرده"; case Engine.PanelLoadPattern.Live: case Engine.PanelLoadPattern.ReduceLive: case Engine.PanelLoadPattern.RoofLive: return "زنده"; default: return "استفاده نشده"; }
        }

        static IEnumerable<DocumentFormat.OpenXml.Wordprocessing.Paragraph> ValueLines(Mixed m, int halfPt)
        {
            var runs = new List<OpenXmlElement>();
            bool rtl = false;
            foreach (var s in m)
            {
                if (s.Kind == SegKind.Clause) { runs.Add(WordKit.ClauseRun(s.Value, halfPt)); continue; }
                if (s.Kind != SegKind.Rtl) { runs.Add(WordKit.LtrRun(s.Value, halfPt)); continue; }
                var lines = s.Value.Split(new[] { '\n' });
                for (int i = 0; i < lines.Length; i++)
                {
                    // At each newline the paragraph built so far is emitted, if it has runs, and
                    // the direction resets. Consecutive newlines therefore add no blank
                    // paragraphs.
                    if (i > 0) { if (runs.Count > 0) yield return Tight(WordKit.Para(runs, rtl: rtl)); runs = new List<OpenXmlElement>(); rtl = false; }
                    string t = lines[i];
                    // Direction is decided only when the paragraph has no runs yet, so Persian
                    // text that follows a Latin value stays inside a left-to-right paragraph.
                    if (runs.Count == 0 && PersianFirst.IsMatch(t)) rtl = true;
                    if (rtl) { if (t.Length > 0) runs.AddRange(WordKit.SegRuns(new Mixed().T(t), halfPt)); continue; }
                    int a = 0, b = t.Length;
                    while (a < b && (t[a] == ' ' || t[a] == '(')) a++;
                    while (b > a && (t[b - 1] == ' ' || t[b - 1] == ')' || t[b - 1] == '.')) b--;
                    if (a > 0) runs.Add(WordKit.LtrRun(t.Substring(0, a), halfPt));
                    if (b > a) runs.Add(WordKit.FaRun(t.Substring(a, b - a), halfPt));
                    if (b < t.Length) runs.Add(WordKit.LtrRun(t.Substring(b), halfPt));
                }
            }
            // Emits whatever runs remain after the last segment; a Mixed with no segments yields
            // no paragraph.
            if (runs.Count > 0) yield return Tight(WordKit.Para(runs, rtl: rtl));
        }

        /// <summary>
        /// Sets an exact line height of 230 twentieths of a point (11.5 pt). The paragraph must
        /// already carry ParagraphProperties with SpacingBetweenLines, as the WordKit paragraphs
        /// passed here do.
        /// </summary>
        static DocumentFormat.OpenXml.Wordprocessing.Paragraph Tight(DocumentFormat.OpenXml.Wordprocessing.Paragraph p)
        {
            var sp = p.ParagraphProperties.GetFirstChild<SpacingBetweenLines>();
            sp.Line = "230";
            sp.LineRule = LineSpacingRuleValues.Exact;
            return p;
        }
    }
}
