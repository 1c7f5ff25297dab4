using System;
using System.Drawing;
using System.Windows.Forms;
using Dalnoro.FeatureKit.Ui;

namespace LanleVan.SettingsCenter.Ui
{
    /// <summary>The settings window: a right-to-left dialog hosting the settings body, which decides when it
    /// may close.</summary>
    public sealed class SettingsShell : Form
    {
        /// <summary>
        /// The starting client size; the 900×560 minimum below lets the user shrink the window
        /// without losing the navigation column.
        /// </summary>
        public static readonly Size DesignSize = new Size(1040, 700);
        public const string Caption = "تنظیمات نرم‌افزار - کارامحاسب";

        private readonly SettingsBody body;
        private bool closingAllowed;

        public SettingsShell(SettingsBody body)
        {
            // The body is required because closing and fitting both ask it for decisions.
            this.body = body ?? throw new ArgumentNullException(nameof(body));

            Text = Caption;
            // Text runs right to left, but the mirrored layout is left off; the hosted WPF body
            // arranges its own right-to-left layout.
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = DesignSize;
            MinimumSize = new Size(900, 560);
            MinimizeBox = false;
            ShowInTaskbar = false;
            // Keys are not previewed by the form, so keyboard input goes straight to the hosted
            // WPF content.
            KeyPreview = false;

            // The WPF body is hosted through ElementHost filling the whole client area.
            var host = new System.Windows.Forms.Integration.ElementHost { Dock = DockStyle.Fill, Child = body };
            Controls.Add(host);

            // A close the body asks for sets closingAllowed first, so that OnFormClosing does not
            // ask the body again and this close goes through; applied maps to OK and not-applied
            // to Cancel for ShowDialog callers.
            body.CloseRequested += (s, applied) =>
            {
                closingAllowed = true;
                DialogResult = applied ? DialogResult.OK : DialogResult.Cancel;
                Close();
            };
        }

        public SettingsBody Body => body;

        /// <summary>When set, the window is shown without activation and is not fitted on load.</summary>
        public bool ShowQuietly { get; set; }

        /// <summary>
        /// With ShowQuietly set, showing the window does not take focus from the window that is
        /// active.
        /// </summary>
        protected override bool ShowWithoutActivation => ShowQuietly;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Fitting runs after base.OnLoad so that the handle and hosted content exist; a quiet
            // show keeps DesignSize as it is.
            if (!ShowQuietly) HostedWindowFit.Fit(this, body);
        }

        /// <summary>
        /// Only a user dismissal such as the title-bar close or Alt+F4 is checked; closes for
        /// shutdown, an owner closing, or code are never blocked here.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A user dismissal is cancelled when the body refuses to close; a close requested by the body always goes through.
            if (!closingAllowed && e.CloseReason == CloseReason.UserClosing && !body.CanCloseNow())
                e.Cancel = true;
            base.OnFormClosing(e);
        }
    }
}
