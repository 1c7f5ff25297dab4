using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalnoroMohaseb
{
    /// <summary>
    /// The program's notice: a small non-modal window in a corner of the screen (TR, TL, BR or BL) that
    /// closes itself after a time the scale stretches or shortens, or on a click.
    /// </summary>
    public sealed class Toast : Form
    {
        public const string DefaultCorner = "BR";

        // A warning stays longer than a plain notice.
        const int PlainMs = 5000, WarnMs = 8000;

        readonly Timer timer = new Timer();

        public string Title { get; }
        public string Body { get; }
        public bool Warn { get; }

        Toast(string title, string body, bool warn, string corner, double scale)
        {
            Title = title;
            Body = body;
            Warn = warn;
            Text = title;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            RightToLeft = RightToLeft.Yes;
            BackColor = warn ? Color.FromArgb(255, 244, 229) : Color.FromArgb(236, 244, 255);
            Size = new Size(360, 96);
            var heading = new Label { Text = title, Dock = DockStyle.Top, Height = 26, Font = new Font(Font, FontStyle.Bold), Padding = new Padding(8, 6, 8, 0) };
            var text = new Label { Text = body, Dock = DockStyle.Fill, Padding = new Padding(8, 4, 8, 8) };
            Controls.Add(text);
            Controls.Add(heading);
            foreach (Control c in new Control[] { this, heading, text }) c.Click += (s, e) => Close();

            var area = Screen.PrimaryScreen.WorkingArea;
            int x = corner == "TL" || corner == "BL" ? area.Left + 12 : area.Right - Width - 12;
            int y = corner == "TL" || corner == "TR" ? area.Top + 12 : area.Bottom - Height - 12;
            Location = new Point(x, y);

            timer.Interval = Math.Max(1, (int)((warn ? WarnMs : PlainMs) * scale));
            timer.Tick += (s, e) => Close();
        }

        protected override bool ShowWithoutActivation => true;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            timer.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            timer.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>Shows a notice without taking the focus; the owner may be null.</summary>
        public static Toast Show(IWin32Window owner, string title, string body, bool warn, string corner, double scale)
        {
            var toast = new Toast(title ?? "", body ?? "", warn, corner, scale);
            if (owner != null) toast.Show(owner); else toast.Show();
            return toast;
        }
    }
}
