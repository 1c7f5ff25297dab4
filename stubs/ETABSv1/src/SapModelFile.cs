// Stands in for ETABS's API (ETABSv1): a cSapModel whose model is a JSON model file (format in ModelFile.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ETABSv1
{
    /// <summary>
    /// The model the host hands to a plug-in: <c>new SapModelFile()</c>, then <c>File.OpenFile(path)</c>.
    /// It answers from the file's data and does not analyse: results come from the file.
    /// </summary>
    public sealed class SapModelFile : cSapModel, cFile
    {
        internal ModelFile Data = new ModelFile();
        internal string Path = "";
        internal eUnits FileUnits = eUnits.kN_m_C, Units = eUnits.kN_m_C;
        /// <summary>Group name → its objects (ETABS object type 1 point, 2 frame, 5 area; name).</summary>
        internal Dictionary<string, List<(int Type, string Name)>> Groups = Names<List<(int, string)>>();
        internal HashSet<string> SelectedCases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal HashSet<string> SelectedCombos = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public SapModelFile()
        {
            Story = new StoryOf(this); AreaObj = new AreaObjOf(this); FrameObj = new FrameObjOf(this); PointObj = new PointObjOf(this);
            PropArea = new PropAreaOf(this); PropFrame = new PropFrameOf(this); PropMaterial = new PropMaterialOf(this);
            Analyze = new AnalyzeOf(this); DatabaseTables = new TablesOf(this); LoadPatterns = new LoadPatternsOf(this);
            LoadCases = new LoadCasesOf(this); RespCombo = new CombosOf(this); Results = new ResultsOf(this); GroupDef = new GroupsOf(this);
        }

        public cFile File => this;
        public cStory Story { get; }
        public cAnalyze Analyze { get; }
        public cDatabaseTables DatabaseTables { get; }
        public cPropArea PropArea { get; }
        public cPropFrame PropFrame { get; }
        public cPropMaterial PropMaterial { get; }
        public cAreaObj AreaObj { get; }
        public cFrameObj FrameObj { get; }
        public cPointObj PointObj { get; }
        public cLoadPatterns LoadPatterns { get; }
        public cLoadCases LoadCases { get; }
        public cCombo RespCombo { get; }
        public cAnalysisResults Results { get; }
        public cGroup GroupDef { get; }
        public cDesignSteel DesignSteel => new DesignCodeOf(() => Data.SteelCode);
        public cDesignConcrete DesignConcrete => new DesignCodeOf(() => Data.ConcreteCode);

        /// <summary>The steel or the concrete frame design code the file sets.</summary>
        sealed class DesignCodeOf : cDesignSteel, cDesignConcrete
        {
            readonly Func<string> code;
            public DesignCodeOf(Func<string> code) { this.code = code; }
            public int GetCode(ref string CodeName)
            {
                CodeName = code() ?? "";
                return 0;
            }
        }

        /// <summary>Reads the model file; the present units become the file's units. Non-zero when it cannot be read.</summary>
        public int OpenFile(string FileName)
        {
            ModelFile data;
            eUnits units;
            try
            {
                data = JsonConvert.DeserializeObject<ModelFile>(System.IO.File.ReadAllText(FileName));
                if (data == null || !TryEnum(data.Units, out units)) return 1;
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return 1;
            }
            Data = data;
            Path = System.IO.Path.GetFullPath(FileName);
            FileUnits = Units = units;
            Groups = Names<List<(int, string)>>();
            foreach (var g in data.Groups)
                Groups[g.Name] = g.Points.Select(n => (1, n)).Concat(g.Frames.Select(n => (2, n))).Concat(g.Areas.Select(n => (5, n))).ToList();
            SelectedCases.Clear();
            SelectedCombos.Clear();
            return 0;
        }

        public string GetModelFilename(bool IncludePath = true) => IncludePath ? Path : System.IO.Path.GetFileName(Path);

        public int GetVersion(ref string Version, ref double MyVersionNumber)
        {
            Version = Data.Version;
            string lead = new string(Version.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            string[] parts = lead.Split('.');
            double.TryParse(parts.Length > 1 ? parts[0] + "." + parts[1] : parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out MyVersionNumber);
            return 0;
        }

        public eUnits GetPresentUnits() => Units;

        public int SetPresentUnits(eUnits Units)
        {
            if (!Enum.IsDefined(typeof(eUnits), Units)) return 1;
            this.Units = Units;
            return 0;
        }

        public bool GetModelIsLocked() => Data.Locked;

        /// <summary>As in ETABS, unlocking the model deletes its analysis results.</summary>
        public int SetModelIsLocked(bool Lockit = true)
        {
            Data.Locked = Lockit;
            if (!Lockit) Data.Analysed = false;
            return 0;
        }

        // ---- units: a value from the file, with force power f and length power l, in the present units ----

        static double ForceInN(eUnits u)
        {
            switch (u.ToString().Split('_')[0])
            {
                case "lb": return 4.4482216152605;
                case "kip": return 4448.2216152605;
                case "kN": return 1000.0;
                case "kgf": return 9.80665;
                case "Ton": return 9806.65;
                default: return 1.0;
            }
        }

        static double LengthInM(eUnits u)
        {
            switch (u.ToString().Split('_')[1])
            {
                case "in": return 0.0254;
                case "ft": return 0.3048;
                case "mm": return 0.001;
                case "cm": return 0.01;
                default: return 1.0;
            }
        }

        internal double Q(double v, int f, int l) =>
            v * Math.Pow(ForceInN(FileUnits) / ForceInN(Units), f) * Math.Pow(LengthInM(FileUnits) / LengthInM(Units), l);

        internal double L(double v) => Q(v, 0, 1);

        /// <summary>Acceleration of gravity in the present length unit per second squared.</summary>
        internal double G => 9.80665 / LengthInM(Units);

        /// <summary>Force and length powers of the table field dimensions the model file names.</summary>
        internal static readonly Dictionary<string, (int F, int L)> Dimensions = new Dictionary<string, (int, int)>(StringComparer.OrdinalIgnoreCase)
        {
            ["length"] = (0, 1), ["area"] = (0, 2), ["force"] = (1, 0), ["moment"] = (1, 1),
            ["stress"] = (1, -2), ["weight"] = (1, -3), ["mass"] = (1, -1),
        };

        // ---- look-ups by name (ETABS names are not case-sensitive) ----

        internal static Dictionary<string, T> Names<T>() => new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        internal static T Find<T>(IEnumerable<T> list, Func<T, string> name, string wanted) =>
            wanted == null ? default(T) : list.FirstOrDefault(x => string.Equals(name(x), wanted, StringComparison.OrdinalIgnoreCase));

        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal static bool TryEnum<T>(string name, out T value) where T : struct =>
            Enum.TryParse(name ?? "", true, out value) && Enum.IsDefined(typeof(T), value);
    }
}
