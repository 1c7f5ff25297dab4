using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using LanleVan.FloorDeflectionVibration.Harvest;
using LanleVan.FloorDeflectionVibration.Report;
using LanleVan.FloorDeflectionVibration.Ui;
using Dalnoro.FeatureKit.Host;
using Dalnoro.FeatureKit.Report;
using Dalnoro.FeatureKit.Report.Word;
using Dalnoro.FeatureKit.Ui;

namespace LanleVan.FloorDeflectionVibration
{
    /// <summary>کنترل خیز و ارتعاش سقف</summary>
    public sealed class FdvFeature : IDalnoroFeature
    {
        public const string Caption = "کنترل خیز و ارتعاش سقف";

        // The title of every report and of every notice about one.
        const string ReportCaption = "گزارش " + Caption;

        // Reports and file names are formatted with the invariant culture, whatever the machine's settings.
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        // Names the report files and the folder they are saved in.
        public const string ReportTag = "FloorDeflectionVibration";

        public void Open(IFeatureHost host, IWin32Window owner)
        {
            var shell = BuildShell(host, theme: host.ReportTheme, afterWordSave: null);
            if (owner != null) shell.Show(owner); else shell.Show();
        }

        /// <summary>Reads the model and builds the window with its reread, report, Word and PDF commands.</summary>
        public static HostShell BuildShell(IFeatureHost host, WordTheme theme, Action<string> afterWordSave,
            bool openFiles = true, string proofDir = null)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));

            // The window title is the model's file name alone; an absent model path gives an empty
            // name rather than an exception.
            var vm = new FdvViewModel(System.IO.Path.GetFileName(host.ModelPath ?? ""), host);
            // The model is read once before the window exists, so the first view already shows
            // panels and notices; the reread command repeats the same read.
            Harvest(vm, host);

            return CreateShell(vm, proofDir, reread: () => Harvest(vm, host),
                report: () => OpenReport(vm, host), word: () => SaveWord(vm, host, theme, openFiles, null, afterWordSave),
                pdf: () => SavePdf(vm, host, openFiles));
        }

        /// <summary>
        /// Builds and saves the Word report. <paramref name="askPath"/> is asked only when the report folder
        /// beside the model cannot be named within Windows' path length limit.
        /// </summary>
        public static string SaveWord(FdvViewModel vm, IFeatureHost host, WordTheme theme = null, bool open = true,
            Func<string, string, string> askPath = null, Action<string> afterSave = null)
        {
            try
            {
                var now = DateTime.Now;
                var target = Target(host, "docx", now, askPath);
                // A null target means the engineer cancelled the save dialog, so nothing is
                // written and no notice is shown.
                if (target == null) return null;    // the engineer closed the dialog: say nothing, save nothing
                FdvWordReport.Save(vm, now, theme ?? new WordTheme(), target);
                afterSave?.Invoke(target);
                host.Notify(ReportCaption, "گزارش Word ذخیره شد: " + target, false);
                // The notice is sent before the file is opened, so a failure to open it lands in
                // the catch below after the engineer has already been told the save succeeded.
                if (open && (host.OpenWordReportUnasked || host.Confirm(ReportCaption, "گزارش Word باز شود؟")))
                    Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
                return target;
            }
            catch (Exception ex)
            {
                host.LogError(ex, "FloorDeflectionVibration Word report");
                // Only file-system failures are reworded to name the report folder; every other
                // failure shows its own message.
                host.Notify(ReportCaption, "ساخت گزارش Word ناموفق بود: " + Why(ex, host), true);
                return null;
            }
        }

        static string Why(Exception ex, IFeatureHost host)
        {
            if (ex is IOException || ex is UnauthorizedAccessException)
            {
                var edb = string.IsNullOrEmpty(host.ModelPath)
                    ? System.IO.Path.Combine(host.ReportFolder, "model.EDB") : host.ModelPath;
                // The folder named is the model's name plus " (Reports)" beside it; for
                // C:\Jobs\Tower.EDB that is C:\Jobs\Tower (Reports).
                var folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(edb) ?? "",
                    System.IO.Path.GetFileNameWithoutExtension(edb) + " (Reports)");
                return "پوشه گزارش\u200Cها کنار مدل ساخته یا نوشته نشد؛ دسترسی پوشه، یا فایلی هم\u200Cنام با آن را بررسی کنید: " + folder;
            }
            return ex.Message;
        }

        // The one place the save commands choose where a report goes: only when the report folder cannot be
        // named within Windows' path length limit does the engineer get asked.
        internal static string Target(IFeatureHost host, string ext, DateTime now, Func<string, string, string> askPath)
        {
            // Without a saved model the report is placed as if a model called model.EDB sat in the
            // host's report folder, so the folder and file names are built the same way in both
            // cases.
            var edb = string.IsNullOrEmpty(host.ModelPath)
                ? System.IO.Path.Combine(host.ReportFolder, "model.EDB") : host.ModelPath;

            var chosen = ReportPath.TryBuild(edb, ReportTag, ext, now);
            // A non-null path means the folder beside the model fits within the path limit, and no
            // dialog is shown.
            if (chosen != null) return chosen;

            // The suggested name repeats the timestamped pattern, such as
            // Tower_2024-01-31_14-05-09_FloorDeflectionVibration.pdf, so a report saved elsewhere
            // still sorts with the others.
            var suggested = System.IO.Path.GetFileNameWithoutExtension(edb) + "_" +
                now.ToString("yyyy-MM-dd_HH-mm-ss", IC) + "_" + ReportTag + "." + ext;
            // Callers and tests can pass their own askPath to avoid the modal dialog; without one,
            // the engineer is asked.
            return (askPath ?? AskPath)(suggested, ext);
        }

        static string AskPath(string suggested, string ext)
        {
            // Any extension other than docx or pdf is offered as HTML.
            using (var dialog = new SaveFileDialog
            {
                Title = "مسیر پوشه مدل برای ویندوز بیش از حد طولانی است؛ گزارش را کجا ذخیره کنیم؟",
                FileName = suggested,
                DefaultExt = ext,
                AddExtension = true,
                Filter = ext == "docx" ? "Word (*.docx)|*.docx"
                       : ext == "pdf" ? "PDF (*.pdf)|*.pdf" : "HTML (*.html)|*.html",
                RestoreDirectory = true
            })
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
        }

        public static ReportWindow SavePdf(FdvViewModel vm, IFeatureHost host, bool open = true, Action<string> done = null,
            Func<string, string, string> askPath = null)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));
            if (host == null) throw new ArgumentNullException(nameof(host));

            // The PDF command stays busy until the printing window closes.
            vm.PdfBusy = true;
            try
            {
                var now = DateTime.Now;
                var target = Target(host, "pdf", now, askPath);
                // Every early return has to clear PdfBusy and call done, because no window will
                // close later to do it.
                if (target == null)
                {
                    vm.PdfBusy = false;
                    done?.Invoke(null);   // the caller is told that nothing was saved
                    return null;
                }

                string pdf = target;
                var report = ReportWindow.PrintPdf(FdvReport.Build(vm, now), pdf, ReportCaption);
                string saved = null;
                // saved stays null until a successful save, so closing the window without saving
                // reports null to done.
                report.PdfSaved += (s, ok) =>
                {
                    if (!ok)
                    {
                        host.Notify(ReportCaption, "ذخیره گزارش PDF ناموفق بود.", true);
                        return;
                    }
                    saved = pdf;
                    // The file exists only once saving has finished, so the notice names it and opens it here.
                    host.Notify(ReportCaption, "گزارش PDF ذخیره شد: " + pdf, false);
                    if (!open) return;
                    try { Process.Start(new ProcessStartInfo(pdf) { UseShellExecute = true }); }
                    catch (Exception ex)
                    {
                        host.LogError(ex, "FloorDeflectionVibration PDF open");
                        host.Notify(ReportCaption, "گزارش PDF ذخیره شد ولی باز نشد: " + pdf, true);
                    }
                };
                // Printing failures are only logged here; the engineer learns of them through
                // PdfSaved with ok false.
                report.Failed += (s, ex) => host.LogError(ex, "FloorDeflectionVibration PDF report");
                // The command is freed and the caller told the outcome when the window closes.
                report.FormClosed += (s, e) => { vm.PdfBusy = false; done?.Invoke(saved); };
                report.Show();
                return report;
            }
            catch (Exception ex)
            {
                // This catch runs only when the window was never shown, so it clears the busy flag
                // that FormClosed would otherwise clear.
                vm.PdfBusy = false;
                host.LogError(ex, "FloorDeflectionVibration PDF report");
                host.Notify(ReportCaption, "ساخت گزارش PDF ناموفق بود: " + Why(ex, host), true);
                done?.Invoke(null);
                return null;
            }
        }

        public static ReportWindow OpenReport(FdvViewModel vm, IFeatureHost host, IWin32Window owner = null)
        {
            var now = DateTime.Now;
            var edb = string.IsNullOrEmpty(host.ModelPath)
                ? System.IO.Path.Combine(host.ReportFolder, "model.EDB") : host.ModelPath;

            // The HTML goes beside the model under the same name and timestamp as the Word and PDF reports;
            // when that folder cannot be named, it goes to a timestamped folder under the temp directory.
            string html;
            // Both the folder beside the model and the temp fallback may not exist yet, so the
            // directory is created before the window writes the HTML.
            try
            {
                html = ReportPath.TryBuild(edb, ReportTag, "html", now)
                    ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DalnoroReport",
                          now.ToString("yyyyMMdd-HHmmss", IC), ReportTag + ".html");
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(html));
            }
            catch (Exception ex)
            {
                host.LogError(ex, "FloorDeflectionVibration report");
                host.Notify(ReportCaption, "نمایش گزارش ناموفق بود: " + Why(ex, host), true);
                return null;
            }
            // Saving writes the PDF beside the report, so it can never overwrite the HTML that is on screen.
            string pdf = System.IO.Path.ChangeExtension(html, ".pdf");

            // The footer's save has no dialog, so the PDF goes beside the report and a failed save is said.
            var report = new ReportWindow(FdvReport.Build(vm, now), html, pdf, ReportCaption);
            // The second argument marks failures as errors, so a successful save notice is not
            // shown as an error.
            report.PdfSaved += (s, ok) => host.Notify(ReportCaption, ok ? "گزارش PDF ذخیره شد: " + pdf
                                                     : "ذخیره PDF گزارش ناموفق بود؛ فایل HTML کنار مدل است.", !ok);
            report.Failed += (s, ex) =>
            {
                host.LogError(ex, "FloorDeflectionVibration report");
                host.Notify(ReportCaption, "نمایش گزارش ناموفق بود: " + ex.Message, true);
            };
            if (owner != null) report.Show(owner); else report.Show();
            return report;
        }

        public static void Harvest(FdvViewModel vm, IFeatureHost host)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));
            if (host == null) throw new ArgumentNullException(nameof(host));

            var model = host.Model;
            // Without an ETABS model, the panels are emptied and computing is switched off, so
            // nothing stale stays on screen.
            if (model == null)
            {
                vm.LoadPanels(Array.Empty<FloorPanel>(), null);
                vm.Notices.Clear();
                vm.Notices.Add(new FdvNotice("مدلی از ایتبس در دسترس نیست؛ ایتبس را با مدل باز کنید و پنجره را دوباره باز کنید.", false, true));
                vm.CanCompute = false;
                return;
            }

            // Reading a big model can take many seconds: the wait cursor shows meanwhile, and the engineer's
            // own cursor is put back when the read ends.
            var cursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The panel read happens outside the beam try, so a panel failure goes to the
                // outer catch and clears everything.
                var panels = FloorHarvester.Harvest(model, true, null);

                // The steel-deck beams are read once, after the floor panels.
                BeamHarvest beams = null; Exception beamReadFailure = null;
                // A beam read failure is kept rather than thrown, so the floor panels still load;
                // it becomes a warning after LoadPanels.
                try { beams = BeamHarvester.Harvest(model, panels); }
                catch (Exception ex) { beamReadFailure = ex; host.LogError(ex, "FloorDeflectionVibration beam harvest"); }

                // When the beams' results are missing because the model has not been analysed, one analysis
                // run is made and the beams are read again. A locked model is never analysed from here.
                FdvNotice refresh = null;
                // The check compares with the beam harvester's own not-analysed reason.
                if (beams != null && beams.Beams.Count > 0 && beams.ResultsReason == BeamHarvester.NotAnalysed
                    && !model.GetModelIsLocked())
                {
                    // A non-zero analysis code is only shown in the notice when the reread still
                    // lacks results; it does not stop the reread.
                    var code = model.Analyze.RunAnalysis();
                    try { beams = BeamHarvester.Harvest(model, panels); }
                    catch (Exception ex) { beamReadFailure = ex; host.LogError(ex, "FloorDeflectionVibration beam harvest after the analysis"); }
                    refresh = beams != null && beams.ResultsReason == null
                        ? new FdvNotice("مدل برای خواندن تیرهای کف فولادی تحلیل شد.", false, false)
                        : new FdvNotice("مدل تحلیل شد ولی نتایج تیرهای کف فولادی خوانده نشد"
                            + (beams != null && beams.ResultsReason != null ? ": " + beams.ResultsReason : "")
                            + (code != 0 ? " (کد تحلیل ایتبس " + code.ToString(CultureInfo.InvariantCulture) + ")" : ""),
                            true, false);
                }

                // The notices are added after LoadPanels, so whatever notices it sets up are not
                // lost.
                vm.LoadPanels(panels, beams);
                if (refresh != null) vm.Notices.Add(refresh);
                if (beamReadFailure != null) vm.Notices.Add(new FdvNotice(
                    "خواندن تیرهای کف فولادی از مدل ناموفق بود؛ عرشه\u200Cهای فولادی بررسی نشدند: " + beamReadFailure.Message, true, false));
                vm.CanCompute = true;
            }
            catch (Exception ex)
            {
                host.LogError(ex, "FloorDeflectionVibration harvest");
                vm.LoadPanels(Array.Empty<FloorPanel>(), null);
                vm.Notices.Clear();
                vm.Notices.Add(new FdvNotice("خواندن سقف\u200Cها از مدل ناموفق بود: " + ex.Message, false, true));
                // Unlike the no-model case, computing stays enabled after a read failure.
                vm.CanCompute = true;
            }
            finally
            {
                // The engineer's own cursor is restored even when the read throws.
                Cursor.Current = cursor;
            }
        }

        /// <summary>The shell the ribbon and the tests both use; proofDir is null from the ribbon.</summary>
        public static HostShell CreateShell(FdvViewModel vm, string proofDir,
            Action reread = null, Action report = null, Action word = null, Action pdf = null)
        {
            if (vm == null) throw new ArgumentNullException(nameof(vm));

            var body = new FdvBody(vm);
            // The proof folder and the Facts callback let a test dump the window's state; from the
            // ribbon, proofDir is null.
            var shell = new HostShell(body, Caption, new Size(1400, 760),
                proofDir, () => Facts(vm, body));
            // Below this size the window's columns no longer fit.
            shell.MinimumSize = new System.Drawing.Size(1100, 600);
            // A command left null is simply not wired, so its button does nothing when pressed.
            body.CloseRequested += (s, e) => shell.Close();
            if (reread != null) body.RereadRequested += (s, e) => reread();
            if (report != null) body.ReportRequested += (s, e) => report();
            if (word != null) body.WordRequested += (s, e) => word();
            if (pdf != null) body.PdfRequested += (s, e) => pdf();

            return shell;
        }

        // Everything a reader can see, flattened, so the data proof reads the state without going through the
        // grid presenters: every panel with its deflection, limit, frequency and verdict, and every notice.
        public static IEnumerable<string> Facts(FdvViewModel vm, FdvBody body = null)
        {
            // Each line begins with a fixed tag, such as badge, row, beam or plan, so a proof can
            // be compared line by line; reordering or renaming the tags changes every stored
            // proof.
            yield return "badge=" + vm.BadgeKind + " text=" + vm.BadgeText + " rows=" + vm.Rows.Count + " notices=" + vm.Notices.Count;
            yield return string.Join("|", "summary", vm.PanelCount, vm.CheckedCount, vm.PassCount, vm.FailedCount,
                vm.AttentionCount, vm.NotCheckedCount, vm.MinFrequencyText, vm.MaxRatioText);
            yield return string.Join("|", "project", "psi=" + (vm.PsiValue?.ToString("R", IC) ?? ""),
                "psiDefault=" + (vm.Psi.IsDefault ? 1 : 0), "duration=" + vm.DurationValue.ToString(),
                "durationDefault=" + (vm.Duration.IsDefault ? 1 : 0), "view=" + vm.View.Selected?.ToString(),
                "filter=" + vm.Filter.Selected?.ToString(), "visible=" + vm.VisibleRows.Count,
                "expanded=" + vm.Expanded?.Name);
            // The PDF button's state, read from the button itself beside the view model's own flags.
            if (body != null) yield return "footer|pdfButton=" + (body.PdfButton.IsEnabled ? "enabled" : "disabled")
                + "|canSavePdf=" + (vm.CanSavePdf ? 1 : 0) + "|pdfBusy=" + (vm.PdfBusy ? 1 : 0);
            foreach (var
                n in vm.Notices) yield return "notice|" + (n.IsError ? "error" : n.IsWarning ? "warning" : "info") + "|" + n.Text;
            foreach (var p in vm.Properties)
                yield return string.Join("|", "prop", p.Name, p.Kind, p.Computable ? 1 : 0, "need=" + p.NeedText,
                    "defaults=" + string.Join(",", p.Defaulted.OrderBy(x => x, StringComparer.Ordinal)),
                    string.Join(",", p.Groups.Select(g => g.Key + ":" + Convert.ToString(g.Selected, IC) + (g.IsDefault ? "*" : ""))),
                    "As=" + p.AsText, "d=" + p.DText, "fy=" + p.FyText,
                    "AsTop=" + p.AsTopText, "Ec=" + p.EcClauseText, "E=" + p.EModelText, "AsMin=" + p.AsMinText,
                    "sketch=" + (p.Sketch == null ? "" : string.Join(",", new[] { p.Sketch.Bf, p.Sketch.Tf, p.Sketch.Bw, p.Sketch.H, p.Sketch.D, p.Sketch.As }.Select(v => v.ToString("R", IC)))));
            // The joist inputs the engineer gave for each joist property.
            foreach (var p in vm.Properties.Where(p => p.IsJoistFromEngineer))
                yield return string.Join("|", "joist", p.Name, "hb=" + p.JoistDepthText, "bw=" + p.JoistWidthText,
                    "bwDefault=" + (p.JoistWidthIsDefault ? 1 : 0),
                    "ribWeight=" + (p.RibWeight == null ? "" : Convert.ToString(p.RibWeight.Selected, IC)),
                    "ribWeightDefault=" + (p.RibWeight?.IsDefault == true ? 1 : 0),
                    "system=" + p.SystemText,
                    "model=" + p.JoistModelText);
            // Every load group of every property, each figure written round-trip with the invariant culture.
            foreach (var p in vm.Properties) foreach (var g in p.LoadGroups)
                yield return string.Format(IC, "load|{0}|{1}|{2:R}|{3:R}|{4:R}|{5:R}|{6:R}", p.Name, g.Count,
                    g.Loads.OwnKPa, g.Loads.DeadKPa, g.Loads.PermanentLiveKPa, g.Loads.TransientLiveKPa, g.ScaleKPa);
            foreach (var r in vm.Rows)
                yield return "row|" + string.Join("|", r.Name, r.Span, r.DeltaLive, r.LimitLive, r.DeltaAfter, r.LimitAfter,
                    r.Frequency, r.FrequencyMin, r.VerdictKind, r.Verdict, r.Property, r.DeltaIs, r.LiveBarKind,
                    r.AfterBarKind, r.FreqBarKind);
            // Each row's support, its tip, the continuity at both ends, and what governs its frequency.
            foreach (var r in vm.Rows)
                yield return "sup|" + string.Join("|", r.Name, r.Support, r.SupportTip ?? "",
                    r.ContinuousAtStart ? 1 : 0, r.ContinuousAtEnd ? 1 : 0, r.Result?.FrequencyGovernedBy ?? "");
            // Each joist property's continuity choice, its continuous panels and the top-bar question's state.
            foreach (var p in vm.Properties.Where(p => p.IsJoist))
                yield return "cont|" + string.Join("|", p.Name, Convert.ToString(p.Groups.FirstOrDefault(g => g.Key == "Continuity")?.Selected, IC),
                    p.ContinuousPanels, p.ShowTopBars ? 1 : 0, p.TopBarsMissing ? 1 : 0, p.ContinuityText);
            yield return "anyContinuousEnd=" + (vm.AnyContinuousEnd ? 1 : 0);
            // The construction note: whether it shows, its text, and whether it is needed.
            yield return string.Join("|", "construction", "show=" + (vm.ShowConstruction ? 1 : 0),
                "text=" + vm.ConstructionText, "needed=" + (vm.ConstructionNeeded ? 1 : 0));
            // The beam counts by verdict and how many beam rows are visible.
            yield return string.Join("|", "beams", vm.BeamCount, vm.BeamFailCount, vm.BeamAttentionCount,
                vm.BeamPassCount, vm.BeamNotCheckedCount, "visible=" + vm.VisibleBeamRows.Count);
            foreach (var b in vm.BeamRows)
                yield return "beam|" + string.Join("|", b.Name, b.Section, b.Kind, b.Span, b.Stage1, b.Stage1Limit,
                    b.Live, b.LiveLimit, b.Total, b.TotalLimit, b.DeltaIs, b.Frequency, b.FrequencyMin,
                    b.VerdictKind, b.Verdict, b.Properties, b.IText);
            // Steel decks and properties that have answers but cannot be computed: the deck's kind, its beams,
            // the composite state and the shored decision.
            foreach (var p in vm.Properties.Where(p => p.IsSteelDeck || (p.HasAnswers && !p.Computable)))
                yield return "deck|" + string.Join("|", p.Name, "steel=" + (p.IsSteelDeck ? 1 : 0), "beams=" + p.Beams.Count,
                    "composite=" + p.Beams.Composite, "shored=" + (p.ShoredEffective ? 1 : 0),
                    "shoredDefault=" + (p.Groups.FirstOrDefault(g => g.Key == "Shored")?.IsDefault == true ? 1 : 0),
                    "text=" + p.BeamsText);
            // Every point the plan drew, with the position its marker sits at in the window; a point the plan
            // cannot place reads NaN.
            if (body?.Plan != null && vm.ShowPlan)
            {
                yield return string.Format(IC, "plan|story={0}|metric={1}|panels={2}|selected={3}|stories={4}",
                    vm.Story.Selected, vm.Metric.Selected, vm.PlanPanels.Count, vm.SelectedRow?.Name,
                    string.Join(",", vm.Story.Options.Select(o => o.Value)));
                foreach (var p in vm.PlanPanels)
                {
                    // The marker position is measured in the body's coordinates, so it reflects
                    // the real layout; a panel with no sample point is written as NaN,NaN.
                    var point = body.Plan.SamplePoint(p.Row);
                    var at = point.HasValue ? body.Plan.TranslatePoint(point.Value, body) : new System.Windows.Point(double.NaN, double.NaN);
                    yield return string.Format(IC, "pp|{0}|{1}|{2}|{3:0.##}|{4:0.##}|{5}", p.Row.Name, p.Band,
                        p.RatioText, at.X, at.Y, p.Row.VerdictKind);
                }
                foreach (var b in vm.PlanBeams)
                {
                    var point = body.Plan.BeamSamplePoint(b);
                    var at = point.HasValue ? body.Plan.TranslatePoint(point.Value, body) : new System.Windows.Point(double.NaN, double.NaN);
                    yield return string.Format(IC, "pb|{0}|{1}|{2}|{3:0.##}|{4:0.##}|{5}", b.Row.Name, b.Band,
                        b.Ratio.HasValue ? b.Ratio.Value.ToString("0.00", IC) : "", at.X, at.Y, b.Row.VerdictKind);
                }
            }
            if (body?.Chart != null && vm.ShowChart)
            {
                var axes = body.Chart;
                // The chart's scale and plot area, then every point it shows.
                yield return string.Format(IC, "chart|xmax={0}|ymax={1}|plot={2:0.##},{3:0.##},{4:0.##},{5:0.##}|points={6}|xmin={7}|ymin={8}",
                    axes.XMax, axes.YMax, axes.Plot.Left, axes.Plot.Top, axes.Plot.Width, axes.Plot.Height,
                    vm.ChartPoints.Count, axes.XMin, axes.YMin);
                foreach (var point in vm.ChartPoints)
                    yield return string.Format(IC, "point|{0:R}|{1:R}|{2:R}|{3}|{4}", point.DeltaIs, point.F,
                        point.FMin, point.Kind, point.Label);
            }
        }
    }
}
