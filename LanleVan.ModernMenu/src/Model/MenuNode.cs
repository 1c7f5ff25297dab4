using System.Collections.Generic;
using System.Drawing;

namespace LanleVan.ModernMenu.Model
{
    /// <summary>
    /// One menu row: a command, a separator or a parent of a submenu. It carries what a
    /// ToolStripMenuItem carries, so the classic bar and the modern strip draw the same rows.
    /// </summary>
    public sealed class MenuNode
    {
        public MenuNode(string id, string text, string toolTip, Image icon, bool available, bool enabled,
            bool checkOnClick, bool @checked, bool isSeparator, bool isParent, IReadOnlyList<MenuNode> children)
        {
            Id = id;
            // The popups trim the text, so it is never null.
            Text = text ?? "";
            ToolTip = toolTip;
            Icon = icon;
            Available = available;
            Enabled = enabled;
            CheckOnClick = checkOnClick;
            Checked = @checked;
            IsSeparator = isSeparator;
            IsParent = isParent;
            Children = children ?? new MenuNode[0];
        }

        public string Id { get; }
        public string Text { get; }
        public string ToolTip { get; }
        /// <summary>The row's picture, or null.</summary>
        public Image Icon { get; }
        public bool Available { get; }
        public bool Enabled { get; }
        public bool CheckOnClick { get; }
        public bool Checked { get; }
        public bool IsSeparator { get; }
        public bool IsParent { get; }
        public IReadOnlyList<MenuNode> Children { get; }
    }
}
