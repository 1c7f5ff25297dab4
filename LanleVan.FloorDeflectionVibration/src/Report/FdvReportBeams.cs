/*
 * Builds HTML fragments for the steel floor beam part of a deflection and vibration report: one
 * property's answers, the method notes, a summary grid and detailed per-beam step blocks. Every
 * method appends to a StringBuilder that the caller supplies, and nothing is kept between calls.
 * Text passes through H, and through L where a left-to-right run sits inside the right-to-left
 * text. Numbers are formatted with the invariant culture. Blocks chooses which groups of beams
 * with identical figures get a detailed block, and Block renders one such group, citing clauses
 * through the nested Clause class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Harvest;
using LanleVan.FloorDeflectionVibration.Ui;

namespace LanleVan.FloorDeflectionVibration.Report
{
    // Formatting pieces for the beams section, the method notes and the per-beam blocks.
    public static class FdvReportBeams
    {
        /// <summary>
        /// HTML-encodes the text, turning null into an empty string, so any caller can pass a
        /// missing value without a null check.
        /// </summary>
        static string H(string s) { return WebUtility.HtmlEncode(s ?? ""); }
        /// <summary>
        /// Wraps encoded text in a span with its own left-to-right direction and isolation, so
        /// formulas, names and numbers keep their order inside right-to-left paragraphs.
        /// </summary>
        static string L(string s) { return "<span dir=\"ltr\" style=\"unicode-bidi: isolate; display: inline-block;\">" + H(s) + "</span>"; }
        /// <summary>
        /// Formats with the invariant culture so the decimal separator is always a dot whatever the
        /// thread culture, then isolates the result as a left-to-right run.
        /// </summary>
        static string Num(double v, string f) { return L(v.ToString(f, IC)); }

        // Beam answers of one property; false when there is nothing to show.
        public static bool Property(StringBuilder sb, FdvPropertyVm p)
        {
            // Nothing is written when the property still shows concrete inputs or has no answers;
            // the false return lets the caller know that no beam content was added.
            if (p.ShowConcreteInputs || !p.HasAnswers) return false;
            // The reason paragraph appears only for a property that cannot be computed and has a
            // non-empty reason.
            if (!p.Computable && p.ReasonText.Length > 0)
                sb.Append("<p class=\"reason\">").Append(FdvReport.P(p.ReasonText)).Append("</p>");
            sb.Append("<p class=\"hint\">").Append(FdvReport.P(p.BeamsText)).Append("</p>");
            sb.Append("<table class=\"kv\">");
            foreach (var g in p.Groups)
                sb.Append("<tr><th>").Append(H(g.Title)).Append("</th><td>").Append(H(g.Options.First(o => o.IsChecked).Label))
                  .Append(g.IsDefault ? " <span class=\"tag\">" + (g.Key == "Shored" ? "از تنظیمات طراحی مختلط ایتبس؛ تأیید نشده" : "پیش‌فرض") + "</span>" : "")
                  .Append("</td></tr>");
            sb.Append("</table></div>");
            return true;
        }

        // Method notes for the beams, as list items.
        public static void Method(StringBuilder sb, FdvViewModel vm)
        {
            // No notes are written when the model has no beams, so the caller's list gets no empty
            // beam items.
            if (!vm.HasBeams) return;
            // The Clause properties already return markup with isolated spans, so they are
            // appended without further encoding.
            sb.Append("<li><b>تیرهای کف فولادی:</b> خیز نسبی هر تیر میان دو گره انتهایی آن، از نمودار لنگر تحلیل مدل (حالت‌های بار خطی، جمع بر پایه نوع الگو: مرده، مرده اضافی، زنده و برف) با ")
              .Append(L("Es = 200000 MPa")).Append(" و لختی مقطع فولادی؛ مدول مدل فقط برای مقایسه چاپ می‌شود: ").Append(Clause.Es).Append("</li>");
            sb.Append("<li><b>روش:</b> خمش به‌اضافه تغییرشکل برشی: ").Append(L("w'' = −M / (Es I)")).Append(" و ").Append(L("")).Append("، ").Append(L("G = Es / 2.6"))
              .Append(" (").Append(Clause.ShearModulus).Append(")؛ ناحیه صلب دو سر تیر نه انحنا دارد و نه کرنش برشی؛ در تیر مختلط، سطح برشی همان جان تیر فولادی است. ")
              .Append(Clause.LimitsPage).Append(" تغییرشکل حداکثر را محدود می‌کند و روش محاسبه آن را تعیین نمی‌کند؛ منظور کردن تغییرشکل برشی برداشت ماست، با پشتوانه ")
              .Append(Clause.ShearParent).Append(" که تفسیر است، نه ضابطه.</li>");
            // Gives the deflection limits for shored and unshored beams, and the doubled limit for
            // cantilevers, as text that matches the checks printed later in each block.
            sb.Append("<li>تیر فولادی و تیر مختلط با شمع: ").Append(L("D + L ≤ L/240")).Append(" و ").Append(L("L ≤ L/360"))
              .Append("؛ تیر مختلط بدون شمع: مرحله 1 (بارهای نوع مرده و بار حین ساخت روی مقطع فولادی) ").Append(L("≤ L/360"))
              .Append("، جمع مراحل ").Append(L("≤ L/240")).Append(" و مرحله 3 (زنده) ").Append(L("≤ L/360"))
              .Append("؛ ").Append(Clause.Limits).Append("؛ طره با دو برابر حد، ").Append(Clause.Cantilever).Append("</li>");
            sb.Append("<li>تیر مختلط: عرض مؤثر دال ").Append(Clause.Width).Append("؛ بتن داخل کنگره‌های عرشه شمرده نمی‌شود، ").Append(Clause.Deck)
              .Append("؛ مقطع تبدیل‌یافته با ").Append(L("n = Es / Ec")).Append(" و ").Append(L("Ec")).Append(" طبق ").Append(FdvReport.Clause.EcClause)
              .Append("، در عملکرد مختلط کامل؛ ").Append(L("I_eq = 0.75 (α I_pos + β I_neg)")).Append("، ").Append(Clause.Ieq)
              .Append("؛ لختی منفی تیر پیوسته همان مقطع فولادی است.</li>");
            sb.Append("<li>مقدار بار حین ساخت را مهندس می‌دهد: آیین‌نامه مقداری چاپ نمی‌کند، ").Append(Clause.Construction)
              .Append("؛ لنگر آن: لنگر بار مرده، به نسبت این بار به وزن عرشه و بار مرده سطحی.</li>");
            // Gives the vibration frequency formula with g in mm/s², matching the 9810 used in the
            // block's vibration step.
            sb.Append("<li>ارتعاش تیر: ").Append(L("f = 0.18 √(g / Δis)")).Append("، ").Append(L("g = 9810 mm/s²")).Append("؛ ").Append(L("Δis"))
              .Append(" تیر مختلط بدون شمع جمع مراحل است و مقدار با همه بارها روی ").Append(L("I_eq")).Append(" کنار آن چاپ می‌شود؛ ").Append(Clause.Vibration).Append("</li>");
            sb.Append("<li>خزش و جمع‌شدگی بتن، ").Append(Clause.Creep).Append(": فقط یادآوری؛ آیین‌نامه روشی چاپ نمی‌کند و ضریبی وارد نشده است.</li>");
            sb.Append("<li>خود دال عرشه محاسبه نمی‌شود؛ ردیف هر پانل عرشه، تیر حاکم آن را نشان می‌دهد.</li>");
        }

        /// <summary>
        /// Writes the beams card: a summary paragraph, an optional construction-load line, and a
        /// grid with one row per beam. Each row's class is its verdict kind, and each row carries
        /// the encoded beam name in a data-beam attribute.
        /// </summary>
        public static void Section(StringBuilder sb, FdvViewModel vm)
        {
            if (!vm.HasBeams) return;
            sb.Append("<section class=\"card\"><h2>تیرهای کف فولادی</h2>");
            sb.Append("<p>").Append(FdvReport.P(vm.BeamSummaryText)).Append("</p>");
            // When construction load is relevant but has no value, a warning states that stage 1
            // and the stage sum of unshored composite beams were not checked.
            if (vm.ShowConstruction)
                sb.Append("<p>بار حین ساخت: ").Append(vm.ConstructionKPa.HasValue
                    ? Num(vm.ConstructionKPa.Value, "0.###") + " " + L("kN/m²") + " <span class=\"hint\">(مقدار بر اساس نظر مهندس طراح)</span>"
                    : "<b class=\"warn\">تعیین نشده</b> <span class=\"hint\">(مرحله 1 و جمع مراحل تیرهای مختلط بدون شمع بررسی نشد)</span>").Append("</p>");
            // The same item list feeds both HeadRows and BodyCells, which keeps the header columns
            // and the body cells in step.
            var items = FdvTableText.BeamItems(true);
            sb.Append("<table class=\"grid\"><thead>").Append(FdvReport.HeadRows(items)).Append("</thead><tbody>");
            foreach (var r in vm.BeamRows)
                sb.Append("<tr class=\"").Append(r.VerdictKind).Append("\" data-beam=\"").Append(H(r.Name)).Append("\">")
                  .Append(FdvReport.BodyCells(items, FdvTableText.BeamCells(r, true))).Append("</tr>");
            sb.Append("</tbody></table></section>");
        }

        // A data- attribute with a round-trip number, empty when there is none.
        static string Data(string k, double? v) { return " data-" + k + "=\"" + (v.HasValue ? v.Value.ToString("R", IC) : "") + "\""; }

        // Key of the figures a block prints; beams sharing it share one block.
        internal static string GroupKey(FdvBeamRow r) { return string.Join("|", new string[] { r.Section, r.Kind, r.Span, r.Stage1, r.Live, r.Total, r.DeltaIs, r.Frequency, r.FrequencyMin, r.VerdictKind }); }

        // At most cap blocks: every failing or attention group and the worst beam of each section property, by severity then ratio.
        public const int MaxBlocks = 30;
        /// <summary>
        /// Rows are grouped by GroupKey, so beams with identical printed figures share one block. A
        /// group is kept if its verdict is fail or attention, or if it holds the beam with the
        /// largest MaxRatio for some section property. Kept groups are sorted by severity and then
        /// by ratio, and at most cap are returned. For example, with group A failing, group B
        /// passing but holding property P's worst beam, and group C passing with no worst beam,
        /// only A and B are returned, with A first.
        /// </summary>
        public static List<BeamBlock> Blocks(FdvViewModel vm, int cap = MaxBlocks)
        {
            // Only rows with a result that was actually checked can have a block. Later code in
            // Block therefore relies on Result being non-null.
            var results = vm.BeamRows.Where(r => r.Result != null && r.Result.Checked).ToList();
            var groups = results.GroupBy(GroupKey).Select(g => g.ToList()).ToList();
            // VerdictKind is part of GroupKey, so every row in a group has the same verdict, and
            // the first row stands for the whole group.
            var pick = new HashSet<string>(groups.Where(g => g[0].VerdictKind == "fail" || g[0].VerdictKind == "attention").Select(g => GroupKey(g[0])));
            // A beam can map to several section properties. A missing ratio counts as 0, and on
            // ties the first row in results wins because the ordering is stable.
            foreach (var e in results.SelectMany(r => r.Mapping.Properties.Select(p => new { p, r })).GroupBy(x => x.p))
            { var f = e.Select(x => x.r).OrderByDescending(r => r.MaxRatio ?? 0).First(); pick.Add(GroupKey(f)); }
            // The ratio used for sorting is the first row's, because MaxRatio is not part of the
            // group key.
            return groups.Where(g => pick.Contains(GroupKey(g[0])))
                .OrderByDescending(g => FdvBeamRow.Severity(g[0].VerdictKind)).ThenByDescending(g => g[0].MaxRatio ?? 0).Take(cap)
                .Select(g => new BeamBlock(g[0], g)).ToList();
        }

        // One block of steps for a representative beam and the beams that share its figures.
        public static void Block(StringBuilder sb, FdvViewModel vm, BeamBlock bb)
        {
            // Short aliases for the representative row's mapping, beam, input, result and
            // composite data. The composite data may be null, so it is read with ?. in the
            // attributes and guarded before the composite steps.
            var r = bb.Row; var m = r.Mapping; var b = m.Beam; var i = m.Input; var res = r.Result; var comp = m.Composite;
            // The data attributes hold round-trip numbers, empty when absent. The ieq attribute is
            // set only for composite input. The dc attribute is set only for a staged result with
            // a construction factor, and the f attribute only when frequency was evaluated. The
            // tot and live attributes fall back to the stage-group and stage-live rows when the
            // plain rows are missing.
            sb.Append("<section class=\"card block\" data-beam-block=\"").Append(H(r.Name)).Append("\"")
              .Append(Data("l", b.LengthMm)).Append(Data("is", i.Is)).Append(Data("ieq", i.Composite ? i.IEq : (double?)null))
              .Append(Data("ipos", comp?.IPos)).Append(Data("be", comp?.Be)).Append(Data("n", comp?.N))
              .Append(Data("dd", res.DeltaDead)).Append(Data("dc", res.Staged && i.ConstructionFactor != null ? res.DeltaConstruction : (double?)null)).Append(Data("dsd", res.DeltaSuperDead))
              .Append(Data("dl", res.DeltaLive)).Append(Data("ds", res.DeltaSnow))
              .Append(Data("s1", Val(Of(SteelCheck.Stage1, res)))).Append(Data("tot", Val(Of(SteelCheck.Total, res) ?? Of(SteelCheck.StageGroup, res)))).Append(Data("live", Val(Of(SteelCheck.Live, res) ?? Of(SteelCheck.StageLive, res))))
              .Append(Data("dis", res.DeltaIs)).Append(Data("f", res.FrequencyStatus == FrequencyStatus.NotEvaluated ? (double?)null : res.Frequency))
              .Append(Data("disq", res.DeltaIsAllOnIeq)).Append(" data-kind=\"").Append(r.VerdictKind).Append("\" data-same=\"").Append(bb.Same.Count.ToString(IC)).Append("\">");

            sb.Append("<h2>تیر ").Append(L(r.Name)).Append(" <span class=\"hint\">").Append(L(r.Section)).Append(" · ").Append(H(r.Kind)).Append("</span> <span class=\"pill ").Append(r.VerdictKind).Append("\">").Append(FdvReport.P(r.Verdict)).Append("</span></h2>");
            // The list of shared beams shows up to 24 names and adds an ellipsis when more exist.
            // The count itself is always the full number.
            if (bb.Same.Count > 1)
                sb.Append("<p class=\"hint\">همین اعداد برای ").Append(L(bb.Same.Count.ToString(IC))).Append(" تیر: ").Append(L(string.Join(", ", bb.Same.Take(24).Select(z => z.Name)))).Append(bb.Same.Count > 24 ? " …" : "").Append("</p>");

            sb.Append("<div class=\"figs\"><figure>").Append(FdvReportSvg.BeamShape(r, 520, 170)).Append("<figcaption>تیر و خیز کل آن در طول دهانه (مقیاس قائم بزرگ‌نمایی شده)</figcaption></figure></div>");

            sb.Append("<table class=\"steps\"><thead><tr><th>گام</th><th>مقدار</th><th>ضابطه</th></tr></thead><tbody>");
            Step("مقطع فولادی", L("A = " + b.AreaMm2.ToString("0", IC) + " mm², I = " + (b.I33 / 1e6).ToString("0.00", IC) + " ×10⁶ mm⁴, d = " + b.DepthMm.ToString("0", IC) + " mm") + " <span class=\"hint\">(مقطع مدل)</span>");
            Step("مدول فولاد", L("Es = 200000 MPa") + " <span class=\"hint\">(در مدل " + L(b.ModelEMpa.ToString("0", IC) + " MPa") + "، فقط برای مقایسه)</span>", "es", Clause.Es);
            var conds = b.Cantilever ? "طره، ریشه در گره " + (b.RootAtStart ? "I" : "J")
                : (b.ReleasedI && b.ReleasedJ ? "دو سر مفصل" : "پیوسته یا در قاب خمشی");
            // The rigid zone factor hint appears only when the factor is positive.
            Step("دهانه و تکیه‌گاه", L("L = " + b.LengthMm.ToString("0", IC) + " mm") + " (" + conds + ")" + (b.RigidZoneFactor > 0 ? " <span class=\"hint\">ضریب ناحیه صلب " + L(b.RigidZoneFactor.ToString("0.##", IC)) + "</span>" : ""));
            // A missing harvest gives an empty case list, so the hint line prints empty instead of
            // failing.
            var names = vm.BeamHarvest?.CasesUsed ?? new List<string>();
            Step("لنگر بیشینه هر دسته بار از تحلیل",
                L("D " + MaxM(b.Dead) + ", SD " + MaxM(b.SuperDead) + ", L " + MaxM(b.Live) + ", S " + MaxM(b.Snow))
                + "<br><span class=\"hint\">" + L(string.Join("; ", names.Select(z => z.Replace("→", "->").Replace("×", "x")))) + "</span>"
                + (b.Cantilever ? "<br>" + L("θ root: D " + b.RootRotationDead.ToString("0.#####", IC) + ", SD " + b.RootRotationSuperDead.ToString("0.#####", IC) + ", L " + b.RootRotationLive.ToString("0.#####", IC) + " rad") : ""));
            // Composite steps need both composite input and composite data; without the data, the
            // block goes straight to shear and the deflections.
            if (i.Composite && comp != null)
            {
                Step("دال و عرض مؤثر", L("tc = " + comp.Tc.ToString("0", IC) + " mm" + (comp.Gap > 0 ? ", hr = " + comp.Gap.ToString("0", IC) + " mm" : "") + ", be = " + comp.BeLeft.ToString("0", IC) + " (" + comp.LeftRule + ") + " + comp.BeRight.ToString("0", IC) + " (" + comp.RightRule + ") = " + comp.Be.ToString("0", IC) + " mm")
                    + " <span class=\"hint\">(" + L(comp.DeckProperty) + "، کنگره‌ها " + (comp.RibsPerpendicular ? "عمود بر تیر" : "موازی تیر") + (comp.Gap > 0 ? "؛ بتن داخل کنگره‌ها شمرده نمی‌شود" : "") + ")</span>",
                    "width", Clause.Width + "؛ " + Clause.Deck);
                Step("مقطع تبدیل‌یافته", L("f′c = " + comp.FcMpa.ToString("0.#", IC) + " MPa, Ec = " + comp.Ec.ToString("0", IC) + " MPa, n = " + comp.N.ToString("0.00", IC) + ", I_pos = " + (comp.IPos / 1e6).ToString("0.0", IC) + " ×10⁶ mm⁴, ȳ = " + comp.YBar.ToString("0", IC) + " mm"),
                    "deck", Clause.Transformed + "؛ " + FdvReport.Clause.EcFor(comp.EcRule));
                // The printed factors follow the equivalent-inertia formula in the method notes:
                // 1.0 and 0 for a simple span, 0.6 and 0.4 otherwise. For example, a simple span
                // with I_pos = 300 ×10⁶ gives 0.75 × 300 = 225 ×10⁶ by that formula.
                Step("لختی معادل", L("α = " + (comp.Simple ? "1.0" : "0.6") + ", β = " + (comp.Simple ? "0" : "0.4") + ", I_neg = I = " + (b.I33 / 1e6).ToString("0.00", IC) + " ×10⁶, I_eq = " + (comp.IEq / 1e6).ToString("0.0", IC) + " ×10⁶ mm⁴"),
                    "ieq", Clause.Ieq);
                var mode = i.Shored ? "با شمع: همه بارها روی " + L("I_eq") : "بدون شمع: مرحله 1 روی مقطع فولادی، مراحل 2 و 3 روی " + L("I_eq");
                Step("شمع‌بندی", mode, "", "");
                // Construction load matters only for unshored beams; without a factor, a warning
                // is shown instead of numbers.
                if (!i.Shored)
                    Step("بار حین ساخت", i.ConstructionFactor == null
                        ? "<b class=\"warn\">تعیین نشده</b>"
                        : L("q_c / q_D = " + i.ConstructionFactor.Value.ToString("0.000", IC) + " (q_D = " + comp.QDeadAreaKPa.ToString("0.00", IC) + " kPa), Δc = " + res.DeltaConstruction.ToString("0.00", IC) + " mm"),
                        "construction", Clause.Construction);
            }
            // The shear step appears only when the result includes shear deformation, and for
            // composite beams it notes that the shear area is the steel web.
            if (res.ShearIncluded)
                Step("تغییرشکل برشی", L("As2 = " + i.ShearAreaMm2.ToString("0", IC) + " mm², G = " + res.ShearModulusMpa.ToString("0", IC) + " MPa, Δ shear = " + res.TotalShearMm.ToString("0.00", IC) + " mm")
                   + " <span class=\"hint\">(" + (i.Composite ? "جان تیر فولادی؛ " : "") + "سهم برش در خیز کل)</span>", "shear", Clause.ShearModulus);
            foreach (var n in m.Notes) Step("یادداشت", FdvReport.P(n));
            Step("خیز هر دسته بار", L("Δ(D) = " + res.DeltaDead.ToString("0.00", IC) + " (I = " + (res.IDead / 1e6).ToString("0.0", IC) + " ×10⁶), Δ(SD) = " + res.DeltaSuperDead.ToString("0.00", IC) + ", Δ(L) = " + res.DeltaLive.ToString("0.00", IC) + ", Δ(S) = " + res.DeltaSnow.ToString("0.00", IC) + " mm"));
            // A check that is not Stage1, StageGroup, Live or Total gets the stage 3 live label. A
            // status that is neither Pass nor Fail is shown as the construction-load warning.
            foreach (var x in res.Rows)
            {
                string what = x.Check == SteelCheck.Stage1 ? "مرحله 1" : x.Check == SteelCheck.StageGroup ? "جمع مراحل 1، 2 و 3" : x.Check == SteelCheck.Live ? "خیز آنی بار زنده" : x.Check == SteelCheck.Total ? "خیز مرده و زنده" : "مرحله 3 (زنده)";
                string status = x.Status == SteelRowStatus.Pass ? "<b class=\"ok\">قبول</b>" : x.Status == SteelRowStatus.Fail ? "<b class=\"ng\">مردود</b>" : "<b class=\"warn\">بار حین ساخت تعیین نشده</b>";
                // An unevaluated row shows a dash in place of the deflection. A limit factor above
                // 1 adds the doubling mark and the cantilever note. A positive SubSpan prints the
                // sub-span length used.
                Step(what, L((x.Status == SteelRowStatus.NotEvaluated ? "—" : x.Deflection.ToString("0.00", IC)) + " / " + x.Limit.ToString("0.00", IC) + " mm (L/" + x.Divisor.ToString("0", IC) + (res.LimitFactor > 1 ? " x 2" : "") + (x.SubSpan > 0 ? ", L = " + x.SpanMm.ToString("0", IC) + " mm" : "") + ")") + " " + status, "limits", Clause.Limits + (res.LimitFactor > 1 ? "؛ " + Clause.Cantilever : ""));
            }
            // A frequency status that is neither Pass nor Fail is labelled as outside the clause's
            // range. The comparison line on I_eq appears only when that deflection exists, and a
            // missing comparison frequency prints as 0.
            if (res.FrequencyStatus != FrequencyStatus.NotEvaluated)
                Step("ارتعاش", L("Δis = " + res.DeltaIs.ToString("0.00", IC) + " mm, f = 0.18 √(9810 / Δis) = " + res.Frequency.ToString("0.00", IC) + " Hz, f_min = " + res.FrequencyMinimum.ToString("0.0", IC) + " Hz") + " " + (res.FrequencyStatus == FrequencyStatus.Pass ? "<b class=\"ok\">قبول</b>" : res.FrequencyStatus == FrequencyStatus.Fail ? "<b class=\"ng\">مردود</b>" : "<b class=\"warn\">خارج از دامنه بند</b>") + (res.DeltaIsAllOnIeq == null ? "" : "<br><span class=\"hint\">با همه بارها روی " + L("I_eq") + ": " + L("Δis = " + res.DeltaIsAllOnIeq.Value.ToString("0.00", IC) + " mm, f = " + (res.FrequencyAllOnIeq ?? 0).ToString("0.00", IC) + " Hz") + " (برای مقایسه)</span>"), "vibration", Clause.Vibration);
            else
                Step("ارتعاش", "بررسی نشد: کاربری تعیین نشده", "vibration", Clause.Vibration);
            // The creep and shrinkage reminder is written in every block, since no factor for it
            // enters the calculation.
            Step("خزش و جمع‌شدگی", "یادآوری: آیین‌نامه روشی چاپ نمی‌کند؛ در این محاسبه وارد نشده است.", "creep", Clause.Creep);
            sb.Append("</tbody></table></section>");

            // The label and value are appended as given, so callers must pass encoded text or
            // markup. The data-cl key is added only when it is non-empty.
            void Step(string what, string value, string key = "", string clause = "")
                => sb.Append("<tr><td>").Append(what).Append("</td><td>").Append(value).Append("</td><td class=\"clause\"").Append(key.Length > 0 ? " data-cl=\"" + key + "\"" : "").Append(">").Append(clause).Append("</td></tr>");
        }

        // Clause numbers for the beam section and blocks.
        public static class Clause
        {
            /// <summary>
            /// Each clause number goes in an isolated left-to-right span so its hyphenated digits
            /// keep their order inside right-to-left text.
            /// </summary>
            static string F(string n) => "<span dir=\"ltr\" style=\"unicode-bidi: isolate; display: inline-block;\">" + n + "</span>";
            public static string Limits { get { return "بند " + F("10-2-10-2"); } }
            public static string Cantilever { get { return "تبصره 2 بند " + F("10-2-10-2"); } }
            public static string Creep { get { return "تبصره 1 بند " + F("10-2-10-2"); } }
            public static string Vibration { get { return "بند " + F("10-2-10-4") + "، جدول " + F("10-2-10-1") + "، رابطه " + F("10-2-10-1"); } }
            public static string Width { get { return "بند " + F("10-2-8-3-1") + " الف"; } }
            public static string Deck { get { return "بند " + F("10-2-8-3-3") + " (عرشه فولادی)"; } }
            public static string Ieq { get { return "بند " + F("10-2-8-3-4") + "، رابطه " + F("10-2-8-23"); } }
            public static string Es { get { return "فصل " + F("10-1") + " (مدول الاستیسیته فولاد)"; } }
            public static string Transformed { get { return "تعریف مقطع تبدیل‌یافته، فصل " + F("10-1"); } }
            public static string Construction { get { return "مبحث ششم، بند " + F("6-5-1") + " (بار حین ساخت)"; } }
            public static string ShearModulus { get { return "علائم رابطه " + F("10-2-4-7") + "، صفحه " + F("71"); } }   // G = E/2.6
            public static string LimitsPage { get { return "بند " + F("10-2-10-2") + "، صفحه " + F("244"); } }
            public static string ShearParent { get { return F("AISC 360-16") + "، شرح بند " + F("L3"); } }
        }

        // Order of the clause keys used in a block.
        public static readonly string[] BlockClauseOrder = { "es", "width", "deck", "ieq", "construction", "shear", "limits", "vibration", "creep" };
        /// <summary>
        /// Shared by every formatter here so report numbers never depend on the machine's culture.
        /// </summary>
        static readonly System.Globalization.CultureInfo IC = System.Globalization.CultureInfo.InvariantCulture;
        /// <summary>
        /// Returns the first row for that check, or null when the result has none.
        /// </summary>
        static SteelRow Of(SteelCheck k, SteelBeamResult r) { return r.Rows.FirstOrDefault(z => z.Check == k); }
        /// <summary>
        /// Null for a missing or unevaluated row, which makes the matching data attribute empty.
        /// </summary>
        static double? Val(SteelRow z) { return z != null && z.Status != SteelRowStatus.NotEvaluated ? z.Deflection : (double?)null; }
        /// <summary>
        /// A missing diagram prints a dash. Otherwise the largest absolute moment is divided by 1e6
        /// and labelled in kN·m; for example, 45,600,000 prints as 45.60 kN·m. Max throws on an
        /// empty diagram.
        /// </summary>
        static string MaxM(MomentDiagram d) { return d == null ? "—" : (d.M.Select(Math.Abs).Max() / 1e6).ToString("0.00", IC) + " kN·m"; }
    }
}
