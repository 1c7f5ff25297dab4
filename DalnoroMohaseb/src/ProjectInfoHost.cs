using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using ETABSv1;
using KMDataBase;
using LanleVan.ProjectInfo.Host;
using LanleVan.ProjectInfo.Model;
using LanleVan.ProjectInfo.Ui;

namespace DalnoroMohaseb
{
    /// <summary>
    /// What the project-information window asks of the program: the project record beside the model, the
    /// model's storeys and the lateral systems, the edition 5 design spectrum, values read from the model,
    /// the sub-windows, import and export, the cover image, save and the questions.
    /// </summary>
    public class ProjectInfoHost : IProjectInfoHost
    {
        const string Caption = Texts.WindowTitle;

        readonly FeatureHost host;
        ClassicLists lists;

        public ProjectInfoHost(FeatureHost host)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
        }

        cSapModel Model => host.Model;

        public string ModelName => Path.GetFileName(host.ModelPath);

        public string ProjectFileName => Path.GetFileName(host.Store.FilePath);

        public KMData Store => host.Store.Data;

        /// <summary>Read from the model once per window.</summary>
        public ClassicLists Lists => lists ?? (lists = new ClassicLists(Storeys(Model), LateralSystems));

        /// <summary>The model's storeys by elevation, top first and the base last, as ETABS's story table lists them.</summary>
        public static IReadOnlyList<string> Storeys(cSapModel model)
        {
            if (model == null) return new string[0];
            int count = 0;
            string[] names = null, similarTo = null;
            double[] elevations = null, heights = null, spliceHeights = null;
            bool[] master = null, splice = null;
            if (model.Story.GetStories(ref count, ref names, ref elevations, ref heights, ref master, ref similarTo, ref splice, ref spliceHeights) != 0
                || names == null)
                return new string[0];
            return Enumerable.Range(0, count).OrderByDescending(i => elevations[i]).Select(i => names[i]).ToList();
        }

        /// <summary>The lateral load-resisting systems of Standard 2800 (family:system).</summary>
        public static readonly IReadOnlyList<string> LateralSystems = new[]
        {
            "سیستم دیوارهای باربر:دیوارهای برشی بتن مسلح ویژه",
            "سیستم دیوارهای باربر:دیوارهای برشی بتن مسلح متوسط",
            "سیستم دیوارهای باربر:دیوارهای برشی بتن مسلح معمولی",
            "سیستم قاب ساختمانی:دیوارهای برشی بتن مسلح ویژه",
            "سیستم قاب ساختمانی:دیوارهای برشی بتن مسلح متوسط",
            "سیستم قاب ساختمانی:مهاربندی واگرای ویژه فولادی",
            "سیستم قاب ساختمانی:مهاربندی کمانش‌تاب",
            "سیستم قاب ساختمانی:مهاربندی همگرای ویژه فولادی",
            "سیستم قاب ساختمانی:مهاربندی همگرای معمولی فولادی",
            "سیستم قاب خمشی:قاب خمشی بتن مسلح ویژه",
            "سیستم قاب خمشی:قاب خمشی بتن مسلح متوسط",
            "سیستم قاب خمشی:قاب خمشی بتن مسلح معمولی",
            "سیستم قاب خمشی:قاب خمشی فولادی ویژه",
            "سیستم قاب خمشی:قاب خمشی فولادی متوسط",
            "سیستم قاب خمشی:قاب خمشی فولادی معمولی",
            "سیستم دوگانه یا ترکیبی:قاب خمشی بتن مسلح ویژه + دیوارهای برشی بتن مسلح ویژه",
            "سیستم دوگانه یا ترکیبی:قاب خمشی بتن مسلح متوسط + دیوارهای برشی بتن مسلح متوسط",
            "سیستم دوگانه یا ترکیبی:قاب خمشی فولادی ویژه + مهاربندی واگرای ویژه فولادی",
            "سیستم دوگانه یا ترکیبی:قاب خمشی فولادی ویژه + مهاربندی همگرای ویژه فولادی",
            "سیستم دوگانه یا ترکیبی:قاب خمشی فولادی متوسط + مهاربندی همگرای ویژه فولادی",
        };

        // Site coefficients by soil class I to V (rows) at Ss = 0.25, 0.5, 0.75, 1.0, 1.25 and at
        // S1 = 0.1, 0.2, 0.3, 0.4, 0.5 (columns), straight-line between columns and constant outside them.
        // The values (and the group limits below) are those of ASCE 7-10 tables 11.4-1/2 and 11.6-1/2 for
        // site classes A to E, used here because the standard's own tables were not at hand; check them against
        // Standard 2800 ed. 5.
        static readonly double[,] Fa =
        {
            { 0.8, 0.8, 0.8, 0.8, 0.8 },
            { 1.0, 1.0, 1.0, 1.0, 1.0 },
            { 1.2, 1.2, 1.1, 1.0, 1.0 },
            { 1.6, 1.4, 1.2, 1.1, 1.0 },
            { 2.5, 1.7, 1.2, 0.9, 0.9 },
        };
        static readonly double[,] Fv =
        {
            { 0.8, 0.8, 0.8, 0.8, 0.8 },
            { 1.0, 1.0, 1.0, 1.0, 1.0 },
            { 1.7, 1.6, 1.5, 1.4, 1.3 },
            { 2.4, 2.0, 1.8, 1.6, 1.5 },
            { 3.5, 3.2, 2.8, 2.4, 2.4 },
        };
        static readonly string[] SoilClasses = { "I", "II", "III", "IV", "V" };

        /// <summary>
        /// SDS = 2/3·Fa·Ss and SD1 = 2/3·Fv·S1, and the seismic design group (1 to 3) from SDS and SD1, where
        /// importance group 1 reaches the higher group sooner. Soil class VI (or any other) has no table
        /// values and needs a site-specific spectrum: null.
        /// </summary>
        public DesignRows DesignSpectrum(double ss, double s1, string soilClass, int importanceGroup)
        {
            int soil = Array.IndexOf(SoilClasses, (soilClass ?? "").Trim());
            if (soil < 0) return null;
            double sds = 2.0 / 3.0 * Coefficient(Fa, soil, ss, 0.25) * ss;
            double sd1 = 2.0 / 3.0 * Coefficient(Fv, soil, s1, 0.1) * s1;
            bool essential = importanceGroup == 1;
            int Group(double value, double low, double mid, double high) =>
                value < low ? 1 : value < mid ? (essential ? 2 : 1) : value < high ? (essential ? 3 : 2) : 3;
            int sdc = Math.Max(Group(sds, 0.167, 0.33, 0.50), Group(sd1, 0.067, 0.133, 0.20));
            return new DesignRows(sds, sd1, sdc);
        }

        static double Coefficient(double[,] table, int soil, double value, double step)
        {
            double at = value / step - 1;
            if (at <= 0) return table[soil, 0];
            if (at >= 4) return table[soil, 4];
            int i = (int)Math.Floor(at);
            return table[soil, i] + (at - i) * (table[soil, Math.Min(i + 1, 4)] - table[soil, i]);
        }

        public virtual void Notify(string title, string text, bool isError) => host.Notify(title, text, isError);

        public virtual bool Confirm(string title, string question) => host.Confirm(title, question);

        /// <summary>The structure type from the design of the model's frames, the storey count, the program's version and the design code.</summary>
        public string ReadFromEtabs(string key, ProjectInfoRecord record, out string note)
        {
            note = "";
            if (Model == null)
            {
                note = Texts.NoModel;
                return null;
            }
            switch (key)
            {
                case "StrTypeCbx":
                    var procedures = DesignProcedures();
                    int concrete = procedures.Count(p => p == ConcreteDesign), steel = procedures.Count(p => p == SteelDesign);
                    if (concrete == steel) { note = Texts.StructureTypeUnknown; return null; }
                    return concrete > steel ? "بتنی" : "فولادی";
                case "FloorNoNumericUpDown":
                    // The storeys above the base, less the penthouses the record counts.
                    int floors = Lists.Stories.Count - 1 - (int)record["KharposhteNoNumericUpDown"].NumberValue;
                    if (floors < 1) { note = Texts.PenthousesNotBelowFloors; return null; }
                    note = Texts.CheckFloorsAndPenthouses;
                    return floors.ToString(CultureInfo.InvariantCulture);
                case "EtabsVersionTxb":
                    string version = "";
                    double number = 0;
                    return Model.GetVersion(ref version, ref number) == 0 ? "ETABS " + version : null;
                case "DesignCodeTxb":
                    // The frame design code of the chosen structure type; with none chosen, every code the model sets.
                    string steelCode = "", concreteCode = "";
                    if (Model.DesignSteel.GetCode(ref steelCode) != 0) steelCode = "";
                    if (Model.DesignConcrete.GetCode(ref concreteCode) != 0) concreteCode = "";
                    string type = record["StrTypeCbx"].Text;
                    string code = type == "فولادی" ? steelCode : type == "بتنی" ? concreteCode
                        : string.Join(" / ", new[] { steelCode, concreteCode }.Where(c => !string.IsNullOrWhiteSpace(c)));
                    if (string.IsNullOrWhiteSpace(code)) note = Texts.DesignCodeNotFound;
                    return string.IsNullOrWhiteSpace(code) ? null : code;
                default:
                    return null;
            }
        }

        // The frame design procedures of ETABS's API.
        const int SteelDesign = 1, ConcreteDesign = 2;

        /// <summary>The design procedure of every frame of the model.</summary>
        List<int> DesignProcedures()
        {
            var result = new List<int>();
            int count = 0;
            string[] frames = null;
            if (Model.FrameObj.GetNameList(ref count, ref frames) != 0 || frames == null) return result;
            foreach (var frame in frames.Take(count))
            {
                int procedure = 0;
                if (Model.FrameObj.GetDesignProcedure(frame, ref procedure) == 0) result.Add(procedure);
            }
            return result;
        }

        /// <summary>"v4A": the design acceleration A by the city's hazard zone; "period": the model's modal periods, checked by the user, into the record; "storeyDimensions": the record's storey and plan dimensions.</summary>
        public SubWindowResult OpenSubWindow(string which, out string value)
        {
            value = null;
            switch (which)
            {
                case "v4A":
                    var zones = new[] { "0.35 — پهنه با خطر نسبی خیلی زیاد", "0.30 — پهنه با خطر نسبی زیاد", "0.25 — پهنه با خطر نسبی متوسط", "0.20 — پهنه با خطر نسبی کم" };
                    var zone = Ask("نسبت شتاب مبنای طرح (A)", new[] { "پهنه لرزه‌خیزی شهر محل پروژه" }, null, zones);
                    if (zone == null) return SubWindowResult.None;
                    value = zone[0].Substring(0, 4);
                    return SubWindowResult.Value;
                case "period":
                    var modal = ModalPeriods();
                    if (modal == null)
                    {
                        Notify(Caption, "مدل نتایج تحلیل مودال ندارد؛ مدل را تحلیل کنید و دوباره امتحان کنید.", true);
                        return SubWindowResult.None;
                    }
                    var periods = Ask("دوره تناوب تحلیلی", new[] { "امتداد X (ثانیه)", "امتداد Y (ثانیه)" }, modal, null);
                    if (periods == null) return SubWindowResult.None;
                    host.Store.SetValue("AnalyticalTxTbx", periods[0]);
                    host.Store.SetValue("AnalyticalTyTbx", periods[1]);
                    host.Flush(Caption);
                    return SubWindowResult.StoreChanged;
                case "storeyDimensions":
                    // Every storey but the base, top first, with the dimensions kept for it.
                    var storeys = Storeys(Model).ToList();
                    if (storeys.Count == 0)
                    {
                        Notify(Caption, Texts.NoModel, true);
                        return SubWindowResult.None;
                    }
                    storeys.RemoveAt(storeys.Count - 1);
                    var kept = Store.ListOfUserStoryDimentionsBO ?? new List<Dalnoro.BO.StoryDimentionsBO>();
                    string Kept(string storey, bool x) =>
                        kept.Where(d => d.StoryName == storey).Select(d => (x ? d.DimensionX : d.DimensionY).ToString(CultureInfo.InvariantCulture)).FirstOrDefault() ?? "";
                    var dims = Ask("ابعاد طبقات", storeys.SelectMany(n => new[] { n + " — X (m)", n + " — Y (m)" }).ToArray(),
                        storeys.SelectMany(n => new[] { Kept(n, true), Kept(n, false) }).ToArray(), null);
                    if (dims == null) return SubWindowResult.None;
                    var list = new List<Dalnoro.BO.StoryDimentionsBO>();
                    for (int i = 0; i < storeys.Count; i++)
                        if (double.TryParse(dims[2 * i], NumberStyles.Float, CultureInfo.InvariantCulture, out double dx)
                            && double.TryParse(dims[2 * i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out double dy))
                            list.Add(new Dalnoro.BO.StoryDimentionsBO { StoryName = storeys[i], DimensionX = dx, DimensionY = dy });
                    Store.ListOfUserStoryDimentionsBO = list;
                    host.Flush(Caption);
                    // No field of the window shows the list, so the window is not reloaded and keeps its unsaved edits.
                    return SubWindowResult.None;
                default:
                    Notify(Caption, Texts.NotYetHere, false);
                    return SubWindowResult.None;
            }
        }

        /// <summary>
        /// The periods of the modes with the largest UX and the largest UY mass ratio, from the model's modal results;
        /// null when the model has none (not analysed).
        /// </summary>
        string[] ModalPeriods()
        {
            string[] keys = null, fields = null, data = null;
            int version = 0, n = 0;
            if (Model == null || Model.DatabaseTables.GetTableForDisplayArray("Modal Participating Mass Ratios", ref keys, "", ref version, ref fields, ref n, ref data) != 0
                || n == 0 || fields == null || data == null) return null;
            string Cell(int row, string key) => data[row * fields.Length + Array.IndexOf(fields, key)];
            string PeriodOfLargest(string ratio) => Cell(Enumerable.Range(0, n)
                .OrderByDescending(i => double.Parse(Cell(i, ratio), NumberStyles.Float, CultureInfo.InvariantCulture)).First(), "Period");
            return new[] { PeriodOfLargest("UX"), PeriodOfLargest("UY") };
        }

        /// <summary>A small dialog: a text box per label (scrolled past 600 px, for tall models), or one list of choices; null when cancelled.</summary>
        protected virtual string[] Ask(string title, string[] labels, string[] values, string[] choices)
        {
            using (var form = new Form { Text = title, RightToLeft = RightToLeft.Yes, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new System.Drawing.Size(380, Math.Min(600, 40 + labels.Length * 30)), AutoScroll = true })
            {
                var boxes = new List<Control>();
                for (int i = 0; i < labels.Length; i++)
                {
                    form.Controls.Add(new Label { Text = labels[i], Left = 190, Top = 12 + i * 30, Width = 160 });
                    Control box = choices == null
                        ? new TextBox { Text = values[i] }
                        : (Control)new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = choices };
                    box.SetBounds(10, 8 + i * 30, 170, 24);
                    form.Controls.Add(box);
                    boxes.Add(box);
                }
                var ok = new Button { Text = "تأیید", DialogResult = DialogResult.OK, Left = 10, Top = 10 + labels.Length * 30 };
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                return form.ShowDialog(host.Owner) == DialogResult.OK ? boxes.Select(b => b.Text).ToArray() : null;
            }
        }

        /// <summary>Reads the record beside the model again, into the live record that every part shares; a model not saved yet has none.</summary>
        public bool ReloadFromModel()
        {
            if (host.Store.FilePath.Length == 0) return false;
            try
            {
                Copy(ProjectStore.Open(host.ModelPath).Data, Store, ImportScope.All);
                return true;
            }
            catch (Exception ex)
            {
                host.LogError(ex, Caption);
                return false;
            }
        }

        public bool ImportFromFile(ImportScope scope)
        {
            string path;
            using (var dialog = new OpenFileDialog { Filter = FileFilter })
                path = dialog.ShowDialog(host.Owner) == DialogResult.OK ? dialog.FileName : null;
            if (path == null) return false;
            try
            {
                Copy(ReadFile(path), Store, scope);
                return true;
            }
            catch (Exception ex)
            {
                host.LogError(ex, Caption);
                Notify(Caption, Texts.ImportFailed + ex.Message, true);
                return false;
            }
        }

        public void ExportToFile(ProjectInfoRecord record)
        {
            string path;
            using (var dialog = new SaveFileDialog { Filter = FileFilter, FileName = Path.GetFileNameWithoutExtension(host.ModelPath) + ProjectStore.Extension })
                path = dialog.ShowDialog(host.Owner) == DialogResult.OK ? dialog.FileName : null;
            if (path == null) return;
            try
            {
                WriteFile(path, record);
                Notify(Caption, Texts.ExportDone, false);
            }
            catch (Exception ex)
            {
                host.LogError(ex, Caption);
                Notify(Caption, Texts.ExportFailed + ex.Message, true);
            }
        }

        const string FileFilter = "اطلاعات پروژه (*" + ProjectStore.Extension + ")|*" + ProjectStore.Extension;

        /// <summary>The record as the window shows it, with the store's image, report files and storey dimensions, in the store's file form.</summary>
        public void WriteFile(string path, ProjectInfoRecord record)
        {
            var data = new KMData
            {
                ListOfObjects = new List<KMData.MyObj>(Store.ListOfObjects ?? new List<KMData.MyObj>()),
                ListOfUserStoryDimentionsBO = Store.ListOfUserStoryDimentionsBO,
                ListOfLastSavedStoryDimentionsBO = Store.ListOfLastSavedStoryDimentionsBO,
            };
            record.SaveInto(data, Store.ImagePath, Store.ListOfReportFiles);
            using (var stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, data);
        }

        public static KMData ReadFile(string path)
        {
            using (var stream = File.OpenRead(path))
                return (KMData)new BinaryFormatter().Deserialize(stream);
        }

        /// <summary>Everything, the plug-in's values, or the user rows of one record into another.</summary>
        public static void Copy(KMData from, KMData to, ImportScope scope)
        {
            if (scope != ImportScope.UserRows) to.ListOfObjects = from.ListOfObjects ?? new List<KMData.MyObj>();
            if (scope != ImportScope.PluginFields) to.ListOfUserObjects = from.ListOfUserObjects ?? new List<KMData.MyObj>();
            if (scope != ImportScope.All) return;
            to.ImagePath = from.ImagePath;
            to.ListOfReportFiles = from.ListOfReportFiles ?? new Dictionary<string, string>();
            to.ListOfUserStoryDimentionsBO = from.ListOfUserStoryDimentionsBO;
            to.ListOfLastSavedStoryDimentionsBO = from.ListOfLastSavedStoryDimentionsBO;
        }

        /// <summary>The cover image, at most 1 MB.</summary>
        public bool PickImage()
        {
            string path;
            using (var dialog = new OpenFileDialog { Filter = "تصویر|*.png;*.jpg;*.jpeg;*.bmp;*.gif" })
                path = dialog.ShowDialog(host.Owner) == DialogResult.OK ? dialog.FileName : null;
            if (path == null) return false;
            try
            {
                if (new FileInfo(path).Length > 1024 * 1024)
                {
                    Notify(Caption, Texts.ImageTooLarge, true);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Notify(Caption, Texts.ImageFailed + ex.Message, true);
                return false;
            }
            Store.ImagePath = path;
            host.Flush(Caption);
            return true;
        }

        public bool WordInstalled()
        {
            if (Type.GetTypeFromProgID("Word.Application") != null) return true;
            Notify(Texts.BookletTitle, "Microsoft Word روی این رایانه نصب نیست.", true);
            return false;
        }

        /// <summary>The reports that go into the booklet after its first page: chosen files, kept by name.</summary>
        public bool ShowReportOptions()
        {
            string[] paths;
            using (var dialog = new OpenFileDialog { Multiselect = true, Filter = "Word|*.docx;*.doc" })
                paths = dialog.ShowDialog(host.Owner) == DialogResult.OK ? dialog.FileNames : null;
            if (paths == null) return false;
            if (Store.ListOfReportFiles == null) Store.ListOfReportFiles = new Dictionary<string, string>();
            foreach (var path in paths) Store.ListOfReportFiles[Path.GetFileNameWithoutExtension(path)] = path;
            host.Flush(Caption);
            return true;
        }

        /// <summary>Writes the record into the live store and keeps it beside the model.</summary>
        public bool Save(ProjectInfoRecord record)
        {
            // The classic program refuses a model path with Persian folder names.
            // An unsaved model has no path yet (and keeps its record in memory).
            if (host.ModelPath.Length > 0 && (Path.GetDirectoryName(host.ModelPath) ?? "").Any(c => c >= '\u0600' && c <= '\u06FF'))
            {
                Notify(Caption, Texts.FarsiPath(host.ModelPath), true);
                return false;
            }
            try
            {
                record.SaveInto(Store);
                host.Store.Save();
                return true;
            }
            catch (Exception ex)
            {
                host.LogError(ex, Caption);
                Notify(Caption, Texts.SaveFailed + " " + ex.Message, true);
                return false;
            }
        }

        public virtual SaveChoice AskSaveChanges()
        {
            var answer = MessageBox.Show(host.Owner, Texts.SaveChangesQuestion + "\n\n" + "بله: " + Texts.SaveChangesYes + "    خیر: " + Texts.SaveChangesNo + "    انصراف: " + Texts.SaveChangesStay,
                Caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
            return answer == DialogResult.Yes ? SaveChoice.Save : answer == DialogResult.No ? SaveChoice.Discard : SaveChoice.Stay;
        }

        /// <summary>Warns when the model has frames designed in the other material than the chosen structure type.</summary>
        public string StructureTypeWarning(string structureType)
        {
            if (Model == null) return null;
            var procedures = DesignProcedures();
            if (structureType == "فولادی" && procedures.Contains(ConcreteDesign)) return Texts.StrTypeHasConcrete;
            if (structureType == "بتنی" && procedures.Contains(SteelDesign)) return Texts.StrTypeHasSteel;
            return null;
        }
    }
}
