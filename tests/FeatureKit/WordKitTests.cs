/*
 * Builds a one-section Word document in memory with WordKit helpers, then reopens it to check
 * three things: that it passes Open XML schema validation, that Persian text sits in right-to-left
 * runs while Latin text does not, and that table cells and the repeating header row come out as
 * expected.
 */
using System.IO;
using System.Linq;
using Dalnoro.FeatureKit.Report.Word;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace Tests.FeatureKit
{
    public class WordKitTests
    {
        [Fact]
        public void A_report_opens_with_Persian_runs_right_to_left_and_one_paragraph_cells()
        {
            var ms = new MemoryStream();
            // The package is written to the stream when this using block disposes it, so the block
            // must end before the stream is read back.
            using (var doc = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                main.Document = new Document(new Body());
                var body = main.Document.Body;
                WordKit.AppendStyles(main);
                body.Append(WordKit.SegPara(new Mixed().T("خیز طبقه ").L("12.5 mm").T(" طبق بند").C("9-3-1"), 20));
                var w = WordKit.Twips(9638, 36, 64);
                var table = WordKit.NewTable(w, bordered: true, rtl: true, center: false, padTwips: 16);
                var head = WordKit.Row(repeatHeader: true);
                head.Append(WordKit.Cell(w[0], "323C50", WordKit.Fa("گام", 16, true, "FFFFFF", WordKit.Align.Center), brandBackground: "323C50"));
                head.Append(WordKit.Cell(w[1], null, WordKit.Fa("مقدار", 16), WordKit.Ltr("f = 8.1 Hz", 16)));
                table.Append(head);
                body.Append(table);
                WordKit.EnsureNoTrailingPageBreak(body);
                WordKit.AppendSection(main, body, "گزارش", new WordTheme());
            }

            // Rewind so Open reads the package from its start.
            ms.Position = 0;
            using (var doc = WordprocessingDocument.Open(ms, false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(doc));
                var body = doc.MainDocumentPart.Document.Body;
                var runs = body.Elements<Paragraph>().First().Elements<Run>().ToList();
                // RightToLeftText is an on/off element: present with no Val means on.
                bool Rtl(Run r) => r.RunProperties.GetFirstChild<RightToLeftText>() is RightToLeftText t
                                   && (t.Val == null || t.Val.Value);
                Assert.True(Rtl(runs.First(r => r.InnerText.Contains("خیز"))));
                Assert.False(Rtl(runs.First(r => r.InnerText.Contains("12.5"))));
                // The only 9 in the input comes from "9-3-1"; this expects some right-to-left run
                // holding the Persian digit ۹.
                Assert.Contains(runs, r => r.InnerText.Contains("۹") && Rtl(r));

                var cells = body.Descendants<TableCell>().ToList();
                Assert.Equal("گام", cells[0].Elements<Paragraph>().Single().InnerText);
                // The second cell was given two content items, one Fa and one Ltr, and keeps each
                // as its own paragraph.
                Assert.Equal(2, cells[1].Elements<Paragraph>().Count());
                Assert.NotNull(body.Descendants<TableRow>().First().TableRowProperties.GetFirstChild<TableHeader>());
            }
        }
    }
}
