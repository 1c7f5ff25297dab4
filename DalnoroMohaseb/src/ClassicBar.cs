/*
 * Builds a Windows Forms menu bar from a MenuModel. Top-level menus are created once, each with a
 * placeholder item. Every drop-down is cleared and rebuilt from the model as it opens, nested
 * menus the same way. Clicking a leaf passes its node id to model.Invoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LanleVan.ModernMenu.Model;

namespace DalnoroMohaseb
{
    /// <summary>
    /// The classic menu: a Windows Forms menu bar over the same MenuModel as the modern strip, in a small
    /// window owned by the host window. Each menu is read again from the model when it opens.
    /// </summary>
    public sealed class ClassicBar : Form
    {
        readonly MenuModel model;

        public MenuStrip Strip { get; } = new MenuStrip { Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes };

        public ClassicBar(MenuModel model)
        {
            this.model = model;
            Text = "DalnoroMohaseb";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            MaximizeBox = MinimizeBox = false;
            RightToLeft = RightToLeft.Yes;
            Controls.Add(Strip);
            MainMenuStrip = Strip;
            foreach (var section in model.Read())
            {
                var top = new ToolStripMenuItem(section.Text) { Name = section.Id };
                // The placeholder gives the menu a drop-down to open, so DropDownOpening can fire;
                // Fill clears it before adding the real items.
                top.DropDownItems.Add(new ToolStripSeparator());
                top.DropDownOpening += (s, e) => Fill(top.DropDownItems, SectionItems(section.Id));
                Strip.Items.Add(top);
            }
            // The width is never below 320; a strip preferring 250 gives 320, one preferring 400
            // gives 416.
            ClientSize = new Size(Math.Max(320, Strip.PreferredSize.Width + 16), Strip.PreferredSize.Height + 2);
        }

        System.Collections.Generic.IReadOnlyList<MenuNode> SectionItems(string sectionId)
        {
            // Sections are matched by id in a fresh Read; a section no longer there yields an
            // empty list, leaving the drop-down empty.
            foreach (var section in model.Read())
                if (section.Id == sectionId) return section.Items;
            return new MenuNode[0];
        }

        void Fill(ToolStripItemCollection items, System.Collections.Generic.IReadOnlyList<MenuNode> nodes)
        {
            items.Clear();
            foreach (var node in nodes)
            {
                if (node.IsSeparator) { items.Add(new ToolStripSeparator { Available = node.Available }); continue; }
                var item = new ToolStripMenuItem(node.Text)
                {
                    Name = node.Id,
                    ToolTipText = node.ToolTip as string,
                    Available = node.Available,
                    Enabled = node.Enabled,
                    CheckOnClick = node.CheckOnClick,
                    Checked = node.Checked,
                };
                // The lambdas below capture this node's id through this local.
                string id = node.Id;
                if (node.IsParent)
                {
                    // Uses the same placeholder as the top-level menus, so nested menus are also
                    // built only when opened.
                    item.DropDownItems.Add(new ToolStripSeparator());
                    item.DropDownOpening += (s, e) => Fill(item.DropDownItems, model.Children(id));
                }
                else
                    item.Click += (s, e) => model.Invoke(id);
                items.Add(item);
            }
        }
    }
}
