using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LanleVan.ModernMenu.Model;

namespace LanleVan.ModernMenu.Ui
{
    /// <summary>
    /// The fixed design of the mega card pages: for a section id, its accent and its columns of
    /// titled groups of rows (command id, description, kind). It is read from the embedded
    /// mega-layout.txt and joined with the live menu by <see cref="Resolve"/>.
    /// </summary>
    public sealed class MegaLayout
    {
        private sealed class RowSpec { public string Id, Desc, Kind; }
        private sealed class GroupSpec { public int Column; public string Title; public readonly List<RowSpec> Rows = new List<RowSpec>(); }
        private sealed class PageSpec { public string Accent; public readonly List<GroupSpec> Groups = new List<GroupSpec>(); }

        private readonly Dictionary<string, PageSpec> _pages = new Dictionary<string, PageSpec>(StringComparer.Ordinal);

        /// <summary>The layout embedded in this assembly, or null when there is none (popups only).</summary>
        public static MegaLayout LoadEmbedded()
        {
            Assembly assembly = typeof(MegaLayout).Assembly;
            string name = Array.Find(assembly.GetManifestResourceNames(),
                n => n.EndsWith(".mega-layout.txt", StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using (Stream stream = assembly.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
                return Parse(reader);
        }

        /// <summary>Reads the line format described at the top of mega-layout.txt.</summary>
        /// <exception cref="FormatException">A line with an unknown keyword, or a row or group before any page.</exception>
        public static MegaLayout Parse(TextReader reader)
        {
            var layout = new MegaLayout();
            PageSpec page = null;
            GroupSpec group = null;
            int column = 0, number = 0;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                number++;
                line = line.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                string[] f = line.Split('|').Select(x => x.Trim()).ToArray();
                string Field(int i) => i < f.Length ? f[i] : "";
                if (f[0] == "page")
                {
                    page = new PageSpec { Accent = Field(2) };
                    layout._pages[Field(1)] = page;
                    group = null; column = -1;
                    continue;
                }
                if (page == null) throw new FormatException("mega layout line " + number + ": '" + f[0] + "' before any page");
                switch (f[0])
                {
                    case "column":
                        column++; group = null;
                        break;
                    case "group":
                        group = new GroupSpec { Column = Math.Max(0, column), Title = Field(1) };
                        page.Groups.Add(group);
                        break;
                    case "row":
                        // A row before any group opens an untitled one.
                        if (group == null) { group = new GroupSpec { Column = Math.Max(0, column), Title = "" }; page.Groups.Add(group); }
                        group.Rows.Add(new RowSpec { Id = Field(1), Desc = Field(2), Kind = Field(3) });
                        break;
                    default:
                        throw new FormatException("mega layout line " + number + ": unknown keyword '" + f[0] + "'");
                }
            }
            return layout;
        }

        /// <summary>
        /// The page for <paramref name="section"/>, with each row joined to the section's live node
        /// of the same id; null when the layout has no page for it or none of its rows is in the
        /// section. A row whose command the section lacks is left out; a command of the section
        /// that no row names is added in an untitled group at the end, so no command is lost.
        /// </summary>
        public MegaPage Resolve(MenuSection section)
        {
            PageSpec spec;
            if (section == null || !_pages.TryGetValue(section.Id ?? "", out spec)) return null;
            var nodes = section.Items.Where(n => n.Available && !n.IsSeparator).ToList();
            var used = new HashSet<string>(StringComparer.Ordinal);
            var groups = new List<MegaGroup>();
            foreach (GroupSpec g in spec.Groups)
            {
                var rows = new List<MegaRow>();
                foreach (RowSpec r in g.Rows)
                {
                    MenuNode node = nodes.FirstOrDefault(n => n.Id == r.Id);
                    if (node == null || !used.Add(node.Id)) continue;
                    rows.Add(new MegaRow(node, r.Desc, r.Kind));
                }
                if (rows.Count > 0) groups.Add(new MegaGroup(g.Column, g.Title, rows));
            }
            if (groups.Count == 0) return null;
            var rest = nodes.Where(n => !used.Contains(n.Id)).Select(n => new MegaRow(n, "", "")).ToList();
            if (rest.Count > 0) groups.Add(new MegaGroup(groups.Max(g => g.Column), "", rest));
            return new MegaPage(section.Id, spec.Accent, groups);
        }
    }

    /// <summary>One page of the mega card, joined with the live menu nodes.</summary>
    public sealed class MegaPage
    {
        public MegaPage(string sectionId, string accent, IReadOnlyList<MegaGroup> groups)
        {
            SectionId = sectionId; Accent = accent; Groups = groups;
        }

        public string SectionId { get; }
        /// <summary>"#RRGGBB"; it tints the open tab, the ink and the page.</summary>
        public string Accent { get; }
        public IReadOnlyList<MegaGroup> Groups { get; }
        public int ColumnCount { get { return Groups.Count == 0 ? 0 : Groups.Max(g => g.Column) + 1; } }
    }

    public sealed class MegaGroup
    {
        public MegaGroup(int column, string title, IReadOnlyList<MegaRow> rows)
        {
            Column = column; Title = title; Rows = rows;
        }

        public int Column { get; }
        public string Title { get; }
        public IReadOnlyList<MegaRow> Rows { get; }
    }

    public sealed class MegaRow
    {
        public MegaRow(MenuNode node, string desc, string kind)
        {
            Node = node; Desc = desc ?? ""; Kind = kind ?? "";
        }

        public MenuNode Node { get; }
        public string Desc { get; }
        /// <summary>"" for a plain row, "new" for a row with a new tag, "danger" for a red row.</summary>
        public string Kind { get; }
    }
}
