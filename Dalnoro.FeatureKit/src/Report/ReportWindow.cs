/*
 * Shows a report's HTML in a WebView2 control and prints it to PDF, in one of three modes chosen
 * at construction: an interactive window with a footer save button, a hidden print-only window, or
 * a hidden proof window. Each mode writes the HTML to disk, serves its folder under a virtual
 * host, and navigates there from the Load handler. When navigation completes, AfterLoadAsync
 * either enables the save button or prints at once. Proof mode also captures screenshots, text and
 * data attributes. Results reach the caller through ExitCode, PdfSaved and Failed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Dalnoro.FeatureKit.Report
{
    /// <summary>The native WebView2 host for a feature's report: it shows the report and its
    /// footer saves it to PDF. <see cref="PrintPdf"/> prints without showing and closes.
    /// In proof mode it also scrolls the rendered page and captures it, writing the evidence
    /// to the proof folder before closing.</summary>
    public sealed class ReportWindow : Form
    {
        /// <summary>
        /// The bool argument is true when PrintToPdfAsync reported success. It is false when
        /// printing failed or an exception was routed through Fail in print mode.
        /// </summary>
        public event EventHandler<bool> PdfSaved;   // fires before Close

        /// <summary>
        /// _htmlPath is where the page is written and which folder is served; _pdfPath is the print
        /// target. _proofDir is null outside proof mode.
        /// </summary>
        private readonly string _html, _htmlPath, _pdfPath, _proofDir;
        private readonly bool _printOnly;
        private readonly WebView2 _web = new WebView2 { Dock = DockStyle.Fill };
        private readonly Button _save;
        /// <summary>
        /// Only proof mode starts this timer. It bounds how long the window waits for navigation to
        /// complete and the PDF print to return.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timeout = new System.Windows.Forms.Timer { Interval = 90000 };
        /// <summary>
        /// Starts at 2 and stays 2 if nothing finishes, for example on a proof timeout; 0, 1 and 3
        /// are set later.
        /// </summary>
        public int ExitCode { get; private set; } = 2;

        /// <summary>
        /// A null proofDir gives the interactive window with a save footer; otherwise the hidden
        /// proof mode runs.
        /// </summary>
        public ReportWindow(string html, string htmlPath, string pdfPath, string caption, string proofDir = null)
            : this(html, htmlPath, pdfPath, caption, proofDir, false)
        {
        }

        /// <summary>Renders <paramref name="html"/> unseen, prints it to <paramref name="pdfPath"/>,
        /// raises <see cref="PdfSaved"/> and closes. The page is written to a folder of its own
        /// under the temp directory.</summary>
        public static ReportWindow PrintPdf(string html, string pdfPath, string caption)
        {
            // The folder is named by the local time down to the second and the file by the PDF's
            // base name. For example, C:\out\r.pdf becomes
            // ...\DalnoroReport\yyyyMMdd-HHmmss\r.html.
            string htmlPath = Path.Combine(Path.GetTempPath(), "DalnoroReport",
                DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture),
                Path.GetFileNameWithoutExtension(pdfPath) + ".html");
            Directory.CreateDirectory(Path.GetDirectoryName(htmlPath));
            return new ReportWindow(html, htmlPath, pdfPath, caption, null, true);
        }

        private ReportWindow(string html, string htmlPath, string pdfPath, string caption, string proofDir, bool printOnly)
        {
            _html = html; _htmlPath = htmlPath; _pdfPath = pdfPath; _proofDir = proofDir; _printOnly = printOnly;
            Text = caption;
            Ui.DalnoroLogo.Apply(this);
            // This size also sets the viewport in the hidden modes, so it drives the innerHeight
            // that proof captures measure.
            ClientSize = new Size(1150, 1000);
            if (printOnly)
            {
                // Printing needs a live page but nobody needs to see it.
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                Location = new Point(-6000, -4000);
            }
            else if (proofDir != null)
            {
                ShowInTaskbar = false;                         // no visible window: the proof
                StartPosition = FormStartPosition.Manual;      // shell is built far off-screen
                Location = new Point(-6000, -4000);            // so it never flashes
                _timeout.Tick += (s, e) =>
                {
                    _timeout.Stop();
                    File.WriteAllText(Path.Combine(proofDir, "timeout.txt"),
                        "no NavigationCompleted within 90 s");
                    Close();
                };
                _timeout.Start();
            }
            else
            {
                StartPosition = FormStartPosition.CenterScreen;
                // The footer's save: no dialog, the PDF goes where the caller said.
                _save = new Button { Text = "ذخیره PDF", AutoSize = true, Enabled = false, Dock = DockStyle.Left };
                _save.Click += async (s, e) => await SaveAsync();
                var footer = new Panel { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(8, 6, 8, 6), RightToLeft = RightToLeft.Yes };
                footer.Controls.Add(_save);
                Controls.Add(footer);
            }
            Controls.Add(_web);
            // The web view fills what the footer leaves.
            _web.BringToFront();
            // WebView2 setup waits for Load, so it runs once the form exists; any failure goes
            // through Fail.
            Load += async (s, e) => await StartAsync();
        }
        /// <summary>
        /// The hidden modes never take focus from the caller's window.
        /// </summary>
        protected override bool ShowWithoutActivation => _proofDir != null || _printOnly;
        protected override void Dispose(bool disposing)
        {
            if (disposing) { _timeout.Dispose(); _web.Dispose(); }
            base.Dispose(disposing);
        }

        private async Task StartAsync()
        {
            try
            {
                // The HTML is written without a byte order mark before navigation, since the page
                // is served from this file.
                File.WriteAllText(_htmlPath, _html, new System.Text.UTF8Encoding(false));
                // Each process gets its own WebView2 user data folder, named by its process id, so
                // concurrent instances don't share one.
                string udf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "EvroVo", "WebView2", "report_p" + System.Diagnostics.Process.GetCurrentProcess().Id);
                Directory.CreateDirectory(udf);
                var env = await CoreWebView2Environment.CreateAsync(null, udf);
                await _web.EnsureCoreWebView2Async(env);
                _web.CoreWebView2.SetVirtualHostNameToFolderMapping("report.local",
                    Path.GetDirectoryName(_htmlPath), CoreWebView2HostResourceAccessKind.Allow);
                _web.CoreWebView2.NavigationCompleted +=
                    async (s, e) => await AfterLoadAsync(e.IsSuccess);
                _web.CoreWebView2.Navigate("https://report.local/" +
                    Uri.EscapeDataString(Path.GetFileName(_htmlPath)));
            }
            catch (Exception ex) { Fail(ex); }
        }

        /// <summary>
        /// Margins are in inches, 0.4 on every side, and backgrounds are printed. The task yields
        /// the success flag that ExitCode and PdfSaved use.
        /// </summary>
        private Task<bool> PrintAsync()
        {
            var settings = _web.CoreWebView2.Environment.CreatePrintSettings();
            settings.ShouldPrintBackgrounds = true;
            settings.MarginTop = settings.MarginBottom = settings.MarginLeft = settings.MarginRight = 0.4;
            return _web.CoreWebView2.PrintToPdfAsync(_pdfPath, settings);
        }

        /// <summary>The footer's save.</summary>
        private async Task SaveAsync()
        {
            // Disabling stops a second click from starting another print while one is in flight.
            _save.Enabled = false;
            try { PdfSaved?.Invoke(this, await PrintAsync()); }
            catch (Exception ex) { PdfSaved?.Invoke(this, false); Fail(ex); }
            _save.Enabled = true;
        }

        private async Task AfterLoadAsync(bool ok)
        {
            // The interactive window waits for its footer.
            if (_save != null) { ExitCode = ok ? 0 : 3; _save.Enabled = ok; return; }
            // This stays false if PrintAsync throws, and it is written into report-facts.txt.
            bool pdf = false;
            try
            {
                pdf = await PrintAsync();
                if (PdfSaved != null) PdfSaved(this, pdf);
                // Print mode stops here and closes; ExitCode 3 means the PDF or navigation
                // failed, 1 an exception, and 2 is kept only if nothing finished.
                if (_proofDir == null) { ExitCode = ok && pdf ? 0 : 3; Close(); return; }

                // Reaching here means navigation completed and the print returned, so the 90 s
                // timeout no longer applies.
                _timeout.Stop();
                await Task.Delay(400);                       // let webfonts and layout settle
                // ExecuteScriptAsync returns JSON; numbers come back unquoted, so Unquote passes
                // them through unchanged.
                double height = double.Parse(Unquote(await _web.CoreWebView2.ExecuteScriptAsync("document.documentElement.scrollHeight")), CultureInfo.InvariantCulture);
                double view   = double.Parse(Unquote(await _web.CoreWebView2.ExecuteScriptAsync("window.innerHeight")),               CultureInfo.InvariantCulture);
                // The page is stepped by the viewport minus 40 px of overlap, with the step kept
                // at least 100 and at most 12 captures. For example, height 3000 and view 1000
                // give ceil(3000/960) = 4 captures, at offsets 0, 960, 1920 and 2880.
                int pages = Math.Min(12, (int)Math.Ceiling(height / Math.Max(100, view - 40)));
                for (int i = 0; i < pages; i++)
                {
                    await _web.CoreWebView2.ExecuteScriptAsync("window.scrollTo(0," + (i * (view - 40)).ToString("0", CultureInfo.InvariantCulture) + ")");
                    await Task.Delay(250);
                    // The files are named page-01.png, page-02.png and so on, each holding the
                    // visible viewport after the scroll.
                    using (var fs = File.Create(Path.Combine(_proofDir, "page-" + (i + 1).ToString("00", CultureInfo.InvariantCulture) + ".png")))
                        await _web.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, fs);
                }
                string words  = Unquote(await _web.CoreWebView2.ExecuteScriptAsync("document.body.innerText"));
                File.WriteAllText(Path.Combine(_proofDir, "report-words.txt"), words, new System.Text.UTF8Encoding(false));
                // This writes one line for each element with a data-block attribute, holding that
                // attribute and its xc, xt, yc and yt data values joined by '|'.
                string ratios = Unquote(await _web.CoreWebView2.ExecuteScriptAsync("Array.from(document.querySelectorAll('[data-block]')).map(e=>[e.dataset.block,e.dataset.xc,e.dataset.xt,e.dataset.yc,e.dataset.yt].join('|')).join('\\n')"));
                File.WriteAllText(Path.Combine(_proofDir, "report-ratios.txt"), ratios, new System.Text.UTF8Encoding(false));
                File.Copy(_htmlPath, Path.Combine(_proofDir, "report.html"), true);
                // The PDF is copied only if printing produced a file. In the facts, pdfBytes is 0
                // when the file is missing.
                if (File.Exists(_pdfPath)) File.Copy(_pdfPath, Path.Combine(_proofDir, "report.pdf"), true);
                File.WriteAllLines(Path.Combine(_proofDir, "report-facts.txt"), new[] {
                    "navigationOk=" + ok + " pdfOk=" + pdf + " pdfBytes=" + (File.Exists(_pdfPath) ? new FileInfo(_pdfPath).Length : 0),
                    "pageHeight=" + height.ToString("0", CultureInfo.InvariantCulture) + " view=" + view.ToString("0", CultureInfo.InvariantCulture) + " captures=" + pages,
                    "html=" + _htmlPath, "pdf=" + _pdfPath,
                    "webview2Runtime=" + _web.CoreWebView2.Environment.BrowserVersionString },
                    new System.Text.UTF8Encoding(false));
                // Proof mode exits 0 only when both navigation and the PDF succeeded.
                ExitCode = ok && pdf ? 0 : 3;
            }
            catch (Exception ex) { Fail(ex); }
            // Proof mode closes on both the success and the exception path.
            if (_proofDir != null) Close();
        }

        /// <summary>
        /// A JSON string result loses its surrounding quotes and has its backslash escapes undone
        /// by Regex.Unescape. Anything not starting with a quote is returned as is.
        /// </summary>
        private static string Unquote(string json) =>
            json.Length >= 2 && json[0] == '"'
                ? System.Text.RegularExpressions.Regex.Unescape(json.Substring(1, json.Length - 2))
                : json;

        private void Fail(Exception ex)
        {
            // Exit code 1 replaces whatever was set before.
            ExitCode = 1;
            // Proof mode records the full exception in error.txt and closes. In print mode the
            // caller gets PdfSaved(false), then Failed, then the window closes. The interactive
            // window stays open and hands the exception to Failed, or shows a right-to-left
            // message box when nobody listens.
            if (_proofDir != null)
            {
                File.WriteAllText(Path.Combine(_proofDir, "error.txt"), ex.ToString());
                Close();
            }
            else if (_printOnly)
            {
                // The caller learns of a failed print through PdfSaved; Failed carries the cause.
                PdfSaved?.Invoke(this, false);
                Failed?.Invoke(this, ex);
                Close();
            }
            else if (Failed != null) Failed(this, ex);
            else MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error,
                       MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
        }
        /// <summary>
        /// In print and interactive modes this is raised with the exception Fail receives; proof
        /// mode writes error.txt instead.
        /// </summary>
        public event EventHandler<Exception> Failed;
    }
}
