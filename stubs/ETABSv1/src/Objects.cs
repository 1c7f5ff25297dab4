// Stands in for ETABS's API (ETABSv1): storeys, points, frame and area objects of the model file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ETABSv1
{
    sealed class StoryOf : cStory
    {
        readonly SapModelFile m;
        internal StoryOf(SapModelFile m) { this.m = m; }

        /// <summary>The storeys from the bottom up, without "Base".</summary>
        public int GetNameList(ref int NumberNames, ref string[] MyName)
        {
            MyName = m.Data.Stories.Select(s => s.Name).ToArray();
            NumberNames = MyName.Length;
            return 0;
        }

        /// <summary>"Base" first, then the storeys from the bottom up.</summary>
        public int GetStories(ref int NumberStories, ref string[] StoryNames, ref double[] StoryElevations, ref double[] StoryHeights,
            ref bool[] IsMasterStory, ref string[] SimilarToStory, ref bool[] SpliceAbove, ref double[] SpliceHeight)
        {
            var s = m.Data.Stories;
            NumberStories = s.Count + 1;
            StoryNames = new[] { "Base" }.Concat(s.Select(x => x.Name)).ToArray();
            StoryHeights = new[] { 0.0 }.Concat(s.Select(x => m.L(x.Height))).ToArray();
            StoryElevations = new double[NumberStories];
            StoryElevations[0] = m.L(m.Data.BaseElevation);
            for (int i = 1; i < NumberStories; i++) StoryElevations[i] = StoryElevations[i - 1] + StoryHeights[i];
            IsMasterStory = new[] { false }.Concat(s.Select(x => x.IsMaster)).ToArray();
            SimilarToStory = new[] { "" }.Concat(s.Select(x => x.SimilarTo ?? "")).ToArray();
            SpliceAbove = new[] { false }.Concat(s.Select(x => x.SpliceAbove)).ToArray();
            SpliceHeight = new[] { 0.0 }.Concat(s.Select(x => m.L(x.SpliceHeight))).ToArray();
            return 0;
        }
    }

    sealed class PointObjOf : cPointObj
    {
        readonly SapModelFile m;
        internal PointObjOf(SapModelFile m) { this.m = m; }

        public int GetCoordCartesian(string Name, ref double X, ref double Y, ref double Z, string CSys = "Global")
        {
            var p = SapModelFile.Find(m.Data.Points, x => x.Name, Name);
            // Any coordinate system other than "Global" gives 1 in this stub, while ETABS reports
            // the point's coordinates in the named coordinate system.
            if (p == null || !SapModelFile.Same(CSys, "Global")) return 1;
            X = m.L(p.X); Y = m.L(p.Y); Z = m.L(p.Z);
            return 0;
        }

        /// <summary>The frames (type 2, at end 1 or 2) and areas (type 5, at corner 1..n) that meet at the point.</summary>
        public int GetConnectivity(string Name, ref int NumberItems, ref int[] ObjectType, ref string[] ObjectName, ref int[] PointNumber)
        {
            if (SapModelFile.Find(m.Data.Points, x => x.Name, Name) == null) return 1;
            var found = new List<(int Type, string Name, int At)>();
            foreach (var f in m.Data.Frames)
            {
                if (SapModelFile.Same(f.Point1, Name)) found.Add((2, f.Name, 1));
                if (SapModelFile.Same(f.Point2, Name)) found.Add((2, f.Name, 2));
            }
            foreach (var a in m.Data.Areas)
                for (int i = 0; i < a.Points.Count; i++)
                    if (SapModelFile.Same(a.Points[i], Name)) found.Add((5, a.Name, i + 1));
            NumberItems = found.Count;
            ObjectType = found.Select(x => x.Type).ToArray();
            ObjectName = found.Select(x => x.Name).ToArray();
            PointNumber = found.Select(x => x.At).ToArray();
            return 0;
        }
    }

    sealed class FrameObjOf : cFrameObj
    {
        readonly SapModelFile m;
        internal FrameObjOf(SapModelFile m) { this.m = m; }

        FrameData Of(string name) => SapModelFile.Find(m.Data.Frames, x => x.Name, name);

        public int GetNameList(ref int NumberNames, ref string[] MyName)
        {
            MyName = m.Data.Frames.Select(f => f.Name).ToArray();
            NumberNames = MyName.Length;
            return 0;
        }

        public int GetNameListOnStory(string StoryName, ref int NumberNames, ref string[] MyName)
        {
            if (SapModelFile.Find(m.Data.Stories, s => s.Name, StoryName) == null) return 1;
            MyName = m.Data.Frames.Where(f => SapModelFile.Same(f.Story, StoryName)).Select(f => f.Name).ToArray();
            NumberNames = MyName.Length;
            return 0;
        }

        public int GetDesignOrientation(string Name, ref eFrameDesignOrientation DesignOrientation)
        {
            var f = Of(Name);
            if (f == null || !SapModelFile.TryEnum(f.Design, out eFrameDesignOrientation d)) return 1;
            DesignOrientation = d;
            return 0;
        }

        public int GetLabelFromName(string Name, ref string Label, ref string Story)
        {
            var f = Of(Name);
            if (f == null) return 1;
            Label = f.Label; Story = f.Story;
            return 0;
        }

        public int GetPoints(string Name, ref string Point1, ref string Point2)
        {
            var f = Of(Name);
            if (f == null) return 1;
            Point1 = f.Point1; Point2 = f.Point2;
            return 0;
        }

        public int GetSection(string Name, ref string PropName, ref string SAuto)
        {
            var f = Of(Name);
            if (f == null) return 1;
            // The auto-select list name is always empty in this stub, whereas ETABS returns the
            // frame's auto-select list when one is assigned.
            PropName = f.Section; SAuto = "";
            return 0;
        }

        static readonly string[] Dofs = { "P", "V2", "V3", "T", "M2", "M3" };

        public int GetReleases(string Name, ref bool[] II, ref bool[] JJ, ref double[] StartValue, ref double[] EndValue)
        {
            var f = Of(Name);
            if (f == null) return 1;
            II = Dofs.Select(d => f.ReleasesI.Any(r => SapModelFile.Same(r, d))).ToArray();
            JJ = Dofs.Select(d => f.ReleasesJ.Any(r => SapModelFile.Same(r, d))).ToArray();
            // Partial-fixity spring values are always zero here, unlike ETABS, which returns the
            // values assigned to partially fixed releases.
            StartValue = new double[6]; EndValue = new double[6];
            return 0;
        }

        public int GetEndLengthOffset(string Name, ref bool AutoOffset, ref double Length1, ref double Length2, ref double RZ)
        {
            var f = Of(Name);
            if (f == null) return 1;
            AutoOffset = f.AutoOffset; Length1 = m.L(f.Offset1); Length2 = m.L(f.Offset2); RZ = f.RigidZone;
            return 0;
        }

        /// <summary>The file's procedure, else by the section's material: steel 1, concrete 2, otherwise no design (7).</summary>
        public int GetDesignProcedure(string Name, ref int MyType)
        {
            var f = Of(Name);
            if (f == null) return 1;
            if (f.DesignProcedure != 0) { MyType = f.DesignProcedure; return 0; }
            var sec = SapModelFile.Find(m.Data.FrameSections, s => s.Name, f.Section);
            var mat = sec == null ? null : SapModelFile.Find(m.Data.Materials, x => x.Name, sec.Material);
            MyType = mat == null ? 7 : SapModelFile.Same(mat.Type, "Steel") ? 1 : SapModelFile.Same(mat.Type, "Concrete") ? 2 : 7;
            return 0;
        }

        /// <summary>Adds the frame (Objects) or the frames of the group named Name (Group) to GroupName, or removes them.</summary>
        public int SetGroupAssign(string Name, string GroupName, bool Remove = false, eItemType ItemType = eItemType.Objects)
        {
            if (GroupName == null || !m.Groups.TryGetValue(GroupName, out var members)) return 1;
            List<string> frames;
            // eItemType.SelectedObjects returns 1 in this stub, while ETABS applies the assignment
            // to the selected frames.
            if (ItemType == eItemType.Objects)
            {
                var f = Of(Name);
                if (f == null) return 1;
                frames = new List<string> { f.Name };
            }
            else if (ItemType == eItemType.Group && Name != null && m.Groups.TryGetValue(Name, out var source))
                frames = source.Where(x => x.Type == 2).Select(x => x.Name).ToList();
            else return 1;
            foreach (string frame in frames)
            {
                members.RemoveAll(x => x.Type == 2 && SapModelFile.Same(x.Name, frame));
                if (!Remove) members.Add((2, frame));
            }
            return 0;
        }
    }

    sealed class AreaObjOf : cAreaObj
    {
        readonly SapModelFile m;
        internal AreaObjOf(SapModelFile m) { this.m = m; }

        AreaData Of(string name) => SapModelFile.Find(m.Data.Areas, x => x.Name, name);

        public int GetNameList(ref int NumberNames, ref string[] MyName)
        {
            MyName = m.Data.Areas.Select(a => a.Name).ToArray();
            NumberNames = MyName.Length;
            return 0;
        }

        public int GetDesignOrientation(string Name, ref eAreaDesignOrientation DesignOrientation)
        {
            var a = Of(Name);
            if (a == null || !SapModelFile.TryEnum(a.Design, out eAreaDesignOrientation d)) return 1;
            DesignOrientation = d;
            return 0;
        }

        public int GetLabelFromName(string Name, ref string Label, ref string Story)
        {
            var a = Of(Name);
            if (a == null) return 1;
            Label = a.Label; Story = a.Story;
            return 0;
        }

        public int GetProperty(string Name, ref string PropName)
        {
            var a = Of(Name);
            if (a == null) return 1;
            PropName = a.Property;
            return 0;
        }

        public int GetLocalAxes(string Name, ref double Ang, ref bool Advanced)
        {
            var a = Of(Name);
            if (a == null) return 1;
            // Advanced is always false here, whereas ETABS reports whether advanced local axes are
            // assigned to the area.
            Ang = a.LocalAngle; Advanced = false;
            return 0;
        }

        public int GetPoints(string Name, ref int NumberPoints, ref string[] Point)
        {
            var a = Of(Name);
            if (a == null) return 1;
            Point = a.Points.ToArray();
            NumberPoints = Point.Length;
            return 0;
        }

        /// <summary>The uniform loads on the area (Objects) or on the areas of the group named Name (Group).</summary>
        public int GetLoadUniform(string Name, ref int NumberItems, ref string[] AreaName, ref string[] LoadPat, ref string[] CSys,
            ref int[] Dir, ref double[] Value, eItemType ItemType = eItemType.Objects)
        {
            IEnumerable<AreaData> areas;
            // eItemType.SelectedObjects returns 1 in this stub, while ETABS returns the loads on
            // the selected areas.
            if (ItemType == eItemType.Objects)
            {
                var a = Of(Name);
                if (a == null) return 1;
                areas = new[] { a };
            }
            else if (ItemType == eItemType.Group && Name != null && m.Groups.TryGetValue(Name, out var g))
                areas = g.Where(x => x.Type == 5).Select(x => Of(x.Name)).Where(a => a != null);
            else return 1;
            var loads = areas.SelectMany(a => a.Loads.Select(l => (Area: a.Name, Load: l))).ToList();
            NumberItems = loads.Count;
            AreaName = loads.Select(x => x.Area).ToArray();
            LoadPat = loads.Select(x => x.Load.Pattern).ToArray();
            CSys = loads.Select(x => x.Load.CSys).ToArray();
            Dir = loads.Select(x => x.Load.Dir).ToArray();
            Value = loads.Select(x => m.Q(x.Load.Value, 1, -2)).ToArray();
            return 0;
        }
    }
}
