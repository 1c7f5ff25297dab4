// Stands in for ETABS's API (ETABSv1): load patterns and cases, groups, database tables, analysis and results of the model file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ETABSv1
{
    /// <summary>No analysis is made: running it marks the file's results as there, and locks the model as ETABS does.</summary>
    sealed class AnalyzeOf : cAnalyze
    {
        readonly SapModelFile m;
        internal AnalyzeOf(SapModelFile m) { this.m = m; }

        public int RunAnalysis()
        {
            if (m.Path.Length == 0) return 1;
            m.Data.Analysed = true;
            m.Data.Locked = true;
            return 0;
        }

        /// <summary>Status 4 (finished) for every case of an analysed model, else 1 (not run).</summary>
        public int GetCaseStatus(ref int NumberItems, ref string[] CaseName, ref int[] Status)
        {
            CaseName = m.Data.LoadCases.Select(c => c.Name).ToArray();
            NumberItems = CaseName.Length;
            Status = Enumerable.Repeat(m.Data.Analysed ? 4 : 1, NumberItems).ToArray();
            return 0;
        }
    }

    /// <summary>The file's tables by key; numbers of the fields the file gives a dimension follow the present units. The group is not applied.</summary>
    sealed class TablesOf : cDatabaseTables
    {
        readonly SapModelFile m;
        internal TablesOf(SapModelFile m) { this.m = m; }

        public int GetTableForEditingArray(string TableKey, string GroupName, ref int TableVersion, ref string[] FieldsKeysIncluded,
            ref int NumberRecords, ref string[] TableData)
        {
            if (TableKey == null || !m.Data.Tables.TryGetValue(TableKey, out var t) || t.Results) return 1;
            return Answer(t, null, ref TableVersion, ref FieldsKeysIncluded, ref NumberRecords, ref TableData);
        }

        public int GetTableForDisplayArray(string TableKey, ref string[] FieldKeyList, string GroupName, ref int TableVersion,
            ref string[] FieldsKeysIncluded, ref int NumberRecords, ref string[] TableData)
        {
            if (TableKey == null || !m.Data.Tables.TryGetValue(TableKey, out var t) || (t.Results && !m.Data.Analysed)) return 1;
            return Answer(t, FieldKeyList, ref TableVersion, ref FieldsKeysIncluded, ref NumberRecords, ref TableData);
        }

        /// <summary>Row-major data of the asked fields (all when the list is empty), in the table's field order.</summary>
        int Answer(TableData t, string[] asked, ref int version, ref string[] fields, ref int records, ref string[] data)
        {
            var columns = Enumerable.Range(0, t.Fields.Count)
                .Where(i => asked == null || asked.Length == 0 || asked.Contains(t.Fields[i], StringComparer.OrdinalIgnoreCase)).ToList();
            // TableVersion is always 1 in this stub. ETABS returns the version number of the
            // table's definition.
            version = 1;
            fields = columns.Select(i => t.Fields[i]).ToArray();
            records = t.Rows.Count;
            data = t.Rows.SelectMany(r => columns.Select(i => Cell(t, t.Fields[i], i < r.Count ? r[i] : null))).ToArray();
            return 0;
        }

        string Cell(TableData t, string field, JValue v)
        {
            if (v == null || v.Type == JTokenType.Null) return "";
            string text = Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            if (!t.Units.TryGetValue(field, out string dim) || !SapModelFile.Dimensions.TryGetValue(dim, out var d)
                || !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double x)) return text;
            return m.Q(x, d.F, d.L).ToString("G15", CultureInfo.InvariantCulture);
        }
    }

    sealed class LoadPatternsOf : cLoadPatterns
    {
        readonly SapModelFile m;
        internal LoadPatternsOf(SapModelFile m) { this.m = m; }

        public int GetNameList(ref int NumberNames, ref string[] MyName)
        {
            MyName = m.Data.LoadPatterns.Select(p => p.Name).ToArray();
            NumberNames = MyName.Length;
            return 0;
        }

        public int GetLoadType(string Name, ref eLoadPatternType MyType)
        {
            var p = SapModelFile.Find(m.Data.LoadPatterns, x => x.Name, Name);
            if (p == null || !SapModelFile.TryEnum(p.Type, out eLoadPatternType t)) return 1;
            MyType = t;
            return 0;
        }

        public int GetSelfWTMultiplier(string Name, ref double SelfWTMultiplier)
        {
            var p = SapModelFile.Find(m.Data.LoadPatterns, x => x.Name, Name);
            if (p == null) return 1;
            SelfWTMultiplier = p.SelfWeight;
            return 0;
        }
    }

    sealed class LoadCasesOf : cLoadCases, cCaseStaticLinear, cCaseResponseSpectrum
    {
        readonly SapModelFile m;
        internal LoadCasesOf(SapModelFile m) { this.m = m; }

        public cCaseStaticLinear StaticLinear => this;
        public cCaseResponseSpectrum ResponseSpectrum => this;

        static bool Is(LoadCaseData c, eLoadCaseType type) =>
            SapModelFile.TryEnum("LoadCaseType_" + c.Type, out eLoadCaseType t) && t == type;

        LoadCaseData Of(string name, eLoadCaseType type) =>
            SapModelFile.Find(m.Data.LoadCases, c => c.Name, name) is LoadCaseData c && Is(c, type) ? c : null;

        /// <summary>Every case, or those of the type asked.</summary>
        public int GetNameList(ref int NumberNames, ref string[] MyName, eLoadCaseType CaseType = 0)
        {
            MyName = m.Data.LoadCases.Where(c => CaseType == 0 || Is(c, CaseType)).Select(c => c.Name).ToArray();
            NumberNames = MyName.Length;
            return 0;
        }

        /// <summary>Load patterns ("Load") with their factors; acceleration loads ("Accel") in length per second squared.</summary>
        int cCaseStaticLinear.GetLoads(string Name, ref int NumberLoads, ref string[] LoadType, ref string[] LoadName, ref double[] SF)
        {
            var c = Of(Name, eLoadCaseType.LoadCaseType_LinearStatic);
            if (c == null) return 1;
            NumberLoads = c.Loads.Count;
            LoadType = c.Loads.Select(l => l.Type).ToArray();
            LoadName = c.Loads.Select(l => l.Name).ToArray();
            SF = c.Loads.Select(l => SapModelFile.Same(l.Type, "Accel") ? m.L(l.Sf) : l.Sf).ToArray();
            return 0;
        }

        /// <summary>Directions (U1, U2, U3) with their functions; the factor is an acceleration, in length per second squared.</summary>
        int cCaseResponseSpectrum.GetLoads(string Name, ref int NumberLoads, ref string[] LoadName, ref string[] Func, ref double[] SF,
            ref string[] CSys, ref double[] Ang)
        {
            var c = Of(Name, eLoadCaseType.LoadCaseType_ResponseSpectrum);
            if (c == null) return 1;
            NumberLoads = c.Loads.Count;
            LoadName = c.Loads.Select(l => l.Name).ToArray();
            Func = c.Loads.Select(l => l.Function).ToArray();
            SF = c.Loads.Select(l => m.L(l.Sf)).ToArray();
            CSys = c.Loads.Select(l => l.CSys).ToArray();
            Ang = c.Loads.Select(l => l.Angle).ToArray();
            return 0;
        }
    }

    sealed class CombosOf : cCombo
    {
        readonly SapModelFile m;
        internal CombosOf(SapModelFile m) { this.m = m; }

        public int GetNameList(ref int NumberNames, ref string[] MyName)
        {
            MyName = m.Data.Combos.ToArray();
            NumberNames = MyName.Length;
            return 0;
        }
    }

    /// <summary>Group definitions and assignments; they change the open model (not the file).</summary>
    sealed class GroupsOf : cGroup
    {
        readonly SapModelFile m;
        internal GroupsOf(SapModelFile m) { this.m = m; }

        public int Delete(string Name) => Name != null && m.Groups.Remove(Name) ? 0 : 1;

        /// <summary>Adds the group when it is new; an existing group keeps its assignments.</summary>
        public int SetGroup(string Name, int color = -1, bool SpecifiedForSelection = true, bool SpecifiedForSectionCutDefinition = true,
            bool SpecifiedForSteelDesign = true, bool SpecifiedForConcreteDesign = true, bool SpecifiedForAluminumDesign = true,
            bool SpecifiedForColdFormedDesign = true, bool SpecifiedForStaticNLActiveStage = true,
            bool SpecifiedForBridgeResponseOutput = true, bool SpecifiedForAutoSeismicOutput = false,
            bool SpecifiedForAutoWindOutput = false, bool SpecifiedForMassAndWeight = true)
        {
            if (string.IsNullOrEmpty(Name)) return 1;
            // The color and every Specified flag are ignored here, so nothing stores them. ETABS
            // keeps these settings with the group.
            if (!m.Groups.ContainsKey(Name)) m.Groups[Name] = new List<(int, string)>();
            return 0;
        }

        public int GetAssignments(string Name, ref int NumberItems, ref int[] ObjectType, ref string[] ObjectName)
        {
            if (Name == null || !m.Groups.TryGetValue(Name, out var members)) return 1;
            NumberItems = members.Count;
            ObjectType = members.Select(x => x.Type).ToArray();
            ObjectName = members.Select(x => x.Name).ToArray();
            return 0;
        }
    }

    /// <summary>
    /// The file's results of the cases and combinations selected for output. A model that is not analysed has none
    /// (non-zero return).
    /// </summary>
    sealed class ResultsOf : cAnalysisResults, cAnalysisResultsSetup
    {
        readonly SapModelFile m;
        internal ResultsOf(SapModelFile m) { this.m = m; }

        public cAnalysisResultsSetup Setup => this;

        bool IsCase(string name) => SapModelFile.Find(m.Data.LoadCases, c => c.Name, name) != null;
        bool IsCombo(string name) => SapModelFile.Find(m.Data.Combos, c => c, name) != null;
        bool Selected(string name) => m.SelectedCases.Contains(name) || m.SelectedCombos.Contains(name);

        public int DeselectAllCasesAndCombosForOutput()
        {
            m.SelectedCases.Clear();
            m.SelectedCombos.Clear();
            return 0;
        }

        public int SetCaseSelectedForOutput(string Name, bool Selected = true) => Select(m.SelectedCases, IsCase(Name), Name, Selected);

        public int SetComboSelectedForOutput(string Name, bool Selected = true) => Select(m.SelectedCombos, IsCombo(Name), Name, Selected);

        static int Select(HashSet<string> set, bool known, string name, bool selected)
        {
            if (!known) return 1;
            if (selected) set.Add(name); else set.Remove(name);
            return 0;
        }

        public int GetCaseSelectedForOutput(string Name, ref bool Selected)
        {
            if (!IsCase(Name)) return 1;
            Selected = m.SelectedCases.Contains(Name);
            return 0;
        }

        public int GetComboSelectedForOutput(string Name, ref bool Selected)
        {
            if (!IsCombo(Name)) return 1;
            Selected = m.SelectedCombos.Contains(Name);
            return 0;
        }

        public int BaseReact(ref int NumberResults, ref string[] LoadCase, ref string[] StepType, ref double[] StepNum,
            ref double[] Fx, ref double[] Fy, ref double[] Fz, ref double[] Mx, ref double[] ParamMy, ref double[] Mz,
            ref double gx, ref double gy, ref double gz)
        {
            if (!m.Data.Analysed) return 1;
            var rows = m.Data.Results.BaseReactions.Where(r => Selected(r.Case)).ToList();
            NumberResults = rows.Count;
            LoadCase = rows.Select(r => r.Case).ToArray();
            StepType = rows.Select(r => r.StepType).ToArray();
            StepNum = new double[rows.Count];
            Fx = rows.Select(r => m.Q(r.Fx, 1, 0)).ToArray();
            Fy = rows.Select(r => m.Q(r.Fy, 1, 0)).ToArray();
            Fz = rows.Select(r => m.Q(r.Fz, 1, 0)).ToArray();
            Mx = rows.Select(r => m.Q(r.Mx, 1, 1)).ToArray();
            ParamMy = rows.Select(r => m.Q(r.My, 1, 1)).ToArray();
            Mz = rows.Select(r => m.Q(r.Mz, 1, 1)).ToArray();
            gx = gy = gz = 0;
            return 0;
        }

        /// <summary>The objects asked for: the one named (ObjectElm, Element) or those of the group named (GroupElm).</summary>
        List<string> Objects(string name, eItemTypeElm item, int type, IEnumerable<string> all)
        {
            if (item == eItemTypeElm.GroupElm)
                return name != null && m.Groups.TryGetValue(name, out var g) ? g.Where(x => x.Type == type).Select(x => x.Name).ToList() : null;
            // SelectionElm always gives null in this stub, so the result methods return non-zero.
            // ETABS answers for the objects currently selected in the model.
            if (item == eItemTypeElm.SelectionElm) return null;
            string found = all.FirstOrDefault(n => SapModelFile.Same(n, name));
            return found == null ? null : new List<string> { found };
        }

        public int FrameForce(string Name, eItemTypeElm ItemTypeElm, ref int NumberResults, ref string[] Obj, ref double[] ObjSta,
            ref string[] Elm, ref double[] ElmSta, ref string[] LoadCase, ref string[] StepType, ref double[] StepNum,
            ref double[] P, ref double[] V2, ref double[] V3, ref double[] T, ref double[] M2, ref double[] M3)
        {
            var frames = Objects(Name, ItemTypeElm, 2, m.Data.Frames.Select(f => f.Name));
            if (!m.Data.Analysed || frames == null) return 1;
            var rows = (from f in frames
                        from r in m.Data.Results.FrameForces
                        where SapModelFile.Same(r.Frame, f) && Selected(r.Case)
                        from i in Enumerable.Range(0, r.Stations.Length)
                        select (f, r, i)).ToList();
            double At(double[] a, int i) => a != null && i < a.Length ? a[i] : 0.0;
            NumberResults = rows.Count;
            Obj = rows.Select(x => x.f).ToArray();
            ObjSta = rows.Select(x => m.L(x.r.Stations[x.i])).ToArray();
            // Element names and stations are copies of the object names and stations in this stub.
            // ETABS reports the analysis elements a frame object is meshed into, and their
            // stations, which can differ from the object's.
            Elm = Obj.ToArray();
            ElmSta = ObjSta.ToArray();
            LoadCase = rows.Select(x => x.r.Case).ToArray();
            StepType = rows.Select(x => x.r.StepType).ToArray();
            StepNum = new double[rows.Count];
            P = rows.Select(x => m.Q(At(x.r.P, x.i), 1, 0)).ToArray();
            V2 = rows.Select(x => m.Q(At(x.r.V2, x.i), 1, 0)).ToArray();
            V3 = rows.Select(x => m.Q(At(x.r.V3, x.i), 1, 0)).ToArray();
            T = rows.Select(x => m.Q(At(x.r.T, x.i), 1, 1)).ToArray();
            M2 = rows.Select(x => m.Q(At(x.r.M2, x.i), 1, 1)).ToArray();
            M3 = rows.Select(x => m.Q(At(x.r.M3, x.i), 1, 1)).ToArray();
            return 0;
        }

        public int JointDispl(string Name, eItemTypeElm ItemTypeElm, ref int NumberResults, ref string[] Obj, ref string[] Elm,
            ref string[] LoadCase, ref string[] StepType, ref double[] StepNum, ref double[] U1, ref double[] U2,
            ref double[] U3, ref double[] R1, ref double[] R2, ref double[] R3)
        {
            var points = Objects(Name, ItemTypeElm, 1, m.Data.Points.Select(p => p.Name));
            if (!m.Data.Analysed || points == null) return 1;
            var rows = (from p in points
                        from r in m.Data.Results.JointDispl
                        where SapModelFile.Same(r.Point, p) && Selected(r.Case)
                        select (p, r)).ToList();
            NumberResults = rows.Count;
            Obj = rows.Select(x => x.p).ToArray();
            Elm = Obj.ToArray();
            LoadCase = rows.Select(x => x.r.Case).ToArray();
            StepType = rows.Select(x => x.r.StepType).ToArray();
            StepNum = new double[rows.Count];
            U1 = rows.Select(x => m.L(x.r.U1)).ToArray();
            U2 = rows.Select(x => m.L(x.r.U2)).ToArray();
            U3 = rows.Select(x => m.L(x.r.U3)).ToArray();
            R1 = rows.Select(x => x.r.R1).ToArray();
            R2 = rows.Select(x => x.r.R2).ToArray();
            R3 = rows.Select(x => x.r.R3).ToArray();
            return 0;
        }
    }
}
