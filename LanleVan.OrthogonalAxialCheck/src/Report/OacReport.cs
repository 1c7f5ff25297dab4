/*
 * Builds a standalone right-to-left HTML report from an OacViewModel, with its stylesheet embedded
 * and its plan and bar figures drawn as inline SVG. Build writes the sections in a fixed order:
 * the header band, the building verdict card, the inputs and method card, the grid with one row
 * per column, and then one detail block for each confirmed row marked for detailing. All model
 * text passes through one of four helpers before it reaches the builder. H encodes it, L makes it
 * a left-to-right island, P isolates hyphenated digit runs, and M renders a Mixed segment by
 * segment. Block assembles each detail card from Lines, GoverningEnd, Sketch and Bars, and KvLine
 * carries the label, value and clause triples those cards print.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using LanleVan.OrthogonalAxialCheck.Engine;
using LanleVan.OrthogonalAxialCheck.Evaluation;
using LanleVan.OrthogonalAxialCheck.Harvest;
using LanleVan.OrthogonalAxialCheck.Ui;
using Dalnoro.FeatureKit.Report.Word;

namespace LanleVan.OrthogonalAxialCheck.Report
{
    // A standalone HTML document, its language Persian.
    public static class OacReport
    {
        /// <summary>
        /// Opening tag of a left-to-right island that is bidi-isolated from the surrounding Persian
        /// text. L and P always close it with "&lt;/span&gt;", and the span[dir=ltr] rule in Css
        /// sets a Latin font for every such island.
        /// </summary>
        public const string Iso = "<span dir=\"ltr\" style=\"unicode-bidi: isolate; display: inline-block;\">";
        // A hyphen between digits is a bidi separator: inside an RTL paragraph a run such as
        // «1-13» can be painted out of order; the run is isolated whole, never per piece.
        static readonly Regex Hyphenated = new Regex(@"(?<![\w۰-۹])([0-9۰-۹]+(?:-[0-9۰-۹]+)+)(?![\w۰-۹])", RegexOptions.Compiled);
        /// <summary>
        /// The whole stylesheet is embedded, so the file needs no other assets. Build supplies
        /// several class names straight from the model: badge pass/fail from BadgeKind, notice
        /// warning/error from notice Kind, and grid row required/margin from VerdictKind and
        /// IsMargin. The print block shrinks the grid so it fits an A4 portrait page. Because this
        /// is a verbatim string, each doubled quote around Segoe UI becomes a single quote in the
        /// output.
        /// </summary>
        const string Css = @"
body{margin:0;background:#F5F5F5;color:#2F3640;font-family:IRANSans,Tahoma,sans-serif;font-size:13px}
.band{background:#404A57;color:#fff;padding:12px 18px}.band .title{font-size:17px;font-weight:bold}.band .sub{color:#D5DCE5;font-size:12px;margin-top:3px}
.band .meta{color:#D5DCE5;font-size:12px;margin-top:6px}main{padding:12px 16px}
.card{background:#fff;border:1px solid #CCCCCC;border-radius:4px;padding:10px 14px;margin-bottom:10px;page-break-inside:avoid}
h2{font-size:15px;margin:2px 0 8px}h3{font-size:13px;margin:10px 0 4px}
.badge{display:inline-block;border-radius:3px;padding:6px 12px;font-weight:bold;font-size:14px;background:#E3E7EC;color:#5F6B7A;margin-bottom:6px}
.badge.pass{background:#D8F0DC;color:#1E7B34}.badge.fail{background:#FAE2DE;color:#B03A2E}
.hint{color:#5F6B7A;font-size:12px}.notice{border-right:4px solid #1BA1E2;background:#EAF4FB;padding:5px 9px;margin:4px 0}
.notice.warning{border-color:#E0A000;background:#FFF4CC}.notice.error{border-color:#C0392B;background:#FAE2DE}
table.grid{border-collapse:collapse;width:100%;font-size:12px}table.grid th{background:#ECEFF3;font-weight:600;padding:5px;border:1px solid #E3E7EC}
table.grid td{padding:4px 5px;border:1px solid #E3E7EC;text-align:center}table.grid tr.required td{background:#FBE9E6}table.grid tr.margin td{background:#FFF4CC}
table.grid td{white-space:nowrap}table.grid td.verdict{white-space:normal;min-width:110px;text-align:right}
.sec div{max-width:150px;overflow:hidden;white-space:nowrap;text-overflow:ellipsis;direction:ltr;text-align:left}
/* the box runs left to right so the ellipsis cuts the END of the list: in an RTL cell it cut the START («5X16T0, ...») */table.small{width:auto}
/* on A4, a long section list took the width, the verdict wrapped into eight lines and the label C12-3 broke */
table.triggers td{text-align:right;white-space:normal}table.triggers tr.yes td:last-child{color:#B03A2E;font-weight:bold}
table.kv{border-collapse:collapse}table.kv th{text-align:right;font-weight:normal;color:#5F6B7A;padding:2px 0 2px 14px}table.kv td{padding:2px 8px}
td.clause{color:#5F6B7A;font-size:11.5px}.summary{display:flex;gap:18px;margin:8px 0}.summary div{text-align:center}.summary .cap{display:block;color:#5F6B7A;font-size:11.5px}
.summary b{font-size:15px}.method li{margin:2px 0}.cols{display:flex;gap:16px;flex-wrap:wrap}.lines{flex:1 1 420px}.figs{display:flex;gap:10px;align-items:flex-start}
.pill{font-size:12px;padding:2px 8px;border-radius:3px;background:#E3E7EC;color:#5F6B7A}.pill.required{background:#FAE2DE;color:#B03A2E}.pill.notRequired{background:#D8F0DC;color:#1E7B34}
.reason{color:#5F6B7A}
/* every left-to-right island (numbers, names, clause numbers) in a Latin font: under the Persian font a decimal point painted as a
   comma («1323,3»), while the text itself held a point */
span[dir=ltr]{font-family:""Segoe UI"",Arial,sans-serif}
@media print{body{background:#fff}.card{border-color:#ddd}main{padding:6px 0}
/* A4 portrait holds about 720 CSS px: the wide table cut its verdict column at 31 rows */
table.grid{font-size:9.5px}table.grid th,table.grid td{padding:3px 3px}.sec div{max-width:105px}}
";

        /// <summary>
        /// Encodes text for HTML and turns null into an empty string, so a missing model value
        /// prints nothing instead of failing.
        /// </summary>
        static string H(string s) => WebUtility.HtmlEncode(s ?? "");

        /// <summary>
        /// Wraps the whole encoded value in one island, which suits labels, numbers and section
        /// lists that must read left to right as a unit. A null value gives an empty span.
        /// </summary>
        static string L(string s) => Iso + H(s) + "</span>";

        /// <summary>
        /// Encodes the text first and then runs the regex on the encoded text. Encoding leaves
        /// digits and hyphens alone, so the matches are the same runs, and the inserted tags are
        /// never encoded themselves. For example, in "1-13 and 2-4" each run gets its own span,
        /// while "C12-3" stays as it is because a word character comes right before the digits.
        /// </summary>
        public static string P(string s) => Hyphenated.Replace(H(s), m => Iso + m.Value + "</span>");

        /// <summary>
        /// Renders the segments in order. Text segments stay in the right-to-left flow, encoded
        /// only, and every other segment becomes its own left-to-right island.
        /// </summary>
        static string M(Mixed m) => string.Concat(m.Select(p => p.Kind == SegKind.Text ? H(p.Value) : L(p.Value)));

        /// <summary>
        /// Every number written into SVG attributes is formatted with this culture, so the decimal
        /// separator is a period whatever the thread culture is.
        /// </summary>
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        /// <summary>
        /// A null vm throws ArgumentNullException. The now argument is used only for the date shown
        /// in the header.
        /// </summary>
        public static string Build(OacViewModel vm, DateTime now)
        {
            if (vm == null) throw new ArgumentNullException("vm");
            var sb = new StringBuilder();
            // The root element declares Persian and dir rtl, so the whole page lays out right to
            // left, and only L/P/M islands run the other way.
            sb.Append("<!doctype html><html lang=\"fa\" dir=\"rtl\"><head><meta charset=\"utf-8\"><title>")
              .Append(H("کنترل ضابطه 20 درصد ظرفیت محوری ستون")).Append("</title><style>").Append(Css)
              .Append("</style></head><body>");

            // The model name and the date go into islands so their Latin letters and digits keep
            // their order.
            sb.Append("<header class=\"band\"><div class=\"title\">").Append(M(OacReportText.Heading)).Append("</div>")
              .Append("<div class=\"sub\">").Append(H(vm.Subtitle)).Append("</div>")
              .Append("<div class=\"meta\">").Append(H("مدل")).Append(": ").Append(L(vm.ModelName))
              .Append(" &nbsp; ").Append(H("تاریخ")).Append(": ").Append(L(OacReportText.Date(now))).Append("</div></header>");

            sb.Append("<main>");

            // The verdict for the building: the badge, the trigger table, the summary figures and the notices.
            sb.Append("<section class=\"card\"><h2>").Append(H("نتیجه برای ساختمان")).Append("</h2>")
              .Append("<div class=\"badge ").Append(vm.BadgeKind).Append("\">").Append(P(vm.BadgeText)).Append("</div>")
              .Append("<p class=\"hint\">").Append(M(OacReportText.TriggersIntroFor(vm))).Append("</p>")
              .Append("<table class=\"grid triggers\"><thead><tr>")
              .Append(string.Concat(OacReportText.TriggerHeaders.Select(h => "<th>" + H(h) + "</th>")))
              .Append("</tr></thead><tbody>");
            // Each trigger becomes one table row. Trigger turns its nullable Applies flag into the
            // row class.
            foreach (TriggerLine e in OacReportText.Triggers(vm))
                Trigger(sb, e.Letter, e.Condition, e.Here, e.Applies);
            sb.Append("</tbody></table>");
            // Each summary tuple gives a caption and a value. The value sits in an island under
            // its caption.
            sb.Append("<div class=\"summary\">");
            foreach (var line in OacReportText.Summary(vm))
                sb.Append("<div><span class=\"cap\">").Append(H(line.Item1)).Append("</span><b>")
                  .Append(L(line.Item2)).Append("</b></div>");
            sb.Append("</div>");
            // notice.Kind is used directly as a CSS class. Only warning and error have their own
            // colours, and any other kind gets the default blue notice style.
            foreach (OacNotice notice in vm.Notices)
                sb.Append("<div class=\"notice ").Append(notice.Kind).Append("\">").Append(P(notice.Text)).Append("</div>");
            sb.Append("</section>");

            // The inputs and the method.
            sb.Append("<section class=\"card\"><h2>").Append(H("داده\u200Cها و روش")).Append("</h2><table class=\"kv\">");
            // Each input pairs a plain label with a Mixed value rendered by M.
            foreach (var input in OacReportText.Inputs(vm))
                sb.Append("<tr><th>").Append(H(input.Item1)).Append("</th><td>").Append(M(input.Item2)).Append("</td></tr>");
            sb.Append("</table><ul class=\"method\">");
            // Each method step is a Mixed and becomes one list item.
            foreach (Mixed step in OacReportText.MethodFor(vm))
                sb.Append("<li>").Append(M(step)).Append("</li>");
            sb.Append("</ul></section>");

            // Every column, one row each.
            sb.Append("<section class=\"card\"><h2>").Append(H("همه ستون\u200Cها")).Append("</h2><table class=\"grid\"><thead><tr>")
              .Append(string.Concat(OacReportText.StackLeadHeaders(vm.PerStorey).Select(h => "<th rowspan=\"2\">" + H(h) + "</th>")))
              .Append(string.Concat(OacReportText.StackGroupsFor(vm.PerStorey).Select(g => "<th colspan=\"" + g.Item2.Length.ToString() + "\">" + H(g.Item1) + "</th>")))
              .Append(string.Concat(OacReportText.StackTailHeaders.Select(h => "<th rowspan=\"2\">" + H(h) + "</th>")))
              .Append("</tr><tr>")
              .Append(string.Concat(OacReportText.StackGroupsFor(vm.PerStorey).SelectMany(g => g.Item2).Select(h => "<th>" + H(h) + "</th>")))
              .Append("</tr></thead><tbody>");
            // The number of cells in each row must match the two-row header built from
            // StackLeadHeaders(vm.PerStorey), StackGroupsFor(vm.PerStorey) and StackTailHeaders.
            // The governing-storey cell is written only when PerStorey is false, so a column added
            // here also needs its header added there.
            foreach (OacRow row in vm.GridRows)
            {
                // The row class combines VerdictKind with an optional margin class. The label is
                // repeated in data-row. The sections cell puts the full list in its title
                // attribute, because the .sec div cuts off the visible text.
                sb.Append("<tr class=\"").Append(row.VerdictKind).Append(row.IsMargin ? " margin" : "")
                  .Append("\" data-row=\"").Append(H(row.Label)).Append("\">")
                  .Append("<td>").Append(L(row.Label)).Append("</td><td>").Append(L(row.StoreyOrCount)).Append("</td>")
                  .Append("<td class=\"sec\"><div title=\"").Append(H(row.Sections)).Append("\">").Append(L(row.Sections)).Append("</div></td>")
                  .Append("<td>").Append(L(row.PhiPnc)).Append("</td><td>").Append(L(row.PhiPnt)).Append("</td>")
                  .Append("<td>").Append(L(row.DemandX)).Append("</td><td>").Append(L(row.DemandY)).Append("</td>")
                  .Append("<td>").Append(L(row.RatioXc)).Append("</td><td>").Append(L(row.RatioXt)).Append("</td>")
                  .Append("<td>").Append(L(row.RatioYc)).Append("</td><td>").Append(L(row.RatioYt)).Append("</td>")
                  .Append("<td>").Append(L(row.GoverningCaseCell)).Append("</td>")
                  .Append(vm.PerStorey ? "" : "<td>" + L(row.GoverningStoryCell) + "</td>")
                  .Append("<td>").Append(H(OacReportText.IntersectionState(row))).Append("</td>")
                  .Append("<td class=\"verdict\">").Append(P(row.VerdictText)).Append("</td></tr>");
            }
            // The units note and the detail note follow the grid as hint paragraphs.
            sb.Append("</tbody></table><p class=\"hint\">").Append(H(OacReportText.UnitsNote(vm.Units)))
              .Append("</p><p class=\"hint\">").Append(H(OacReportText.DetailNote(vm))).Append("</p></section>");

            // A detail block for every confirmed column the report details.
            foreach (OacRow row in vm.Rows.Where(r => r.IsConfirmed && r.DetailInReport))
                Block(sb, row, OacReportText.RequiredStoreysLine(vm, row));

            // Once every detail block has been appended, the document is closed and returned as
            // one string.
            sb.Append("</main></body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Maps the three-state flag to a class: true gives yes, false gives no, null gives na.
        /// Only yes is styled, with its last cell shown in red bold. The letter and condition are
        /// encoded plainly, while the here text goes through P because it may hold digit ranges.
        /// </summary>
        static void Trigger(StringBuilder sb, string letter, string condition, string here, bool? applies)
        {
            string cls = applies == true ? "yes" : applies == false ? "no" : "na";
            sb.Append("<tr class=\"").Append(cls).Append("\"><td>").Append(H(letter))
              .Append("</td><td>").Append(H(condition))
              .Append("</td><td>").Append(P(here)).Append("</td></tr>");
        }

        /// <summary>
        /// Writes one detail card for a row using its governing result. The four raw ratio strings
        /// are also stored as data attributes on the section. When storeysLine is null, that
        /// paragraph is left out.
        /// </summary>
        static void Block(StringBuilder sb, OacRow r, Mixed storeysLine)
        {
            ObjectResult result = OacReportText.Governing(r);
            ColumnObjectData col = result.Column;
            sb.Append("<section class=\"card block\" data-block=\"").Append(H(r.Label))
              .Append("\" data-xc=\"").Append(H(r.RatioXc)).Append("\" data-xt=\"").Append(H(r.RatioXt))
              .Append("\" data-yc=\"").Append(H(r.RatioYc)).Append("\" data-yt=\"").Append(H(r.RatioYt)).Append("\">")
              .Append("<h2>").Append(H("ستون ")).Append(L(r.Label))
              .Append(" <span class=\"pill ").Append(r.VerdictKind).Append("\">").Append(P(r.VerdictText)).Append("</span></h2>")
              .Append("<p>").Append(M(OacReportText.GoverningLine(col))).Append("</p>")
              .Append(storeysLine == null ? "" : "<p class=\"storeys\">" + M(storeysLine) + "</p>")
              .Append("<div class=\"cols\"><div class=\"lines\">");

            // The check runs in this order: a capacity that was not computed prints only its
            // reason, then a steel column gets steel lines, then a concrete column gets concrete
            // lines. A computed column with neither section type prints no capacity table.
            if (!result.Capacity.IsComputed)
                sb.Append("<p class=\"reason\">").Append(H("بررسی نشد: ")).Append(P(result.Capacity.NotComputed)).Append("</p>");
            else if (col.Steel != null)
                Lines(sb, "ظرفیت محوری (فولاد)", OacReportText.SteelLines(col.Steel, result.Capacity, r.Units));
            else if (col.Concrete != null)
                Lines(sb, "ظرفیت محوری (بتن)", OacReportText.ConcreteLines(col.Concrete, result.Capacity, r.Units));

            // The seismic axial demand table always has two rows, one for X and one for Y, each
            // with a label, a Mixed value and a clause reference.
            sb.Append("<h3>").Append(H("نیروی محوری زلزله")).Append("</h3><table class=\"kv\">");
            var demands = new[]
            {
                OacReportText.DemandLine("امتداد X", result.X, r.Units),
                OacReportText.DemandLine("امتداد Y", result.Y, r.Units)
            };
            // Each demand row has three cells, laid out the same way as the rows Lines writes.
            foreach (KvLine k in demands)
                sb.Append("<tr><th>").Append(H(k.Label)).Append("</th><td>").Append(M(k.Value))
                  .Append("</td><td class=\"clause\">").Append(M(k.Clause)).Append("</td></tr>");

            // A small ratio table shows the X and Y rows under the RatioHeaders columns, with each
            // ratio in an island.
            sb.Append("</table><h3>").Append(H("نسبت\u200Cها")).Append("</h3><table class=\"grid small\"><thead><tr>")
              .Append(string.Concat(OacReportText.RatioHeaders.Select(h => "<th>" + H(h) + "</th>")))
              .Append("</tr></thead><tbody>")
              .Append("<tr><td>").Append(H("امتداد X")).Append("</td><td>").Append(L(r.RatioXc)).Append("</td><td>").Append(L(r.RatioXt)).Append("</td></tr>")
              .Append("<tr><td>").Append(H("امتداد Y")).Append("</td><td>").Append(L(r.RatioYc)).Append("</td><td>").Append(L(r.RatioYt)).Append("</td></tr></tbody></table>")
              .Append("</div><div class=\"figs\">");

            // The plan sketch shows the joint end picked by GoverningEnd. The sketch and the bar
            // chart sit side by side in the figs box.
            var end = GoverningEnd(col);
            sb.Append(Sketch(end, r.Label)).Append(Bars(r)).Append("</div></div>");

            // Proposal reasons are printed only when at least one exists. They are worded for the
            // edition given by IsEd5 and joined with the Persian semicolon.
            if (col.Proposal != null && col.Proposal.Reasons.Count > 0)
                sb.Append("<p class=\"hint\">")
                  .Append(P(string.Join("؛ ", OacEdition.Reasons(col.Proposal.Reasons, r.IsEd5))))
                  .Append("</p>");
            sb.Append("</section>");
        }

        /// <summary>
        /// Writes a heading and a key-value table with one row per line. Each row has three cells:
        /// a plain label, a Mixed value and a Mixed clause.
        /// </summary>
        static void Lines(StringBuilder sb, string heading, IReadOnlyList<KvLine> lines)
        {
            sb.Append("<h3>").Append(H(heading)).Append("</h3><table class=\"kv\">");
            foreach (KvLine line in lines)
                sb.Append("<tr><th>").Append(H(line.Label)).Append("</th><td>").Append(M(line.Value))
                  .Append("</td><td class=\"clause\">").Append(M(line.Clause)).Append("</td></tr>");
            sb.Append("</table>");
        }

        // The end whose lateral members run along at least two plan axes; failing that, the first end.
        public static IReadOnlyList<JointMember> GoverningEnd(ColumnObjectData col)
        {
            // Only members that resist lateral load count, and axes are counted once each. For
            // example, lateral members on axes A, A and B give two distinct axes, so that end is
            // returned. If no end qualifies, the first end is used, and if there are no ends, an
            // empty list is returned, so Sketch draws only the column square.
            foreach (List<JointMember> end in col.Ends)
                if (end.Where(m => m.ResistsLateral).Select(m => m.Axis).Distinct().Count() >= 2)
                    return end;
            return col.Ends.FirstOrDefault() ?? new List<JointMember>();
        }

        /// <summary>
        /// Draws a 220 by 220 plan view with the column at the centre and each member reaching out
        /// along its direction. The extra 20 px strip at the bottom of the 240 px height holds the
        /// label.
        /// </summary>
        public static string Sketch(IReadOnlyList<JointMember> members, string label)
        {
            // Every member is drawn relative to the centre point (110, 110). Its far end lies
            // Reach px along its direction, so direction (1, 0) ends at (192, 110).
            const double Centre = 110, Reach = 82;
            // Sketch coordinates keep at most one decimal, using the invariant culture.
            string F(double v) => v.ToString("0.#", IC);

            var sb = new StringBuilder();
            sb.Append("<svg class=\"sketch\" data-sketch=\"").Append(H(label))
              .Append("\" width=\"220\" height=\"240\" viewBox=\"0 0 220 240\" xmlns=\"http://www.w3.org/2000/svg\" direction=\"ltr\">")
              .Append("<rect x=\"0\" y=\"0\" width=\"220\" height=\"220\" fill=\"#FBFCFD\" stroke=\"#E1E6EC\"/>")
              .Append("<text x=\"212\" y=\"214\" font-size=\"10\" fill=\"#7B8794\" text-anchor=\"end\" font-family=\"Segoe UI\">X →</text>")
              .Append("<text x=\"8\" y=\"14\" font-size=\"10\" fill=\"#7B8794\" font-family=\"Segoe UI\">↑ Y</text>");

            foreach (JointMember member in members)
            {
                // The direction comes from OacFigureGeometry, and (x, y) is the far end of the
                // member.
                var (dx, dy) = OacFigureGeometry.Direction(member);
                double x = Centre + Reach * dx;
                double y = Centre + Reach * dy;
                // A wall passes through the column, so it is drawn from the opposite point to the
                // far point. For direction (1, 0) that runs from (28, 110) to (192, 110) as one
                // thick grey stroke.
                if (member.Kind == MemberKind.Wall)
                {
                    sb.Append("<line class=\"wall\" x1=\"").Append(F(Centre - Reach * dx)).Append("\" y1=\"").Append(F(Centre - Reach * dy))
                      .Append("\" x2=\"").Append(F(x)).Append("\" y2=\"").Append(F(y))
                      .Append("\" stroke=\"#9AA5B1\" stroke-width=\"10\"/>");
                }
                else if (member.Kind == MemberKind.Brace)
                {
                    // A brace is drawn as two parallel lines either side of its axis.
                    double ox = -dy * 3;
                    // The offset (−dy·3, dx·3) is perpendicular to the direction. For direction
                    // (1, 0) it is (0, 3), so the two brace lines run at y 113 and y 107.
                    double oy = dx * 3;
                    sb.Append("<line class=\"brace\" x1=\"").Append(F(Centre + ox)).Append("\" y1=\"").Append(F(Centre + oy))
                      .Append("\" x2=\"").Append(F(x + ox)).Append("\" y2=\"").Append(F(y + oy))
                      .Append("\" stroke=\"#1BA1E2\" stroke-width=\"2\"/>")
                      .Append("<line x1=\"").Append(F(Centre - ox)).Append("\" y1=\"").Append(F(Centre - oy))
                      .Append("\" x2=\"").Append(F(x - ox)).Append("\" y2=\"").Append(F(y - oy))
                      .Append("\" stroke=\"#1BA1E2\" stroke-width=\"2\"/>");
                }
                else if (member.MomentReleasedHere)
                {
                    // A member whose moment is released at this end gets a dashed line starting 18
                    // px out and a hinge circle of radius 4 centred 14 px out. The dash therefore
                    // begins right at the circle's outer edge.
                    sb.Append("<line class=\"pinned\" x1=\"").Append(F(Centre + 18 * dx)).Append("\" y1=\"").Append(F(Centre + 18 * dy))
                      .Append("\" x2=\"").Append(F(x)).Append("\" y2=\"").Append(F(y))
                      .Append("\" stroke=\"#7B8794\" stroke-width=\"2\" stroke-dasharray=\"6 4\"/>")
                      .Append("<circle class=\"hinge\" cx=\"").Append(F(Centre + 14 * dx)).Append("\" cy=\"").Append(F(Centre + 14 * dy))
                      .Append("\" r=\"4\" fill=\"white\" stroke=\"#7B8794\" stroke-width=\"1.5\"/>");
                }
                else
                {
                    // A moment-connected member is drawn as a solid dark line from the centre to
                    // its far end.
                    sb.Append("<line class=\"moment\" x1=\"").Append(F(Centre)).Append("\" y1=\"").Append(F(Centre))
                      .Append("\" x2=\"").Append(F(x)).Append("\" y2=\"").Append(F(y))
                      .Append("\" stroke=\"#2F3640\" stroke-width=\"3.5\"/>");
                }
                // The member name sits 92 px out, 10 px past the line's end, with a 3 px baseline
                // nudge so the text is vertically centred on the direction.
                sb.Append("<text x=\"").Append(F(Centre + 92 * dx)).Append("\" y=\"").Append(F(Centre + 92 * dy + 3))
                  .Append("\" font-size=\"9.5\" fill=\"#5F6B7A\" text-anchor=\"middle\" font-family=\"Segoe UI\">")
                  .Append(H(member.Name)).Append("</text>");
            }

            // The 16 px column square starts at 102, which centres it on 110. It is drawn after
            // the members so it covers where their lines meet.
            sb.Append("<rect x=\"").Append(102d.ToString(IC)).Append("\" y=\"").Append(102d.ToString(IC))
              .Append("\" width=\"16\" height=\"16\" fill=\"#404A57\"/>")
              .Append("<text x=\"110\" y=\"236\" font-size=\"10\" fill=\"#5F6B7A\" text-anchor=\"middle\" font-family=\"Segoe UI\">")
              .Append(H(label)).Append("</text></svg>");
            return sb.ToString();
        }

        /// <summary>
        /// Draws the four ratios in the fixed order xc, xt, yc, yt, against a dashed 0.20 threshold
        /// line. OacFigureGeometry supplies the layout, the scale maximum and the fill colour, and
        /// Y maps a ratio onto the plot's vertical coordinate.
        /// </summary>
        public static string Bars(OacRow r)
        {
            const double Left = OacFigureGeometry.BarsLeft, Top = OacFigureGeometry.BarsTop, Width = OacFigureGeometry.BarsWidth;
            double plot = OacFigureGeometry.BarsPlot;
            var bars = new (string Key, string Label, double Value)[]
            {
                ("xc", OacReportText.BarLabels[0], r.RatioXcValue),
                ("xt", OacReportText.BarLabels[1], r.RatioXtValue),
                ("yc", OacReportText.BarLabels[2], r.RatioYcValue),
                ("yt", OacReportText.BarLabels[3], r.RatioYtValue)
            };
            // The scale maximum comes from all four values and is also written into the svg
            // data-max attribute.
            double max = OacFigureGeometry.BarsMax(bars.Select(v => v.Value));
            // Bar coordinates keep up to two decimals, using the invariant culture.
            string F(double v) => v.ToString("0.##", IC);
            double Y(double v) => OacFigureGeometry.BarsY(v, max);

            var sb = new StringBuilder();
            sb.Append("<svg class=\"bars\" width=\"260\" height=\"240\" viewBox=\"0 0 260 240\" xmlns=\"http://www.w3.org/2000/svg\" direction=\"ltr\" data-max=\"")
              .Append(F(max)).Append("\">")
              .Append("<rect x=\"").Append(F(Left)).Append("\" y=\"").Append(F(Top)).Append("\" width=\"").Append(F(Width))
              .Append("\" height=\"").Append(F(Y(0.2) - Top)).Append("\" fill=\"#FDF0EE\"/>")
              .Append("<line x1=\"").Append(F(Left)).Append("\" y1=\"").Append(F(Y(0.2)))
              .Append("\" x2=\"").Append(F(Left + Width)).Append("\" y2=\"").Append(F(Y(0.2)))
              .Append("\" stroke=\"#B03A2E\" stroke-width=\"1.4\" stroke-dasharray=\"5 3\"/>")
              .Append("<text x=\"").Append(F(Left - 4)).Append("\" y=\"").Append(F(Y(0.2) + 3))
              .Append("\" font-size=\"9.5\" fill=\"#B03A2E\" text-anchor=\"end\" font-family=\"Segoe UI\">0.20</text>")
              .Append("<line x1=\"").Append(F(Left)).Append("\" y1=\"").Append(F(Top + plot))
              .Append("\" x2=\"").Append(F(Left + Width)).Append("\" y2=\"").Append(F(Top + plot))
              .Append("\" stroke=\"#AEB7C2\"/>");

            // The baseline of the plot is Top + plot. Every bar is drawn from its top down to that
            // line.
            double barWidth = OacFigureGeometry.BarsBarWidth;
            for (int i = 0; i < bars.Length; i++)
            {
                var (key, label, value) = bars[i];
                double centre = OacFigureGeometry.BarsCentre(i);
                // A NaN ratio draws no bar and shows a grey dash just above the baseline instead.
                if (!double.IsNaN(value))
                {
                    string fill = OacFigureGeometry.BarsFill(value);
                    // The value is capped at max before it is mapped, so a ratio above the scale
                    // is drawn at full height. Its text still shows the real value to three
                    // decimals.
                    double top = Y(Math.Min(value, max));
                    sb.Append("<rect data-bar=\"").Append(key).Append("\" x=\"").Append(F(centre - barWidth / 2))
                      .Append("\" y=\"").Append(F(top)).Append("\" width=\"").Append(F(barWidth))
                      .Append("\" height=\"").Append(F(Top + plot - top)).Append("\" fill=\"").Append(fill).Append("\"/>")
                      .Append("<text x=\"").Append(F(centre)).Append("\" y=\"").Append(F(top - 3))
                      .Append("\" font-size=\"9.5\" fill=\"#2F3640\" text-anchor=\"middle\" font-family=\"Segoe UI\">")
                      .Append(value.ToString("0.000", IC)).Append("</text>");
                }
                else
                {
                    sb.Append("<text x=\"").Append(F(centre)).Append("\" y=\"").Append(F(Top + plot - 4))
                      .Append("\" font-size=\"10\" fill=\"#9AA5B1\" text-anchor=\"middle\">—</text>");
                }
                // Each category label sits 15 px below the baseline and is drawn right to left in
                // Tahoma, since the labels come from BarLabels.
                sb.Append("<text x=\"").Append(F(centre)).Append("\" y=\"").Append(F(Top + plot + 15))
                  .Append("\" font-size=\"10\" fill=\"#5F6B7A\" text-anchor=\"middle\" direction=\"rtl\" font-family=\"Tahoma\">")
                  .Append(H(label)).Append("</text>");
            }
            sb.Append("</svg>");
            return sb.ToString();
        }
    }

    /// <summary>
    /// An immutable triple used for one key-value row. Label is printed as plain encoded text, and
    /// Value and Clause are Mixed values rendered through M by Block and Lines.
    /// </summary>
    public sealed class KvLine
    {
        /// <summary>
        /// The constructor stores the arguments as given, without checking them.
        /// </summary>
        public KvLine(string label, Mixed value, Mixed clause)
        {
            Label = label;
            Value = value;
            Clause = clause;
        }

        public string Label { get; }

        public Mixed Value { get; }

        public Mixed Clause { get; }
    }
}
