// Stand-in for Telerik UI for WinForms' RadTextBox, RadPictureBox, RadScrollablePanel,
// RadPopupContainer and RadPopupEditor (Telerik.WinControls.UI), on plain Windows Forms controls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// These are plain Windows Forms controls under Telerik's names, without its theming. A mouse
    /// press anywhere on a DropDownBox opens its popup.
    /// </summary>
    public class RadTextBox : TextBox { }

    public class RadPictureBox : PictureBox { }

    public class RadScrollablePanel : Panel
    {
        public RadScrollablePanel() => AutoScroll = true;
    }

    public class RadPopupContainer : RadScrollablePanel { }

    /// <summary>A box with a drop-down arrow; a click on it opens its popup.</summary>
    public abstract class DropDownBox : Control
    {
        protected DropDownBox()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
            BackColor = SystemColors.Window;
        }

        protected abstract string BoxText { get; }

        protected abstract void OpenPopup();

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            OpenPopup();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
            TextRenderer.DrawText(e.Graphics, BoxText, Font, new Rectangle(3, 0, Width - 22, Height), ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            int x = Width - 14, y = Height / 2 - 2;
            e.Graphics.FillPolygon(Brushes.Black, new[] { new Point(x, y), new Point(x + 8, y), new Point(x + 4, y + 4) });
        }
    }

    public class RadPopupEditor : DropDownBox
    {
        private RadPopupContainer associated;

        public RadPopupEditor() => PopupEditorElement = new RadPopupEditorElement(this);

        public RadPopupEditorElement PopupEditorElement { get; }

        /// <summary>The container shown in the popup; it stays hidden in its parent.</summary>
        public RadPopupContainer AssociatedControl
        {
            get => associated;
            set
            {
                associated = value;
                // The container stays hidden until ShowPopup makes it visible and hosts it at its
                // current size.
                if (value != null) value.Visible = false;
            }
        }

        protected override string BoxText => Text;

        protected override void OpenPopup() => PopupEditorElement.ShowPopup();
    }

    public class RadPopupEditorElement
    {
        private readonly RadPopupEditor owner;
        private ToolStripDropDown popup;

        internal RadPopupEditorElement(RadPopupEditor owner) => this.owner = owner;

        private bool IsPopupOpen => popup != null && popup.Visible;

        public void ShowPopup()
        {
            var content = owner.AssociatedControl;
            if (content == null || IsPopupOpen) return;
            content.Visible = true;
            popup = new ToolStripDropDown { Padding = Padding.Empty };
            popup.Items.Add(new ToolStripControlHost(content) { AutoSize = false, Size = content.Size });
            popup.Show(owner, 0, owner.Height);
        }
    }
}
