/*
 * Checks MegaLayout. It parses a line-based layout of page, column, group and row entries split by
 * '|' and resolves it against a live MenuSection into a MegaPage of grouped rows, or null when the
 * section gets no page. One test uses the embedded layout, the other a small parsed text.
 */
using System;
using System.IO;
using System.Linq;
using LanleVan.ModernMenu.Model;
using LanleVan.ModernMenu.Ui;
using Xunit;

namespace Tests.ModernMenu
{
    public class MegaLayoutTests
    {
        private static MenuNode Node(string id, bool available = true)
        {
            return new MenuNode(id, "caption " + id, null, null, available, true, false, false, false, false, new MenuNode[0]);
        }

        [Fact]
        public void TheEmbeddedLayoutHasThePageOfTheStartsCommands()
        {
            MegaLayout layout = MegaLayout.LoadEmbedded();
            var tools = new MenuSection("features", "کنترل‌ها", new[] { Node("fdv"), Node("oac"), Node("projectinfo"), Node("settings") });

            MegaPage page = layout.Resolve(tools);
            Assert.Equal(2, page.ColumnCount);
            Assert.Equal(new[] { "fdv", "oac", "projectinfo", "settings" },
                page.Groups.SelectMany(g => g.Rows).Select(r => r.Node.Id));
            Assert.All(page.Groups.SelectMany(g => g.Rows), r => Assert.NotEqual("", r.Desc));
            Assert.Null(layout.Resolve(new MenuSection("brand", "کارامحاسب", new[] { Node("about") })));
        }

        [Fact]
        public void ResolveJoinsLiveNodesDropsMissingRowsAndKeepsUnnamedCommands()
        {
            MegaLayout layout = MegaLayout.Parse(new StringReader(
                "# a comment\npage | s | #112233\ncolumn\ngroup | A\nrow | a | first | new\nrow | gone | missing\ncolumn\nrow | b | second\n"));

            // Node "b" comes before "a" here and "hidden" is not available, so the expected order
            // below follows the layout, not the section.
            MegaPage page = layout.Resolve(new MenuSection("s", "S", new[] { Node("b"), Node("extra"), Node("a"), Node("hidden", false) }));
            Assert.Equal("#112233", page.Accent);
            // "gone" has no node and is dropped, "b" sits in column 1 with no group title, the
            // unnamed "extra" follows it, and "hidden" is absent.
            Assert.Equal(new[] { "A:0:a", ":1:b", ":1:extra" },
                page.Groups.SelectMany(g => g.Rows.Select(r => g.Title + ":" + g.Column + ":" + r.Node.Id)));
            Assert.Equal("new", page.Groups[0].Rows[0].Kind);
            Assert.Equal("caption a", page.Groups[0].Rows[0].Node.Text);

            // No named row in the section: popups instead of a page.
            Assert.Null(layout.Resolve(new MenuSection("s", "S", new[] { Node("other") })));
            // A row before any page line, and an unknown keyword, are both rejected.
            Assert.Throws<FormatException>(() => MegaLayout.Parse(new StringReader("row | a | b\n")));
            Assert.Throws<FormatException>(() => MegaLayout.Parse(new StringReader("page | s | #000000\nlist | a\n")));
        }
    }
}
