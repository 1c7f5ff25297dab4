/*
 * Hosts a WPF body inside a WinForms form and runs in one of two modes, chosen by whether a proof
 * directory is given. In normal mode the form is centred and HostedWindowFit sizes it, once in
 * OnLoad and again after it is shown. In proof mode the form opens off screen, without a taskbar
 * entry and without activation. Its client area grows to fit the body within the primary work
 * area, and after it is shown it captures the body, sets ExitCode and closes itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Forms = System.Windows.Forms;

namespace Dalnoro.FeatureKit.Ui
{
    /// <summary>A hand-written WinForms frame for a WPF body.</summary>
    public class HostShell : Forms.Form
    {
        private readonly FrameworkElement _body;
        private readonly string _proofDir;
        private readonly Func<IEnumerable<string>> _extraFacts;
        public int ExitCode { get; private set; }

        public HostShell(FrameworkElement body, string caption, System.Drawing.Size designSize,
            string proofDir = null, Func<IEnumerable<string>> extraFacts = null)
        {
            _body = body ?? throw new ArgumentNullException("body");
            // A blank or whitespace directory counts as no directory, which selects normal mode.
            _proofDir = string.IsNullOrWhiteSpace(proofDir) ? null : proofDir;
            _extraFacts = extraFacts;
            Text = caption;
            RightToLeft = Forms.RightToLeft.Yes;
            RightToLeftLayout = false;
            // The product's own icon.
            DalnoroLogo.Apply(this);
            ClientSize = designSize;
            // Proof mode places the form at -6000, -4000 so it can lay out and render without
            // appearing on screen.
            if (_proofDir != null) { StartPosition = Forms.FormStartPosition.Manual; Location = new System.Drawing.Point(-6000, -4000); ShowInTaskbar = false; }
            else StartPosition = Forms.FormStartPosition.CenterScreen;
            Controls.Add(new System.Windows.Forms.Integration.ElementHost { Dock = Forms.DockStyle.Fill, Child = body });
            // BeginInvoke defers the work until after the Shown handler returns, so the first show
            // has completed before capture or refit.
            if (_proofDir != null) Shown += (s, e) => BeginInvoke(new Action(Proof));
            else Shown += (s, e) => BeginInvoke(new Action(() => HostedWindowFit.Fit(this, _body)));
        }

        /// <summary>
        /// Only proof windows open without taking focus.
        /// </summary>
        protected override bool ShowWithoutActivation => _proofDir != null;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (_proofDir == null)
            {
                HostedWindowFit.Fit(this, _body);
                return;
            }
            var work = Forms.Screen.PrimaryScreen.WorkingArea;
            // The frame thickness is subtracted from the primary work area, so the whole window,
            // not just the client area, fits on screen.
            var captureMax = new System.Drawing.Size(work.Width - (Width - ClientSize.Width),
                work.Height - (Height - ClientSize.Height));
            ClientSize = HostedWindowFit.NeededClient(_body, ClientSize, captureMax);
        }

        private void Proof()
        {
            string dir = _proofDir;
            // A failed capture still leaves a record: the exception text goes to error.txt in the
            // proof directory and ExitCode becomes 1. The form closes either way.
            try { BodyProof.Capture(this, _body, dir, _extraFacts?.Invoke()); ExitCode = 0; }
            catch (Exception ex) { Directory.CreateDirectory(dir); File.WriteAllText(Path.Combine(dir, "error.txt"), ex.ToString()); ExitCode = 1; }
            Close();
        }
    }
}
