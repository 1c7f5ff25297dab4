/*
 * Turns a floor-check view model into one standalone right-to-left HTML report: header, summary
 * and notices, method list with clause references, section inputs, the all-panels table, a
 * frequency chart, coloured story plans, and step-by-step blocks for selected panels and beams.
 * Build appends everything to a single StringBuilder in a fixed order and hands beam parts to
 * FdvReportBeams and drawings to FdvReportSvg. The helpers H, L and P HTML-encode text and wrap
 * left-to-right runs in isolating spans, so numbers, names and hyphenated clause numbers keep
 * their order inside Persian text. Panel blocks and drawing elements carry data-* attributes with
 * round-trip numbers. DataScript reads these back from the rendered page as pipe-separated lines,
 * one per item, joined by newlines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Ui;

namespace LanleVan.FloorDeflectionVibration.Report
{
    /// <summary>
    /// گزارش HTML کامل محاسبات: خلاصه، روش، مقطع‌ها، نمودار، نتایج همه پانل‌ها و برای پانل منتخب، گام به گام همه فرمول‌ها.
    /// </summary>
    public static class FdvReport
    {
        /// <summary>
        /// Every number in the report is formatted with this invariant culture, so the decimal
        /// separator is always a point whatever the machine culture is. The data attributes read
        /// back by DataScript depend on that.
        /// </summary>
        private static readonly IFormatProvider IC = CultureInfo.InvariantCulture;

        // A hyphenated number (such as a clause number) is isolated, so that the bidi algorithm does not reorder its parts
        // between Persian text.
        private static readonly System.Text.RegularExpressions.Regex Hyphenated = new System.Text.RegularExpressions.Regex(
            @"(?<![\w۰-۹])([0-9۰-۹]+(?:-[0-9۰-۹]+)+)(?![\w۰-۹])",
            System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Opening tag of a left-to-right isolate, and the caller must append the closing
        /// "&lt;/span&gt;" (L, P and Clause.F all do). DataScript finds these runs by the selector
        /// span[dir=ltr] and measures their characters, so the dir attribute has to stay as
        /// written.
        /// </summary>
        public const string Iso = "<span dir=\"ltr\" style=\"unicode-bidi: isolate; display: inline-block;\">";

        /// <summary>
        /// Used both as the document &lt;title&gt; and as the header heading, so the two always
        /// match.
        /// </summary>
        public const string Title = "گزارش کنترل خیز و ارتعاش سقف";

        /// <summary>اسکریپت خواندن داده‌های بلوک‌ها، نمودارها، نقشه‌ها و تیرها از صفحه گزارش، هر مورد یک سطر با جداکننده '|'</summary>
        public const string DataScript = @"(function(){var o=[];
document.querySelectorAll('[data-block]').forEach(function(b){var d=b.dataset;
 var sup=Array.from(b.querySelectorAll('[data-support]')).map(function(e){return e.getAttribute('data-support')}).join(',');
 var lt=b.querySelector('text[data-l]');
 o.push(['blk',d.block,d.ig,d.mcr,d.icr,d.ieD,d.ieS,d.ieT,d.dD,d.dS,d.dT,d.lambda,d.live,d.after,d.dis,d.f,d.wd,d.wl,d.span,d.supports,sup,lt?lt.getAttribute('data-l'):''].join('|'));
 if(d.line)o.push(['line',d.block,d.line,d.maT,d.mbT,d.fOwn].join('|'));
 o.push(['cl',d.block,Array.from(b.querySelectorAll('[data-cl]')).map(function(e){return e.getAttribute('data-cl')}).join(',')].join('|'));});
document.querySelectorAll('circle[data-dis]').forEach(function(c){var s=c.ownerSVGElement.dataset;
 o.push(['pt',c.ownerSVGElement.id,c.getAttribute('data-row'),c.getAttribute('data-dis'),c.getAttribute('data-f'),c.getAttribute('cx'),c.getAttribute('cy'),s.l,s.t,s.w,s.h,s.x0,s.x1,s.y0,s.y1].join('|'));});
document.querySelectorAll('polygon[data-band]').forEach(function(p){o.push(['plan',p.ownerSVGElement.dataset.story,p.getAttribute('data-row'),p.getAttribute('data-band')].join('|'));});
document.querySelectorAll('[data-beam-block]').forEach(function(b){var d=b.dataset,sv=b.querySelector('svg[data-beam]');
 o.push(['bblk',d.beamBlock,d.l,d.is,d.ieq,d.ipos,d.be,d.n,d.dd,d.dc,d.dsd,d.dl,d.ds,d.s1,d.tot,d.live,d.dis,d.f,d.disq,d.kind,d.same,sv?sv.getAttribute('data-max'):''].join('|'));
 o.push(['bcl',d.beamBlock,Array.from(b.querySelectorAll('[data-cl]')).map(function(e){return e.getAttribute('data-cl')}).join(',')].join('|'));});
document.querySelectorAll('tr[data-beam]').forEach(function(t){o.push(['brow',t.getAttribute('data-beam'),t.className].join('|'));});
document.querySelectorAll('line[data-beam]').forEach(function(l){o.push(['pbeam',l.ownerSVGElement.dataset.story,l.getAttribute('data-beam'),l.getAttribute('data-band')].join('|'));});
document.querySelectorAll('svg.loadbar').forEach(function(s){o.push(['load',s.dataset.own,s.dataset.dead,s.dataset.live].join('|'));});
var seen={};document.querySelectorAll('span[dir=ltr]').forEach(function(s){var t=s.textContent;if(!/[0-9۰-۹]-/.test(t)||seen[t])return;seen[t]=1;
 var n=s.firstChild;if(!n||n.nodeType!==3)return;var r=document.createRange(),xs=[];
 for(var i=0;i<t.length;i++){r.setStart(n,i);r.setEnd(n,i+1);xs.push([r.getBoundingClientRect().left,t[i]]);}
 xs.sort(function(a,b){return a[0]-b[0]});o.push(['iso',t,xs.map(function(q){return q[1]}).join('')].join('|'));});
return o.join('\n');})()";

        /// <summary>کلیدهای ضابطه (data-cl) که هر بلوک می‌تواند داشته باشد، به همان ترتیب جدول روش و ضوابط</summary>
        public static readonly string[] BlockClauseOrder =
        {
            "service", "ec", "fr", "flange", "ie", "line", "pattern", "longterm",
            "limits", "shortcut", "vibration", "hmin", "asmin"
        };

        /// <summary>
        /// Needs a non-null vm and fails fast otherwise. The now argument is only formatted into
        /// the header date. Sections with nothing to show are left out entirely: the chart when
        /// there are no chart points, the plans when no story has a drawable panel, and the
        /// selected-panel heading when BlockRows returns nothing.
        /// </summary>
        public static string Build(FdvViewModel vm, DateTime now)
        {
            // Stops before any HTML is built, so a null model never yields a half-written
            // document.
            if (vm == null) throw new ArgumentNullException(nameof(vm));
            // One builder for the whole page. Every helper below either appends to it or returns a
            // string for it.
            var sb = new StringBuilder();
            // The stylesheet is inlined so the file renders on its own without outside resources.
            // lang fa and dir rtl make right-to-left the base direction that every Iso span breaks
            // out of.
            sb.Append("<!doctype html><html lang=\"fa\" dir=\"rtl\"><head><meta charset=\"utf-8\"><title>").Append(H(Title)).Append("</title><style>").Append(Css).Append("</style></head><body>");

            // سربرگ
            sb.Append("<header class=\"band\"><div class=\"title\">").Append(H(Title))
              .Append("</div><div class=\"sub\">").Append(H(vm.Subtitle))
              .Append("</div><div class=\"meta\">مدل: ").Append(L(vm.ModelName)).Append(" &nbsp; تاریخ: ").Append(L(now.ToString("yyyy-MM-dd HH:mm", IC))).Append("</div></header><main>");

            // خلاصه و یادآوری‌ها، ورودی‌ها
            sb.Append("<section class=\"card\"><h2>خلاصه محاسبات</h2><div class=\"badge " + vm.BadgeKind + "\">" + P(vm.BadgeText) + "</div><div class=\"summary\">");
            // Label/value pairs for the summary strip. Counts are formatted invariant, and the
            // ready-made texts are wrapped with L so that, for example, a ratio like "1.08" is
            // painted left-to-right inside the RTL layout.
            foreach (var kv in new[] { ("پانل‌ها", vm.PanelCount.ToString(IC)), ("بررسی‌شده", vm.CheckedCount.ToString(IC)), ("قبول", vm.PassCount.ToString(IC)),
                ("مردود", vm.FailedCount.ToString(IC)), ("نیازمند توجه", vm.AttentionCount.ToString(IC)), ("بررسی نشد", vm.NotCheckedCount.ToString(IC)),
                ("کمترین فرکانس (Hz)", vm.MinFrequencyText), ("بیشترین نسبت به حد", vm.MaxRatioText) })
                sb.Append("<div><span class=\"cap\">").Append(H(kv.Item1)).Append("</span><b>").Append(L(kv.Item2)).Append("</b></div>");
            // Closes the summary div opened in the section header above.
            sb.Append("</div>");
            // Error takes priority over warning; a notice that is neither gets the info style. The
            // CSS gives .notice a blue border and overrides it for .warning and .error.
            foreach (var n in vm.Notices)
                sb.Append("<div class=\"notice " + (n.IsError ? "error" : n.IsWarning ? "warning" : "info") + "\">" + P(n.Text) + "</div>");
            // When PsiValue is absent, a "not set" text appears instead of a number. The duration
            // row shows the checked option, and First throws when no option is checked, so the
            // model must keep one option selected.
            sb.Append("<table class=\"kv\"><tr><th>سهم دائمی بار زنده ψ</th><td>")
              .Append(vm.PsiValue.HasValue ? Num(vm.PsiValue.Value, "0.00") : "تعیین نشده")
              .Append(vm.Psi.IsDefault ? " <span class=\"tag\">پیش‌فرض؛ آیین‌نامه سهمی تعیین نمی‌کند</span>" : " <span class=\"hint\">انتخاب طراح</span>")
              .Append("</td></tr>")
              .Append("<tr><th>مدت بار دائمی</th><td>").Append(H(vm.Duration.Options.First(o => o.IsChecked).Label)).Append(vm.Duration.IsDefault ? " <span class=\"tag\">پیش‌فرض</span>" : "").Append("</td></tr></table>");
            sb.Append("</section>");

            // روش و ضوابط
            sb.Append("<section class=\"card\"><h2>روش و ضوابط</h2><ul class=\"method\">");
            // The method list is fixed text with clause references from Clause. Formulas go
            // through L so symbols such as √ and primes stay in left-to-right order.
            sb.Append("<li>بارهای سرویس بدون ضریب، به تفکیک نوع الگوی بار: مرده و مرده اضافی به عنوان مرده، زنده و زنده کاهش‌پذیر و زنده بام به عنوان زنده؛ برف و الگوهای دیگر فهرست می‌شوند و به کار نمی‌روند: ").Append(FdvReport.Clause.Service).Append("</li>");
            // Nb swaps spaces for no-break spaces, so "2155 kg/m³" and the unit-weight formula
            // cannot be split across lines.
            sb.Append("<li>مدول الاستیسیته بتن از رابطه آیین‌نامه، نه از مدل: ").Append(L("Ec = 4700 √f′c")).Append("؛ ").Append(FdvReport.Clause.Ec).Append("؛ برای بتن با وزن مخصوص کمتر از ").Append(L(Nb("2155 kg/m³"))).Append(": ").Append(L(Nb("Ec = 0.043 wc^1.5 √f′c"))).Append("؛ ").Append(FdvReport.Clause.EcByWeight).Append("</li>");
            sb.Append("<li>مدول گسیختگی: ").Append(L("fr = 0.62 √f′c")).Append("؛ ").Append(FdvReport.Clause.Fr).Append("</li>");
            sb.Append("<li>عرض مؤثر بال تیرچه: ").Append(FdvReport.Clause.Flange).Append("</li>");
            sb.Append("<li>لختی مؤثر: ").Append(FdvReport.Clause.Ie).Append("؛ عضو پیوسته: کمترین مقدار میان وسط دهانه و رابطه یک‌چهارم، ").Append(FdvReport.Clause.IeContinuous).Append("</li>");
            // The continuous-line paragraph is added only when at least one row has a joist line.
            // Input?. skips rows with no input instead of throwing.
            if (vm.Rows.Any(r => r.Input?.Line != null))
                sb.Append("<li>تیرچه پیوسته به پانل‌های مجاور (از مدل): پانل‌هایی که روی یک تیر تکیه‌گاهی مشترک به هم می‌رسند یک خط تیرچه‌اند؛ لنگرها از تحلیل الاستیک خط با دو انتهای ساده، ")
                  .Append(FdvReport.Clause.Elastic).Append("؛ بار زنده روی دهانه و دهانه‌های یک در میان، ").Append(FdvReport.Clause.LivePattern)
                  .Append("؛ فرکانس هر پانل کمترین فرکانس دهانه‌های خط، هر دهانه به صورت ساده.</li>");
            sb.Append("<li>خیز درازمدت: ").Append(L("λΔ = ξ / (1 + 50ρ′)")).Append("؛ ").Append(FdvReport.Clause.LongTerm).Append("</li>");
            sb.Append("<li>حدود خیز: ").Append(FdvReport.Clause.Limits).Append("؛ ساختمان‌های متعارف مسکونی، اداری و تجاری: ").Append(FdvReport.Clause.Ordinary).Append("</li>");
            sb.Append("<li>خیز آنی به روش جایگزین با ").Append(L("1.4 I")).Append(" در کنار روش اصلی: ").Append(FdvReport.Clause.Shortcut).Append("</li>");
            sb.Append("<li>ارتعاش: ").Append(L("f = 18 / √Δis")).Append("، ").Append(L("Ec,dyn = 1.25 Ec")).Append("، ")
              .Append(L("Δis")).Append(" زیر بار مرده و سهم دائمی زنده با لختی مؤثر بار مرده و زنده؛ ").Append(FdvReport.Clause.Vibration).Append("</li>");
            sb.Append("<li>دهانه: بلندترین وتر پانل در جهت محور محلی یک، میان دو تیر تکیه‌گاهی.</li>");
            sb.Append("<li>سهم دائمی بار زنده را آیین‌نامه تعیین نمی‌کند؛ این سهم انتخاب طراح است.</li>");
            // Beam method items go into the same list, so this call has to come before the </ul>
            // on the next line.
            FdvReportBeams.Method(sb, vm);
            sb.Append("</ul></section>");

            // مقطع‌های هر سقف
            sb.Append("<section class=\"card\"><h2>مقطع‌های سقف و ورودی‌های طراح</h2>");
            // One block per floor property. The div.prop opened on the next line is closed by the
            // branch that writes the body.
            foreach (var p in vm.Properties)
            {
                // Opens the property div. The reason branch and the computable branch each close
                // it themselves.
                sb.Append("<div class=\"prop\"><h3>").Append(L(p.Name)).Append(" <span class=\"pill\">").Append(H(p.SystemText)).Append("</span> <span class=\"hint\">").Append(H(p.PanelCountText)).Append("</span></h3>");
                // When FdvReportBeams.Property returns true, this method adds nothing further for
                // the property. The other two branches are then skipped.
                if (FdvReportBeams.Property(sb, p))
                { }
                else if (!p.Computable)
                    sb.Append("<p class=\"reason\">").Append(P(p.ReasonText)).Append("</p></div>");
                else
                {
                    // Key/value table of the designer's choices for a property whose deflection
                    // can be computed.
                    sb.Append("<table class=\"kv\">");
                    // Joist dimensions are shown only when the engineer supplied them. A
                    // JoistDepthMm of zero or less prints "not set" instead of sizes.
                    if (p.IsJoistFromEngineer)
                    {
                        sb.Append("<tr><th>ابعاد تیرچه (بر اساس نظر مهندس طراح)</th><td>")
                          .Append(p.Settings.JoistDepthMm > 0
                              ? L("hb = " + p.JoistDepthText + " mm, bw = " + p.JoistWidthText + " mm") + (p.JoistWidthIsDefault ? " <span class=\"tag\">عرض پیش‌فرض</span>" : "")
                              : "تعیین نشده").Append("</td></tr>");
                        // The rib-weight choice is optional and its row appears only when the
                        // property has one.
                        if (p.RibWeight != null)
                            sb.Append("<tr><th>").Append(H(p.RibWeight.Title)).Append("</th><td>").Append(H(p.RibWeight.Options.First(o => o.IsChecked).Label))
                              .Append(p.RibWeight.IsDefault ? " <span class=\"tag\">پیش‌فرض</span>" : "").Append("</td></tr>");
                    }
                    // Each option group shows its checked label, with a "default" tag when
                    // untouched. First throws if a group has nothing checked.
                    foreach (var g in p.Groups)
                        sb.Append("<tr><th>").Append(H(g.Title)).Append("</th><td>")
                          .Append(H(g.Options.First(o => o.IsChecked).Label)).Append(g.IsDefault ? " <span class=\"tag\">پیش‌فرض</span>" : "").Append("</td></tr>");
                    // "0.#" keeps at most one decimal, e.g. an AsBottom of 402.12 prints "402.1".
                    // An AsBottom of zero or less prints "not set".
                    sb.Append("<tr><th>").Append(H(p.BarsTitle)).Append("</th><td>")
                      .Append(p.Settings.AsBottom > 0 ? L("As = " + p.Settings.AsBottom.ToString("0.#", IC) + " mm², d = " + p.DText + " mm, fy = " + p.FyText + " MPa") : "تعیین نشده")
                      .Append("</td></tr>");
                    // The clause-based Ec is the value used. The model's E is printed beside it
                    // only for comparison.
                    sb.Append("<tr><th>مدول بتن</th><td>").Append(L(p.EcClauseText)).Append(" <span class=\"hint\">(در مدل ").Append(L(p.EModelText)).Append("، فقط برای مقایسه)</span></td></tr>");
                    sb.Append("</table>");
                    // Load bars are drawn 420 units wide, one per load group, each with its count
                    // text.
                    if (p.HasLoads)
                    {
                        sb.Append("<div class=\"loads\">");
                        foreach (var g in p.LoadGroups)
                            sb.Append("<div class=\"lb\">").Append(FdvReportSvg.LoadBar(g, 420)).Append(" <span class=\"hint\">").Append(H(g.CountText)).Append("</span></div>");
                        sb.Append("<div class=\"hint\">وزن سقف، بار مرده سطحی مدل، سهم دائمی زنده و بقیه بار زنده (").Append(L("kPa")).Append(")</div></div>");
                    }
                    // Closes the prop div for the computable branch.
                    sb.Append("</div>");
                }
            }
            sb.Append("</section>");

            // جدول نتیجه همه پانل‌ها، با همان ستون‌های جدول برنامه
            sb.Append("<section class=\"card\"><h2>نتیجه همه پانل‌ها</h2><table class=\"grid\"><thead>")
              .Append(HeadRows(FdvTableText.PanelItems))
              .Append("</thead><tbody>");
            // The row class is VerdictKind, which the CSS matches as tr.fail, tr.attention and
            // tr.notChecked to colour the whole row.
            foreach (var r in vm.Rows)
                sb.Append("<tr class=\"").Append(r.VerdictKind).Append("\" data-row=\"").Append(H(r.Name)).Append("\">")
                  .Append(BodyCells(FdvTableText.PanelItems, FdvTableText.PanelCells(r)))
                  .Append("</tr>");
            sb.Append("</tbody></table></section>");
            // The beam results table follows directly after the panel table.
            FdvReportBeams.Section(sb, vm);

            // نمودار
            if (vm.ChartPoints.Count > 0)
                sb.Append("<section class=\"card\"><h2>فرکانس طبیعی هر پانل در برابر خیز آنی آن</h2>")
                  .Append(FdvReportSvg.Chart(vm.ChartPoints, 720, 330, null, "chart"))
                  .Append("<p class=\"hint\">منحنی: رابطه آیین‌نامه؛ خط‌چین: حداقل فرکانس هر کاربری؛ سبز قبول، زرد کمتر از 10 درصد بیشتر از حداقل یا خارج از محدوده بند، قرمز کمتر از حداقل.</p></section>");

            // نقشه طبقات: رنگ هر پانل به نسبت بیشترین خودش به حد
            var stories = vm.Story.Options.Select(o => (string)o.Value).ToList();
            // Plans are collected in their own builder, so the section and its legend are written
            // only when at least one story produced a plan.
            var plans = new StringBuilder();
            foreach (var st in stories)
            {
                // A panel needs at least three corners to form a polygon, so panels with fewer are
                // left off the plan. Each entry carries both the true maximum ratio and the
                // displayed one.
                var panels = vm.Rows.Where(r => r.Panel != null && r.Story == st && r.Panel.CornersX.Count >= 3)
                    .Select(r => new PlanPanel(r, r.MaxRatioTrue, r.MaxRatio)).ToList();
                // A story with no drawable panels is skipped altogether, even if beams exist on
                // it.
                if (panels.Count == 0) continue;
                // Beams are matched to the story through their mapped model beam.
                var beams = vm.BeamRows.Where(b => b.Mapping.Beam.Story == st)
                    .Select(b => new PlanBeam(b, b.MaxRatio)).ToList();
                // The story name is isolated left-to-right. The plan SVG is drawn 720 by 420.
                plans.Append("<div class=\"planbox\"><h3>").Append(L(st)).Append("</h3>").Append(FdvReportSvg.Plan(st, panels, 720, 420, beams)).Append("</div>");
            }
            // The legend bands, in order from "not checked" to "over 1.25". Each key is turned
            // into its swatch colour by FdvReportSvg.BandColor, and Legend isolates the numbers in
            // each caption.
            if (plans.Length > 0)
                sb.Append("<section class=\"card\"><h2>نقشه طبقات: رنگ هر پانل بیشترین نسبت آن به حد</h2><div class=\"legend\">")
                  .Append(string.Concat(new[] { ("none", "بررسی نشد"), ("low", "کمتر از 0.5"), ("ok", "0.5 تا 0.9"), ("near", "0.9 تا 1"), ("over", "1 تا 1.25"), ("far", "بیش از 1.25") }
                      .Select(b => "<span><i style=\"background:" + FdvReportSvg.BandColor(b.Item1) + "\"></i>" + Legend(b.Item2) + "</span>")))
                  .Append("</div>").Append(plans).Append("</section>");

            // محاسبات پانل‌های انتخاب‌شده
            var selected = BlockRows(vm);
            // Only a heading with the count. Each selected panel then gets its own card from
            // Block.
            if (selected.Count > 0)
                sb.Append("<section class=\"card\"><h2>محاسبات پانل‌های منتخب</h2><p class=\"hint\">هر پانل مردود یا نیازمند توجه، و پانل حاکم هر مقطع (بیشترین نسبت به حد). ")
                  .Append(L(selected.Count.ToString(IC))).Append(" پانل.</p></section>");
            // Blocks are written in table order, as returned by BlockRows.
            foreach (var r in selected)
                Block(sb, vm, r);

            // The number of beam blocks is capped at FdvReportBeams.MaxBlocks.
            var beamBlocks = FdvReportBeams.Blocks(vm, FdvReportBeams.MaxBlocks);
            if (beamBlocks.Count > 0)
            {
                // The beam count is the sum of each block's Same list. Example: blocks holding 2,
                // 1 and 4 beams read "3 blocks for 7 beams". Reaching the cap adds a note that the
                // rest are only in the beam table.
                sb.Append("<section class=\"card\"><h2>محاسبات تیرهای منتخب</h2><p class=\"hint\">هر تیر مردود یا نیازمند توجه با اعداد متمایز، و تیر حاکم هر مقطع سقف؛ تیرهای با اعداد یکسان در یک بلوک. ")
                  .Append(L(beamBlocks.Count.ToString(IC))).Append(" بلوک برای " + L(beamBlocks.Sum(b => b.Same.Count).ToString(IC)) + " تیر").Append(beamBlocks.Count >= FdvReportBeams.MaxBlocks ? "؛ بقیه در جدول تیرها" : "").Append(".</p></section>");
            }
            foreach (var block in beamBlocks)
                FdvReportBeams.Block(sb, vm, block);

            // Closes the elements opened in the first append and the header, in reverse order.
            sb.Append("</main></body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// سربرگ جدول به ترتیب مجموعه در دو ردیف: ستون بدون گروه rowspan دارد، گروه در ردیف اول و ستون‌هایش در ردیف دوم.
        /// </summary>
        internal static string HeadRows(System.Collections.Generic.IReadOnlyList<FdvTableText.Item> items)
        {
            // The top row holds single columns (spanning both rows) and group titles. The bottom
            // row holds only the group's own columns.
            var top = new StringBuilder("<tr>");
            var bottom = new StringBuilder("<tr>");
            foreach (var item in items)
            {
                // A non-group item is drawn from its first column alone, with rowspan 2 so it
                // fills both header rows.
                if (!item.IsGroup)
                    top.Append("<th rowspan=\"2\">").Append(HeadText(item.Cols[0])).Append("</th>");
                else
                {
                    // Example: items A, group G(B, C), D give a top row of A(rowspan 2), G(colspan
                    // 2), D(rowspan 2) and a bottom row of B, C. Both rows then cover four
                    // columns.
                    top.Append("<th colspan=\"").Append(item.Cols.Count.ToString(IC)).Append("\">").Append(H(item.Title)).Append("</th>");
                    foreach (var c in item.Cols) bottom.Append("<th>").Append(HeadText(c)).Append("</th>");
                }
            }
            // With no groups the bottom row comes out as an empty "<tr></tr>".
            return top.Append("</tr>").ToString() + bottom.Append("</tr>").ToString();
        }

        /// <summary>سربرگ همان عنوان و واحد ستون است که جدول برنامه و کاربرگ کامل می‌نویسند</summary>
        private static string HeadText(FdvTableText.Col c)
            => (c.Latin ? L(c.Head) : H(c.Head)) + (c.Unit.Length > 0 ? "<span class=\"unit\">" + H(c.Unit) + "</span>" : "");

        /// <summary>
        /// خانه‌های هر ردیف به همان ترتیب خانه‌های سربرگ؛ خانه‌های نام، عدد و مراجع در قلم چپ‌به‌راست، متن فارسی RTL می‌ماند؛
        /// خانه پایانی (نتیجه) همان رنگ ردیف را می‌پذیرد.
        /// </summary>
        internal static string BodyCells(System.Collections.Generic.IReadOnlyList<FdvTableText.Item> items,
            System.Collections.Generic.IReadOnlyList<(string Value, bool Plain)> cells)
        {
            // The flattened header columns, in order. Cell i uses leaves[i], so the cells must
            // follow the same column order as the header.
            var leaves = FdvTableText.Leaves(items).ToList();
            var sb = new StringBuilder();
            for (var i = 0; i < cells.Count; i++)
            {
                // Plain marks Persian text that stays right-to-left. Other values are isolated
                // left-to-right.
                var (value, plain) = cells[i];
                // The last cell is always treated as the verdict and is never looked up in leaves.
                var isResult = i == cells.Count - 1;
                // The verdict goes through P so clause numbers inside it stay in order, and the
                // td.verdict style lets it wrap.
                if (isResult)
                    sb.Append("<td class=\"verdict\">").Append(P(value)).Append("</td>");
                else
                {
                    // Limit columns are recognised by their exact header text, so renaming those
                    // headers drops the td.lim grey styling.
                    var isLimit = leaves[i].Head == "حد مجاز" || leaves[i].Head == "حداقل فرکانس";
                    sb.Append(isLimit ? "<td class=\"lim\">" : "<td>").Append(plain ? H(value) : L(value)).Append("</td>");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every ordinary space becomes U+00A0, so a value and its unit never break apart on
        /// wrapping.
        /// </summary>
        internal static string Nb(string s) => s.Replace(' ', '\u00A0');

        /// <summary>متن راهنمای نمودار و نقشه‌ها در قلم چپ‌به‌راست، تا عدد اعشار در قلم فارسی به سمت چپ نرود</summary>
        private static string Legend(string s)
            => System.Text.RegularExpressions.Regex.Replace(H(s), @"[0-9]+(?:\.[0-9]+)?",
                m => L(m.Value));

        /// <summary>پانل‌های منتخب برای محاسبه گام به گام، در نظم جدول: هر پانل مردود یا نیازمند توجه، و پانل حاکم هر مقطع (بیشترین نسبت به حد)</summary>
        public static List<FdvRow> BlockRows(FdvViewModel vm)
        {
            // First picks every row with input whose verdict is fail or attention. The HashSet
            // stops a row that also governs its property from appearing twice.
            var picked = new HashSet<FdvRow>(vm.Rows.Where(r => r.Input != null && (r.VerdictKind == "fail" || r.VerdictKind == "attention")));
            // Among checked rows with a ratio, the row with the largest MaxRatio in each property
            // is added. OrderByDescending is stable, so on a tie the earliest row in table order
            // wins.
            foreach (var g in vm.Rows.Where(r => r.Result != null && r.Result.Checked && r.MaxRatio.HasValue).GroupBy(r => r.Property))
                picked.Add(g.OrderByDescending(r => r.MaxRatio!.Value).First());
            // ترتیب جدول
            return vm.Rows.Where(picked.Contains).ToList();
        }

        /// <summary>
        /// Writes one card per selected row: data attributes on the section, the figures, then a
        /// three-column steps table of step, value and clause.
        /// </summary>
        private static void Block(StringBuilder sb, FdvViewModel vm, FdvRow r)
        {
            var input = r.Input!;
            var res = r.Result!;
            var panel = r.Panel;
            var mapping = r.Mapping;
            // Null when no property has the row's property name. Later uses go through prop?. or a
            // null check.
            var prop = vm.Properties.FirstOrDefault(p => p.Name == r.Property);
            // Start supports are listed before end supports, joined by commas. The result is empty
            // when the row has no panel.
            var supports = panel == null ? "" : string.Join(",", panel.SupportBeamsStart.Concat(panel.SupportBeamsEnd));

            // The three texts are appended unencoded, so callers pass HTML that is already escaped
            // or isolated. data-cl is written only for a non-empty key, and DataScript lists these
            // keys per block.
            void Row(string what, string value, string clauseKey, string clause)
                => sb.Append("<tr><td>").Append(what).Append("</td><td>").Append(value).Append("</td><td class=\"clause\"")
                     .Append(clauseKey.Length > 0 ? " data-cl=\"" + clauseKey + "\"" : "").Append(">").Append(clause).Append("</td></tr>");

            // Each Data attribute uses a hyphenated name, which the browser's dataset turns into
            // camelCase (ie-d becomes ieD), and DataScript reads it under that name. Icr is
            // written as 0 when no cracked section exists.
            sb.Append("<section class=\"card block\" data-block=\"").Append(H(r.Name)).Append("\"")
              .Append(Data("ig", res.Ig)).Append(Data("mcr", res.McrSagging)).Append(Data("icr", res.CrackedSagging?.Icr ?? 0))
              .Append(Data("ie-d", res.Dead.IeMember)).Append(Data("ie-s", res.Sustained.IeMember)).Append(Data("ie-t", res.Total.IeMember))
              .Append(Data("d-d", res.Dead.Deflection)).Append(Data("d-s", res.Sustained.Deflection)).Append(Data("d-t", res.Total.Deflection))
              .Append(Data("lambda", res.LambdaDelta)).Append(Data("live", res.DeltaLive)).Append(Data("after", res.DeltaAfterAttachment))
              .Append(Data("dis", res.DeltaIs)).Append(Data("f", res.Frequency))
              .Append(Data("wd", input.WDead)).Append(Data("wl", input.WLive)).Append(Data("span", input.SpanMm))
              .Append(" data-supports=\"").Append(H(supports)).Append("\" data-kind=\"").Append(r.VerdictKind).Append("\"");
            // Continuous-line attributes: the panels of the line, the two end hogging moments
            // under total load, and the frequency of this span alone.
            if (input.Line != null)
                sb.Append(" data-line=\"").Append(H(string.Join(",", r.LinePanels ?? Array.Empty<string>()))).Append("\"")
                  .Append(Data("ma-t", res.Total.Moments.HogLeft)).Append(Data("mb-t", res.Total.Moments.HogRight)).Append(Data("f-own", res.FrequencyOwn));
            sb.Append(">");
            sb.Append("<h2>").Append(L(r.Name)).Append(" <span class=\"hint\">").Append(L(r.Property)).Append("</span> <span class=\"pill ").Append(r.VerdictKind).Append("\">")
              .Append(P(r.Verdict)).Append("</span></h2>");

            // شکل‌ها: دهانه در پلان، مقطع تیرچه
            sb.Append("<div class=\"figs\">");
            // The bay drawing needs the same polygon of at least three corners as the plans.
            if (panel != null && panel.CornersX.Count >= 3)
                sb.Append("<figure>").Append(FdvReportSvg.Bay(panel, 250, 210)).Append("<figcaption>دهانه در پلان و تیرهای تکیه‌گاهی</figcaption></figure>");
            // The section sketch is drawn only when the property was found and has a sketch.
            if (prop?.Sketch != null)
            {
                // Geometry comes from the analysed input section. IsStrip marks the one-metre slab
                // strip drawn for non-joist properties.
                var sk = new SketchModel
                {
                    Bf = input.Section.FlangeWidth,
                    Tf = input.Section.FlangeThickness,
                    Bw = input.Section.WebWidth,
                    H = input.Section.Height,
                    D = input.DBottomFromTop,
                    As = input.AsBottom,
                    IsStrip = !prop.IsJoist
                };
                // Rib spacing is passed only for joists, and is 0 for slabs or when the row has no
                // panel.
                sb.Append("<figure>").Append(FdvReportSvg.Section(sk, prop.IsJoist ? panel?.RibSpacing ?? 0 : 0, 230, 210))
                  .Append("<figcaption>").Append(prop.IsJoist ? "مقطع تیرچه" : "نوار یک متری دال").Append("</figcaption></figure>");
            }
            // The chart point whose label equals the panel name, if any. The small chart
            // highlights it using an id built from Slug.
            var point = vm.ChartPoints.FirstOrDefault(p => p.Label == r.Name);
            if (point != null)
                sb.Append("<figure>").Append(FdvReportSvg.Chart(vm.ChartPoints, 270, 210, point, "pt-" + Slug(r.Name)))
                  .Append("<figcaption>این پانل روی منحنی فرکانس</figcaption></figure>");
            sb.Append("</div>");

            // Steps table. Every Row call below adds one line to its body.
            sb.Append("<table class=\"steps\"><thead><tr><th>گام</th><th>مقدار</th><th>ضابطه</th></tr></thead><tbody>");
            // Model load and self-weight rows need both the mapping and the panel. Without them
            // the report starts at the line loads.
            if (mapping != null && panel != null)
            {
                // Each load value is multiplied by 1000 for display, e.g. 0.0025 becomes "2.50
                // kPa". Its pattern type is printed beside it through PatternTypeText.
                var load = string.Join("، ", panel.Loads.Select(l => FdvReport.L(l.Pattern + " " + (l.Value * 1000).ToString("0.00", IC) + " kPa") + " (" + PatternTypeText(l.PatternType) + ")"));
                Row("بارهای سطحی مدل", load.Length > 0 ? load : "—", "service", FdvReport.Clause.Service);
                // The self-weight line load divided by the tributary width, times 1000. Example:
                // 0.9 / 300 × 1000 prints "3.00 kPa".
                Row("وزن خود سقف", FdvReport.L((mapping.SelfWeightLine / mapping.Width * 1000).ToString("0.00", IC) + " kPa"), "", OwnWeightSource(panel, prop));
            }
            // The width prints as 0 mm when no mapping exists.
            Row("بار گسترده خطی مرده و زنده",
                FdvReport.L("wD = " + input.WDead.ToString("0.000", IC) + " N/mm, wL = " + input.WLive.ToString("0.000", IC) + " N/mm") +
                " <span class=\"hint\">(عرض " + FdvReport.L((mapping?.Width ?? 0).ToString("0", IC) + " mm") + ")</span>", "", "");
            // wc is added only under the unit-weight rule, and EcFor picks the matching clause
            // text.
            Row("مدول الاستیسیته", FdvReport.L("f′c = " + input.FcMpa.ToString("0.#", IC) + " MPa, Ec = " + res.Ec.ToString("0", IC) + " MPa, n = " + res.N.ToString("0.00", IC) +
                (input.EcRule == EcRule.ByWeight ? ", wc = " + input.UnitWeightKgM3.ToString("0", IC) + " kg/m³" : "")), "ec", Clause.EcFor(input.EcRule));
            Row("مدول گسیختگی", FdvReport.L("fr = " + res.Fr.ToString("0.000", IC) + " MPa"), "fr", Clause.Fr);
            Row("مقطع و عرض مؤثر بال",
                FdvReport.L("bf = " + input.Section.FlangeWidth.ToString("0", IC) + ", tf = " + input.Section.FlangeThickness.ToString("0", IC) +
                            ", bw = " + input.Section.WebWidth.ToString("0", IC) + ", h = " + input.Section.Height.ToString("0", IC) + " mm") +
                (panel != null && panel.JoistFromEngineer ? " <span class=\"hint\">(" + JoistSource(panel) + ")</span>" : ""), "flange", Clause.Flange);
            // Dividing by 1e6 turns mm⁴ into the ×10⁶ mm⁴ shown and N·mm into kN·m. Example: an Ig
            // of 245 600 000 prints "245.60".
            Row("لختی و لنگر ترک‌خوردگی",
                FdvReport.L("Ig = " + (res.Ig / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Mcr = " + (res.McrSagging / 1e6).ToString("0.00", IC) +
                            " kN·m, Icr = " + ((res.CrackedSagging?.Icr ?? 0) / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴"), "ie", Clause.Ie);
            // Continuous members also get the support section, the line layout and the live-load
            // pattern.
            if (input.Line != null)
            {
                Row("مقطع روی تکیه‌گاه پیوسته",
                    FdvReport.L("As′ = " + input.AsTopSupport.ToString("0.#", IC) + " mm², d′ = " + input.DTopFromTop.ToString("0.#", IC) +
                                " mm, Mcr− = " + (res.McrHogging / 1e6).ToString("0.00", IC) + " kN·m, Icr− = " + ((res.CrackedHogging?.Icr ?? 0) / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴"), "ie", Clause.Ie);
                var line = r.LinePanels ?? Array.Empty<string>();
                // Spans are divided by 1000 to print metres. Index is zero-based, so 1 is added to
                // show "span 2 of 3".
                Row("خط تیرچه", "پانل‌ها به ترتیب " + string.Join("، ", line.Select(L)) +
                    "؛ دهانه‌ها " + FdvReport.L(string.Join(" | ", input.Line.Spans.Select(l => (l / 1000.0).ToString("0.00", IC))) + " m") +
                    "؛ این پانل دهانه " + L((input.Line.Index + 1).ToString(IC)) + " از " + L(input.Line.Count.ToString(IC)) +
                    "؛ دو انتهای خط ساده و EI یکسان؛ لنگرهای تکیه‌گاهی از معادله سه‌لنگری", "line", Clause.Elastic);
                // The loaded spans are those for which Line.CarriesLive is true, listed one-based.
                var live = Enumerable.Range(0, input.Line.Count).Where(input.Line.CarriesLive).Select(j => L((j + 1).ToString(IC)));
                Row("چیدمان بار زنده", "بار مرده روی همه دهانه‌ها؛ بار زنده روی این دهانه و دهانه‌های یک در میان: دهانه " + string.Join("، ", live), "pattern", Clause.LivePattern);
            }
            // One row each for dead, sustained and total load. A simple span shows its midspan
            // moment. A continuous span shows both hogging moments, the three section Ie values,
            // and the combined member Ie.
            foreach (var (what, lv) in new[] { ("D", res.Dead), ("D + ψL", res.Sustained), ("D + L", res.Total) })
                Row("خیز زیر بار " + FdvReport.L(what), input.Line == null
                    ? FdvReport.L("w = " + lv.W.ToString("0.000", IC) + " N/mm, Ma = " + (lv.Moments.Mid / 1e6).ToString("0.00", IC) + " kN·m, Ie = " +
                                  (lv.IeMember / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δ = " + lv.Deflection.ToString("0.00", IC) + " mm")
                    : FdvReport.L("w = " + lv.W.ToString("0.000", IC) + " N/mm, M− = " + (lv.Moments.HogLeft / 1e6).ToString("0.00", IC) + " | " + (lv.Moments.HogRight / 1e6).ToString("0.00", IC) +
                                  " kN·m, M+ = " + (lv.Moments.Mid / 1e6).ToString("0.00", IC) + " kN·m, Ie = " + (lv.IeLeft / 1e6).ToString("0.00", IC) + " | " + (lv.IeMid / 1e6).ToString("0.00", IC) + " | " + (lv.IeRight / 1e6).ToString("0.00", IC) + " → " +
                                  (lv.IeMember / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δ = " + lv.Deflection.ToString("0.00", IC) + " mm"), "", "");
            // Under a continuous line the sustained deflection is shown inside max(0, …), matching
            // the label of the long-term term.
            Row("خیز آنی بار زنده و خیز پس از اتصال",
                FdvReport.L("Δlive = " + res.DeltaLive.ToString("0.00", IC) + " mm; λΔ = " + res.LambdaDelta.ToString("0.00", IC) + " (ρ′ = " + res.RhoPrime.ToString("0.0000", IC) + "); " +
                            "Δafter = λΔ·" + (input.Line != null ? "max(0, Δ(D+ψL))" : "Δ(D+ψL)") + " + Δ(D+L) − Δ(D+ψL) = " + res.DeltaAfterAttachment.ToString("0.00", IC) + " mm"), "longterm", FdvReport.Clause.LongTerm);
            // One row per applicable limit. The row enum's integer is its printed number, the
            // l/divisor comes from DeflectionLimits, and any status other than Pass is shown as
            // failed.
            foreach (var rr in res.Rows)
                Row("حد خیز ردیف " + L(((int)rr.Row).ToString(IC)),
                    FdvReport.L(rr.Deflection.ToString("0.00", IC) + " / " + rr.Limit.ToString("0.00", IC) + " mm (l/" +
                                DeflectionLimits.Divisor(rr.Row).ToString("0", IC) + ")") + " " + (rr.Status == RowStatus.Pass ? "<b class=\"ok\">قبول</b>" : "<b class=\"ng\">مردود</b>"), "limits",
                    Clause.Limits + (input.OrdinaryBuildingShortcut ? "؛ " + Clause.Ordinary : ""));
            // Shown for information only; the verdict is not taken from it.
            Row("روش جایگزین خیز آنی (اطلاعاتی)",
                FdvReport.L("I = " + (res.IShortcut / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δlive = " + res.DeltaLiveShortcut.ToString("0.00", IC) + " mm"), "shortcut", Clause.Shortcut);
            // Left out when the status is NotCheckedStiff. Otherwise Pass and Fail are shown as
            // such, and any other status is shown as outside the clause's range.
            if (res.FrequencyStatus != FrequencyStatus.NotCheckedStiff)
                Row("ارتعاش", (input.Line == null
                        ? FdvReport.L("Ec,dyn = " + res.EcDynamic.ToString("0", IC) + " MPa, Ie = " + (res.IeVibration / 1e6).ToString("0.00", IC) +
                                      " ×10⁶ mm⁴, Δis = " + res.DeltaIs.ToString("0.00", IC) + " mm, f = 18/√Δis = " + res.Frequency.ToString("0.00", IC) + " Hz, f_min = " + res.FrequencyMinimum.ToString("0.0", IC) + " Hz")
                        : FdvReport.L("Ec,dyn = " + res.EcDynamic.ToString("0", IC) + " MPa, Ie = " + (res.IeVibration / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, Δis = " + res.DeltaIs.ToString("0.00", IC) +
                                      " mm, " + (res.FrequencyGovernedBy != null ? "f_span" : "f") + " = 18/√Δis = " + res.FrequencyOwn.ToString("0.00", IC) + " Hz") +
                          " (دهانه ساده)؛ " + (res.FrequencyGovernedBy != null
                              ? "فرکانس خط تیرچه، کمترین فرکانس پانل‌های خط، از پانل " + FdvReport.L(res.FrequencyGovernedBy) + ": " +
                                FdvReport.L("f = " + res.Frequency.ToString("0.00", IC) + " Hz")
                              : "این کمترین فرکانس پانل‌های خط تیرچه است") +
                          "؛ " + FdvReport.L("f_min = " + res.FrequencyMinimum.ToString("0.0", IC) + " Hz")) + " " +
                          (res.FrequencyStatus == FrequencyStatus.Pass ? "<b class=\"ok\">قبول</b>" : res.FrequencyStatus == FrequencyStatus.Fail ? "<b class=\"ng\">مردود</b>" : "<b class=\"warn\">خارج از محدوده کاربرد بند</b>"), "vibration", Clause.Vibration);
            // ضابطه‌های حداقل ضخامت و حداقل آرماتور: دال تحت بندهای ۹-۹-۳-۱ و ۹-۹-۶-۱ و تیرچه تحت ۹-۱۱-۲-۶ و ۹-۱۱-۵-۱-۲
            var isJoist = input.MemberRow == ShortcutMemberRow.JoistJoint;
            // When h is below h_min, a hint says a deflection calculation is required. The slab or
            // joist clause follows isJoist.
            Row("حداقل ضخامت", FdvReport.L("h_min = " + res.HMin.ToString("0", IC) + " mm, h = " + input.Section.Height.ToString("0", IC) + " mm") +
                (res.HMinMet ? "" : " <span class=\"hint\">(کمتر از حداقل: محاسبه خیز لازم است)</span>"), "hmin", isJoist ? Clause.HminJoist : Clause.HminSlab);
            // The red "below minimum" mark follows BelowMinimumSteel, not a comparison done here.
            Row("حداقل آرماتور کششی", FdvReport.L("As,min = " + res.AsMin.ToString("0", IC) + " mm², As = " + input.AsBottom.ToString("0.#", IC) + " mm²") +
                (res.BelowMinimumSteel ? " <b class=\"ng\">کمتر از حداقل</b>" : ""), "asmin", isJoist ? Clause.AsMinJoist : Clause.AsMinSlab);
            // Closes the steps table body and the block section opened at the start of the method.
            sb.Append("</tbody></table></section>");
        }

        /// <summary>
        /// "R" gives the round-trip form of the double, so DataScript reads back exactly the value
        /// the engine produced, e.g. 0.1 stays "0.1".
        /// </summary>
        private static string Data(string key, double v) => " data-" + key + "=\"" + v.ToString("R", IC) + "\"";

        /// <summary>
        /// Each run of non-ASCII-alphanumeric characters becomes one hyphen. Example: "P 12/a"
        /// becomes "P-12-a".
        /// </summary>
        private static string Slug(string s) => System.Text.RegularExpressions.Regex.Replace(s, "[^A-Za-z0-9]+", "-");

        /// <summary>منشأ ابعاد تیرچه پانل، برای بلوک محاسبات گام به گام</summary>
        internal static string JoistSource(Harvest.FloorPanel p)
            => string.Format(IC, "ابعاد تیرچه از مهندس؛ در مدل ریب {0:0.#} میلی‌متری فقط برای توزیع بار", p.RibDepth);

        /// <summary>نوع الگوی بار مدل: مرده و مرده اضافی، زنده و زنده کاهش‌پذیر و زنده بام؛ بقیه به کار نمی‌روند</summary>
        internal static string PatternTypeText(int t)
        {
            // Dead and super-dead count as dead load. Live, reducible live and roof live count as
            // live. Any other type is labelled unused, matching the first method item.
            switch (t)
            {
                case PanelLoadPattern.Dead:
                case PanelLoadPattern.SuperDead:
                    return "مرده";
                case PanelLoadPattern.Live:
                case PanelLoadPattern.ReduceLive:
                case PanelLoadPattern.RoofLive:
                    return "زنده";
                default:
                    return "استفاده نشده";
            }
        }

        /// <summary>
        /// With no engineer joist dimensions, an unknown property, or an unfilled property, self
        /// weight comes from model geometry. Otherwise the text depends on whether the rib concrete
        /// is already in the model's dead load.
        /// </summary>
        internal static string OwnWeightSource(Harvest.FloorPanel p, FdvPropertyVm prop)
        {
            if (!(p.JoistFromEngineer && prop != null) || prop.IsUnfilled) return "محاسبه از هندسه و وزن مخصوص مدل";
            return prop.Settings.RibWeightInDeadLoad
                ? "دال رویه و ریب مدل؛ بتن تیرچه به گفته مهندس در بار مرده مدل است"
                : "دال رویه و بتن تیرچه‌ای که مهندس داده، با وزن مخصوص مدل";
        }

        // شماره بندها، رابطه‌ها و جدول‌های آیین‌نامه که در گزارش آمده‌اند
        public static class Clause
        {
            /// <summary>
            /// Each clause text wraps its number through F, so the hyphenated number stays in order
            /// inside Persian text without going through P.
            /// </summary>
            public static string Service => "بند " + F("۹-۱۹-۲-۱-۲");
            public static string Ec => "رابطه " + F("۹-۳-۲-ب") + " بند " + F("۹-۳-۶-۱");
            public static string EcByWeight => "رابطه " + F("۹-۳-۲-الف") + " بند " + F("۹-۳-۶-۱");
            public static string EcFor(EcRule rule) => rule == EcRule.ByWeight ? EcByWeight : Ec;
            public static string EcClause => "بند " + F("۹-۳-۶-۱");
            public static string Fr => "رابطه " + F("۹-۳-۱") + " بند " + F("۹-۳-۵-۱");
            public static string Flange => "بند " + F("۹-۶-۳-۳-۱") + "، جدول " + F("۹-۶-۱");
            public static string Ie => "جدول " + F("۹-۱۹-۱");
            public static string IeContinuous => "بند " + F("۹-۱۹-۲-۲-۴") + " و رابطه " + F("۹-۱۹-۲");
            public static string Elastic => "بند " + F("۹-۱۹-۲-۲-۱");
            public static string LivePattern => "بند " + F("۹-۶-۴-۲") + "، الف";
            public static string LongTerm => "بند " + F("۹-۱۹-۲-۲-۵") + "، رابطه " + F("۹-۱۹-۳") + "، جدول " + F("۹-۱۹-۲");
            public static string Limits => "جدول " + F("۹-۱۹-۳");
            public static string Ordinary => "بند " + F("۹-۱۹-۲-۴-۲");
            public static string Vibration => "بند " + F("۹-۱۹-۵") + "، جدول " + F("۹-۱۹-۴") + "، رابطه " + F("۹-۱۹-۶");
            public static string Shortcut => "بند " + F("۹-۶-۶-۲-۲") + "، جدول " + F("۹-۶-۲-الف");
            public static string HminJoist => "بند " + F("۹-۱۱-۲-۶") + "، جدول " + F("۹-۱۱-۱");
            public static string HminSlab => "بند " + F("۹-۹-۳-۱") + "، جدول " + F("۹-۹-۱");
            public static string AsMinJoist => "بند " + F("۹-۱۱-۵-۱-۲");
            public static string AsMinSlab => "بند " + F("۹-۹-۶-۱");
            /// <summary>
            /// n is not HTML-encoded. The callers here pass only digits, hyphens and Persian
            /// letters.
            /// </summary>
            private static string F(string n) => Iso + n + "</span>";
        }

        /// <summary>
        /// Null becomes an empty string, so callers can pass missing model text without checks.
        /// </summary>
        private static string H(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");
        /// <summary>
        /// Encodes and then isolates, so the inserted span tags themselves are never escaped.
        /// </summary>
        private static string L(string s) => Iso + H(s) + "</span>";
        /// <summary>
        /// Encoding comes first because it leaves digits and hyphens unchanged. Example: in "بند
        /// ۹-۱۹-۵" the run "۹-۱۹-۵" is wrapped. In "a12-3" nothing is wrapped, because a letter
        /// comes before the digits.
        /// </summary>
        public static string P(string s) => Hyphenated.Replace(H(s), m => Iso + m.Value + "</span>");
        /// <summary>
        /// A number formatted invariant and shown as a left-to-right island.
        /// </summary>
        private static string Num(double v, string fmt) => L(v.ToString(fmt, IC));

        /// <summary>
        /// Class names here match those written by Build: badge, pill and table row colours are
        /// keyed by the verdict kinds pass, fail, attention and notChecked. The print block resizes
        /// tables and figures for paper.
        /// </summary>
        private const string Css = @"
body{margin:0;background:#F5F5F5;color:#2F3640;font-family:IRANSans,Tahoma,sans-serif;font-size:13px}
.band{background:#404A57;color:#fff;padding:12px 18px}.band .title{font-size:17px;font-weight:bold}.band .sub{color:#D5DCE5;font-size:12px;margin-top:3px}
.band .meta{color:#D5DCE5;font-size:12px;margin-top:6px}main{padding:12px 16px}
.card{background:#fff;border:1px solid #CCCCCC;border-radius:4px;padding:10px 14px;margin-bottom:10px}
.block{page-break-inside:avoid}h2{font-size:15px;margin:2px 0 8px}h3{font-size:13px;margin:10px 0 4px}
.badge{display:inline-block;border-radius:3px;padding:6px 12px;font-weight:bold;font-size:14px;background:#E3E7EC;color:#5F6B7A;margin-bottom:6px}
.badge.pass{background:#D8F0DC;color:#1E7B34}.badge.fail{background:#FAE2DE;color:#B03A2E}.badge.attention{background:#FFF4CC;color:#6B4A00}
.hint{color:#5F6B7A;font-size:12px}.notice{border-right:4px solid #1BA1E2;background:#EAF4FB;padding:5px 9px;margin:4px 0}
.notice.warning{border-color:#E0A000;background:#FFF4CC}.notice.error{border-color:#C0392B;background:#FAE2DE}
.tag{background:#FFE08A;color:#6B4A00;font-size:11px;font-weight:bold;border-radius:3px;padding:1px 6px}
.summary{display:flex;gap:18px;margin:8px 0;flex-wrap:wrap}.summary div{text-align:center}.summary .cap{display:block;color:#5F6B7A;font-size:11.5px}.summary b{font-size:15px}
table.kv{border-collapse:collapse;margin:4px 0}table.kv th{text-align:right;font-weight:normal;color:#5F6B7A;padding:2px 0 2px 14px}table.kv td{padding:2px 8px}
.method li{margin:3px 0}.prop{border-top:1px solid #E3E7EC;padding-top:4px;margin-top:6px}.loads .lb{margin:2px 0}
.pill{font-size:12px;padding:2px 8px;border-radius:3px;background:#E3E7EC;color:#5F6B7A;font-weight:normal}.pill.fail{background:#FAE2DE;color:#B03A2E}
.pill.pass{background:#D8F0DC;color:#1E7B34}.pill.attention{background:#FFF4CC;color:#6B4A00}.reason{color:#5F6B7A}
table.grid{border-collapse:collapse;width:100%;font-size:12px}table.grid th{background:#ECEFF3;font-weight:600;padding:5px;border:1px solid #E3E7EC}
table.grid td{padding:4px 5px;border:1px solid #E3E7EC;text-align:center;white-space:nowrap}table.grid td.verdict{white-space:normal;min-width:120px;text-align:right}
table.grid tr.fail td{background:#FBE9E6}table.grid tr.attention td{background:#FFF8E1}table.grid tr.notChecked td{color:#5F6B7A}
table.grid th .unit{display:block;font-weight:normal;color:#5F6B7A;font-family:""Segoe UI"",Arial,sans-serif;direction:ltr}table.grid td.lim{color:#5F6B7A}
.legend{display:flex;gap:12px;flex-wrap:wrap;margin-bottom:6px;font-size:12px}.legend i{display:inline-block;width:14px;height:10px;margin-left:4px;vertical-align:middle}
.planbox{display:inline-block;vertical-align:top;margin:0 0 8px 8px}
.figs{display:flex;gap:10px;flex-wrap:wrap;align-items:flex-start}figure{margin:0;text-align:center}figcaption{font-size:11.5px;color:#5F6B7A}
table.steps{border-collapse:collapse;width:100%;font-size:12px;margin-top:6px}table.steps th{background:#ECEFF3;padding:4px;border:1px solid #E3E7EC}
table.steps td{border:1px solid #E3E7EC;padding:3px 6px;vertical-align:top}table.steps td:first-child{white-space:nowrap;color:#2F3640}
td.clause{color:#5F6B7A;font-size:11.5px}b.ok{color:#1E7B34}b.ng{color:#B03A2E}b.warn{color:#8A6100}
/* every left-to-right island (numbers, names, clause numbers) in a Latin font: under the Persian font a decimal point painted as a
   comma, while the text itself held a point */
span[dir=ltr]{font-family:""Segoe UI"",Arial,sans-serif}
@media print{body{background:#fff}.card{border-color:#ddd}main{padding:6px 0}table.grid{font-size:9.5px}table.grid th,table.grid td{padding:3px 3px}
/* A4 portrait holds about 720 CSS px: the three drawings of a block wrapped to two rows and pushed its steps onto the next page;
   scaled to one row (each SVG has a viewBox), a block fits one page */
.figs{flex-wrap:nowrap;gap:4px}.figs figure{flex:1 1 0}.figs svg{width:100%;height:auto}
table.steps{font-size:10px}table.steps td{padding:2px 4px}
.planbox{display:block;margin:0 0 6px 0}.planbox svg{max-width:100%;max-height:330px;height:auto}
.planbox,.block{page-break-inside:avoid}}
";
    }
}
