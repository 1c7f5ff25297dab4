/*
 * Checks MenuModel: Add appends sections that Read returns in order, and Children finds a node's
 * children by id even when the node is nested inside a section. Invoke runs the action registered
 * for an id with Handle. The second test covers ids with no handler and a handler that throws.
 */
using System;
using System.Collections.Generic;
using LanleVan.ModernMenu.Model;
using Xunit;

namespace Tests.ModernMenu
{
    public class MenuModelTests
    {
        private static MenuNode Node(string id, params MenuNode[] children)
        {
            // The tenth argument is true exactly when children are given.
            return new MenuNode(id, id, null, null, true, true, false, false, false, children.Length > 0, children);
        }

        [Fact]
        public void ReadChildrenAndInvokeGoThroughTheSectionsAndHandlers()
        {
            var model = new MenuModel();
            model.Add(new MenuSection("brand", "کارامحاسب", new[] { Node("about") }));
            model.Add(new MenuSection("tools", "ابزارها", new[] { Node("fdv"), Node("reports", Node("word"), Node("pdf")) }));
            var ran = new List<string>();
            model.Handle("fdv", () => ran.Add("fdv"));
            model.Handle("pdf", () => ran.Add("pdf"));

            IReadOnlyList<MenuSection> read = model.Read();
            // Read gives a snapshot: the section added after it is missing from read but present
            // in a later Read.
            model.Add(new MenuSection("late", "دیر", new MenuNode[0]));
            Assert.Equal(new[] { "brand", "tools" }, new[] { read[0].Id, read[1].Id });
            Assert.Equal(2, read.Count);
            Assert.Equal(3, model.Read().Count);

            Assert.Equal(new[] { "word", "pdf" }, new[] { model.Children("reports")[0].Id, model.Children("reports")[1].Id });
            Assert.Empty(model.Children("fdv"));
            // An id that is not found, or one with no children, yields an empty list rather than
            // an exception.
            Assert.Empty(model.Children("nothing"));

            model.Invoke("fdv");
            model.Invoke("pdf");
            Assert.Equal(new[] { "fdv", "pdf" }, ran);
        }

        [Fact]
        public void AnIdWithoutAHandlerThrowsAndAHandlersFaultReachesTheCaller()
        {
            var model = new MenuModel();
            model.Add(new MenuSection("tools", "ابزارها", new[] { Node("oac") }));
            model.Handle("oac", () => throw new InvalidOperationException("no model open"));

            Assert.Throws<KeyNotFoundException>(() => model.Invoke("unknown"));
            Assert.Throws<KeyNotFoundException>(() => model.Invoke(null));
            Assert.Equal("no model open", Assert.Throws<InvalidOperationException>(() => model.Invoke("oac")).Message);
        }
    }
}
