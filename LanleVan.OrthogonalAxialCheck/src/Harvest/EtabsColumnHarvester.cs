/*
 * Reads an open model through the cSapModel API into a HarvestResult: earthquake and dead load
 * cases, column objects with their sections and joint framing, and extreme axial forces per case.
 * Harvest is the entry point. It switches the present units to kN, m, °C and then runs CaseStatus,
 * ReadCases, ReadColumns and ReadForces in that order. In a finally block it restores the captured
 * output selection and the original units. ReadForces depends on the cases, dead case and columns
 * gathered earlier, and ReadColumns shares a section cache, a point-coordinate cache and a lazily
 * read SD plate table across all columns. Sections and cases the readers cannot handle are
 * reported as note or problem text rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ETABSv1;
using LanleVan.OrthogonalAxialCheck.Engine;

namespace LanleVan.OrthogonalAxialCheck.Harvest
{
    /// <summary>مدل ایتبس باز را می\u200Cخواند؛ تغییری به مدل نمی\u200Cدهد و تنظیمات خروجی و یکاها را برمی\u200Cگرداند.</summary>
    public static class EtabsColumnHarvester
    {
        /// <summary>
        /// Status value from GetCaseStatus that counts as analyzed; a case with any other status,
        /// or missing from the status map, is treated as not analyzed.
        /// </summary>
        private const int CaseFinished = 4;

        /// <summary>
        /// Problem text returned when a tube has no readable corner radius and its area does not
        /// match square corners either.
        /// </summary>
        public const string RadiusUnknown = "شعاع گوشه قوطی در این نسخه ایتبس خوانده نشد";

        /// <summary>
        /// Shape-type code that every item of an SD section must carry for the section to be read
        /// as a set of steel plates.
        /// </summary>
        private const int SdPlateType = 8;

        /// <summary>
        /// Builds the whole result in one pass; the model's units and output selection are changed
        /// during the reads and put back in the finally block.
        /// </summary>
        public static HarvestResult Harvest(cSapModel sm)
        {
            if (sm == null) throw new ArgumentNullException("sm");

            // A null file name from the model becomes an empty string.
            var result = new HarvestResult(sm.GetModelFilename(true) ?? "");
            // Units and output selection are captured before anything changes them, so the finally
            // block can restore both.
            eUnits original = sm.GetPresentUnits();
            OutputSelection selection = OutputSelection.Capture(sm);
            try
            {
                // Every later read assumes metres and kN; the readers convert to mm, mm², mm⁴ and
                // MPa with factors of 1000, 1e6 and 1e12.
                sm.SetPresentUnits(eUnits.kN_m_C);
                // The status map must exist before ReadCases so both static and spectral cases can
                // be marked finished.
                var status = CaseStatus(sm);
                ReadCases(sm, result, status);
                ReadColumns(sm, result);
                // Must run last: it reads forces only for the columns from ReadColumns and for the
                // cases and dead case chosen by ReadCases.
                ReadForces(sm, result);
                return result;
            }
            finally
            {
                // BaseShear and ReadForces change which cases are selected for output; restoring
                // here also runs when a read throws.
                selection.Restore(sm);
                sm.SetPresentUnits(original);
            }
        }

        /// <summary>
        /// Maps case name to run status, case-insensitively; a repeated name keeps the later
        /// status.
        /// </summary>
        private static Dictionary<string, int> CaseStatus(cSapModel sm)
        {
            int number = 0;
            string[] names = new string[0];
            int[] status = new int[0];
            // The return code is not checked; if the call fails, number stays 0, the map is empty
            // and every case looks unanalyzed.
            sm.Analyze.GetCaseStatus(ref number, ref names, ref status);

            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < number; i++) map[names[i]] = status[i];
            return map;
        }

        /// <summary>
        /// Sorts linear static cases into earthquake cases, with direction from base shear, and
        /// picks at most one dead case, then hands over to ReadSpectralCases.
        /// </summary>
        private static void ReadCases(cSapModel sm, HarvestResult result, Dictionary<string, int> status)
        {
            int number = 0;
            string[] names = new string[0];
            // The return code is ignored; Take(number) limits the loop to the reported count even
            // if the array is longer.
            sm.LoadCases.GetNameList(ref number, ref names, eLoadCaseType.LoadCaseType_LinearStatic);

            var skippedNotAnalyzed = new List<string>();
            var skippedVertical = new List<string>();
            var skippedAmbiguous = new List<string>();

            foreach (string name in names.Take(number))
            {
                int n = 0;
                string[] loadTypes = new string[0];
                string[] loadPatterns = new string[0];
                double[] scale = new double[0];
                // A case whose loads cannot be read, or that has no loads, is skipped with no
                // note.
                if (sm.LoadCases.StaticLinear.GetLoads(name, ref n, ref loadTypes, ref loadPatterns, ref scale) != 0 || n == 0) continue;

                // Both flags start true and every load entry must keep them true.
                bool isSeismic = true;
                bool isDead = true;
                for (int i = 0; i < n; i++)
                {
                    // Any entry that is not of type "Load" disqualifies the case as both seismic
                    // and dead.
                    if (!string.Equals(loadTypes[i], "Load", StringComparison.OrdinalIgnoreCase)) { isSeismic = false; isDead = false; break; }

                    eLoadPatternType t = eLoadPatternType.Other;
                    // If the pattern type cannot be read, t stays Other, so the case becomes
                    // neither seismic nor dead.
                    sm.LoadPatterns.GetLoadType(loadPatterns[i], ref t);
                    if (t != eLoadPatternType.Quake) isSeismic = false;
                    if (t != eLoadPatternType.Dead) isDead = false;
                }

                bool finished = status.TryGetValue(name, out int s) && s == CaseFinished;

                // Only the first finished all-dead case in list order is used; later ones are
                // ignored.
                if (isDead && result.DeadCase == null && finished) result.DeadCase = name;

                if (!isSeismic) continue;

                double fx = 0, fy = 0, fz = 0;
                // Base shear is read only for analyzed cases; unanalyzed cases keep zero forces.
                if (finished) BaseShear(sm, name, out fx, out fy, out fz);

                CaseDirection direction = finished ? DirectionOf(fx, fy, fz) : CaseDirection.Unknown;
                // Every seismic case is added, even unanalyzed, vertical or ambiguous ones with
                // direction Unknown, so later selection can decide on them.
                result.Cases.Add(new EarthquakeCase(name, direction, fx, fy, finished, CaseSource.Static, 0));
                // The else-if order matters: a vertical case also gets direction Unknown and would
                // otherwise be listed as ambiguous.
                if (!finished) skippedNotAnalyzed.Add(name);
                else if (IsVertical(fx, fy, fz)) skippedVertical.Add(name);
                else if (direction == CaseDirection.Unknown) skippedAmbiguous.Add(name);
            }

            // Each skipped list becomes notes through CaseNotes.Add, which gets a singular and a
            // plural message format.
            CaseNotes.Add(result.Notes, skippedNotAnalyzed, "حالت بار «{0}» تحلیل نشده است؛ نتایج آن خوانده نشد", "حالت\u200Cهای بار {0} تحلیل نشده\u200Cاند؛ نتایج آن\u200Cها خوانده نشد");
            CaseNotes.Add(result.Notes, skippedVertical, "حالت بار «{0}» زلزله قائم است و در این کنترل (مؤلفه\u200Cهای افقی) خوانده نشد", "حالت\u200Cهای بار {0} زلزله قائم\u200Cاند و در این کنترل (مؤلفه\u200Cهای افقی) خوانده نشدند");
            CaseNotes.Add(result.Notes, skippedAmbiguous, "امتداد حالت بار «{0}» از برش پایه معلوم نشد؛ کنار گذاشته شد", "امتداد حالت\u200Cهای بار {0} از برش پایه معلوم نشد؛ کنار گذاشته شدند");

            // Spectral cases are appended after the static ones, so result.Cases holds both
            // sources.
            ReadSpectralCases(sm, result, status);
        }

        /// <summary>
        /// حالت\u200Cهای طیفی پاسخ.
        /// امتداد X/Y هر طیف از روی تعریف خودش خوانده می\u200Cشود و حالت زاویه\u200Cدار کنار گذاشته می\u200Cشود.
        /// </summary>
        private static void ReadSpectralCases(cSapModel sm, HarvestResult result, Dictionary<string, int> status)
        {
            int number = 0;
            string[] names = new string[0];
            // Unlike the static reader, a failed name list stops spectral reading with no entries
            // and no notes.
            if (sm.LoadCases.GetNameList(ref number, ref names, eLoadCaseType.LoadCaseType_ResponseSpectrum) != 0) return;

            var spectralNotes = new List<string>();
            var skippedHasAngle = new List<string>();
            var skippedNotAnalyzed = new List<string>();

            foreach (string name in names.Take(number))
            {
                int n = 0;
                string[] loadName = new string[0];
                string[] functionName = new string[0];
                string[] coordSystem = new string[0];
                double[] scaleFactor = new double[0];
                double[] excitationAngle = new double[0];
                if (sm.LoadCases.ResponseSpectrum.GetLoads(name, ref n, ref loadName, ref functionName, ref scaleFactor, ref coordSystem, ref excitationAngle) != 0 || n == 0) continue;

                // Direction comes from the load names, coordinate systems and excitation angles of
                // the first n entries; angle and problem are returned alongside.
                CaseDirection direction = SpectrumDirection.Of(loadName.Take(n).ToList(), coordSystem.Take(n).ToList(), excitationAngle.Take(n).ToList(), out double angle, out string problem);
                bool finished = status.TryGetValue(name, out int s) && s == CaseFinished;
                // Spectral entries carry zero forces because no base shear is read for them.
                var entry = new EarthquakeCase(name, direction, 0, 0, finished, CaseSource.Spectral, angle);
                result.Cases.Add(entry);

                // Each case lands in at most one list: angled first, then a definition problem,
                // then not analyzed.
                if (SpectrumDirection.IsAngled(entry)) skippedHasAngle.Add(name);
                else if (problem != null) spectralNotes.Add("حالت طیفی «" + name + "» " + problem + "؛ خوانده نشد");
                else if (!finished) skippedNotAnalyzed.Add(name);
            }

            // These notes go into the local spectral list, not yet into result.Notes.
            CaseNotes.Add(spectralNotes, skippedHasAngle, "حالت طیفی «{0}» زاویه\u200Cدار است؛ نیروی آن به مؤلفه\u200Cهای X و Y تجزیه نمی\u200Cشود و خوانده نشد", "حالت\u200Cهای طیفی {0} زاویه\u200Cدارند؛ نیروی آن\u200Cها به مؤلفه\u200Cهای X و Y تجزیه نمی\u200Cشود و خوانده نشدند");
            CaseNotes.Add(spectralNotes, skippedNotAnalyzed, "حالت طیفی «{0}» تحلیل نشده است؛ نتایج آن خوانده نشد", "حالت\u200Cهای طیفی {0} تحلیل نشده\u200Cاند؛ نتایج آن\u200Cها خوانده نشد");

            // Only finished spectral cases in X or Y count here.
            bool hasSpectralX = result.Cases.Any(c => c.Finished && c.Source == CaseSource.Spectral && c.Direction == CaseDirection.X);
            bool hasSpectralY = result.Cases.Any(c => c.Finished && c.Source == CaseSource.Spectral && c.Direction == CaseDirection.Y);
            // Spectral notes are published only when finished X and Y spectral cases are not both
            // present; when both exist, skipped spectral cases are not mentioned.
            if (!(hasSpectralX && hasSpectralY)) result.Notes.AddRange(spectralNotes);
        }

        /// <summary>
        /// Names a direction only when one horizontal component is at least three times the other.
        /// Example: fx 300, fy 90, fz 10 is not vertical and 300 ≥ 270, so X; fx 300, fy 120 gives
        /// Unknown. All-zero forces also give Unknown.
        /// </summary>
        public static CaseDirection DirectionOf(double fx, double fy, double fz)
        {
            if (IsVertical(fx, fy, fz)) return CaseDirection.Unknown;
            if (Math.Abs(fx) >= 3 * Math.Abs(fy) && Math.Abs(fx) > 0) return CaseDirection.X;
            if (Math.Abs(fy) >= 3 * Math.Abs(fx) && Math.Abs(fy) > 0) return CaseDirection.Y;
            return CaseDirection.Unknown;
        }

        /// <summary>
        /// True when the vertical component exceeds the horizontal resultant; all-zero forces give
        /// false.
        /// </summary>
        public static bool IsVertical(double fx, double fy, double fz) => Math.Abs(fz) > Math.Sqrt(fx * fx + fy * fy);

        /// <summary>
        /// Sums the base reactions of one case into fx, fy, fz, with zeros if the results cannot be
        /// read.
        /// </summary>
        private static void BaseShear(cSapModel sm, string caseName, out double fx, out double fy, out double fz)
        {
            fx = 0; fy = 0; fz = 0;

            // Clears the global output selection so only this case is reported; Harvest restores
            // the selection at the end.
            sm.Results.Setup.DeselectAllCasesAndCombosForOutput();
            sm.Results.Setup.SetCaseSelectedForOutput(caseName, true);

            int n = 0;
            string[] loadCases = new string[0], stepTypes = new string[0];
            double[] stepNums = new double[0], p = new double[0], vx = new double[0], vy = new double[0], mx = new double[0], mz = new double[0], my = new double[0];
            double gx = 0, gy = 0, gz = 0;
            // The Fx, Fy and Fz output slots are bound to vx, vy and p; on failure the zeros stay
            // and DirectionOf returns Unknown.
            if (sm.Results.BaseReact(ref n, ref loadCases, ref stepTypes, ref stepNums, ref vx, ref vy, ref p, ref mx, ref my, ref mz, ref gx, ref gy, ref gz) != 0) return;
            // Sums every returned row, whatever its step.
            for (int i = 0; i < n; i++) { fx += vx[i]; fy += vy[i]; fz += p[i]; }
        }

        /// <summary>
        /// Collects each frame designed as a column that has a section, with length, top level,
        /// section data, end framing and a proposal from IntersectionProposer.
        /// </summary>
        private static void ReadColumns(cSapModel sm, HarvestResult result)
        {
            int number = 0;
            string[] names = new string[0];
            sm.FrameObj.GetNameList(ref number, ref names);

            // Keyed by section name with ordinal comparison; each section is read once, and a
            // failed read is cached with its problem too.
            var sectionCache = new Dictionary<string, (SteelColumnSection Steel, ConcreteColumnSection Concrete, string Problem)>(StringComparer.Ordinal);
            var coordCache = new Dictionary<string, (double X, double Y, double Z)>(StringComparer.Ordinal);
            Dictionary<string, List<(string Material, SdPlate Plate)>> sdPlates = null;
            // The SD plate table is read on the first SD section only and then reused, even when
            // it comes back empty.
            Func<Dictionary<string, List<(string Material, SdPlate Plate)>>> sdPlatesTable = () => sdPlates ?? (sdPlates = ReadSdPlates(sm));

            foreach (string name in names.Take(number))
            {
                eFrameDesignOrientation design = eFrameDesignOrientation.Other;
                // If the orientation cannot be read, it stays Other and the frame is skipped.
                sm.FrameObj.GetDesignOrientation(name, ref design);
                if (design != eFrameDesignOrientation.Column) continue;

                string prop = "", combo = "";
                sm.FrameObj.GetSection(name, ref prop, ref combo);
                // Frames with no section, or a section named "None" in any casing, are not columns
                // for this check.
                if (string.IsNullOrEmpty(prop) || string.Equals(prop, "None", StringComparison.OrdinalIgnoreCase)) continue;

                string story = "", label = "";
                sm.FrameObj.GetLabelFromName(name, ref label, ref story);

                (double length, double topZ) = Geometry(sm, name);
                var col = new ColumnObjectData(name, label, story, prop) { LengthMm = length, TopZMm = topZ };

                if (!sectionCache.TryGetValue(prop, out var section))
                {
                    section = ReadSection(sm, prop, sdPlatesTable);
                    sectionCache[prop] = section;
                }
                col.CapacityProblem = section.Problem;
                col.Concrete = section.Concrete;
                // Cached sections have no length, so each column gets its own copy through
                // WithLength.
                if (section.Steel != null) col.Steel = WithLength(section.Steel, col.LengthMm);

                // The coordinate cache is shared by all columns, so joints seen before are not
                // read again.
                ReadTopology(sm, col, coordCache);

                // Propose runs after ReadTopology because it needs both end lists.
                col.Proposal = IntersectionProposer.Propose(col.Ends);
                result.Columns.Add(col);
            }
        }

        /// <summary>
        /// Copies a section and puts the column length into the length slots that ReadSection
        /// leaves at 1.0 or 0, and sets the two slots before them to 1.0; I-sections use their own
        /// constructor and also fill the extra length slot.
        /// </summary>
        public static SteelColumnSection WithLength(SteelColumnSection s, double lengthMm)
        {
            if (s.IsI) return new SteelColumnSection(s.AgMm2, s.FyMpa, s.R22Mm, s.R33Mm,
                1.0, 1.0, lengthMm, lengthMm, s.DepthMm, s.FlangeWidthMm, s.FlangeThicknessMm, s.WebThicknessMm,
                s.IxMm4, s.IyMm4, s.JEtabsMm4, 1.0, lengthMm, s.EOverrideMpa, s.CatalogueLabel);

            return new SteelColumnSection(s.Shape, s.AgMm2, s.FyMpa, s.R22Mm, s.R33Mm,
                1.0, 1.0, lengthMm, lengthMm, s.FlatWidthMm, s.ThicknessMm, s.OutsideDiameterMm, s.EOverrideMpa,
                s.CoverWidthMm, s.CoverThicknessMm);
        }

        /// <summary>
        /// Memoizes global point coordinates; the read's return code is not checked, so a failed
        /// read caches zeros.
        /// </summary>
        private static (double X, double Y, double Z) Coord(cSapModel sm, string point, Dictionary<string, (double X, double Y, double Z)> cache)
        {
            if (cache.TryGetValue(point, out var hit)) return hit;
            double x = 0, y = 0, z = 0;
            sm.PointObj.GetCoordCartesian(point, ref x, ref y, ref z, "Global");
            cache[point] = (x, y, z);
            return (x, y, z);
        }

        /// <summary>
        /// Adds one member list per column end, I-end then J-end, holding beams, braces and walls
        /// that frame into that joint on a plan axis.
        /// </summary>
        private static void ReadTopology(cSapModel sm, ColumnObjectData col, Dictionary<string, (double X, double Y, double Z)> coords)
        {
            string i = "", j = "";
            sm.FrameObj.GetPoints(col.Name, ref i, ref j);

            foreach (string point in new[] { i, j })
            {
                var members = new List<JointMember>();
                int n = 0;
                int[] types = new int[0];
                string[] names = new string[0];
                int[] here = new int[0];
                // When connectivity cannot be read, an empty list is still added, so Ends always
                // gets two lists.
                if (sm.PointObj.GetConnectivity(point, ref n, ref types, ref names, ref here) == 0)
                {
                    for (int k = 0; k < n; k++)
                    {
                        // Type 2 entries are read as frame objects; the column itself is excluded.
                        if (types[k] == 2 && names[k] != col.Name)
                        {
                            eFrameDesignOrientation d = eFrameDesignOrientation.Other;
                            sm.FrameObj.GetDesignOrientation(names[k], ref d);
                            // Only beams and braces are kept; other columns and other frames are
                            // skipped.
                            if (d != eFrameDesignOrientation.Beam && d != eFrameDesignOrientation.Brace) continue;

                            string p = "", q = "";
                            sm.FrameObj.GetPoints(names[k], ref p, ref q);
                            var start = Coord(sm, p, coords);
                            var end = Coord(sm, q, coords);
                            // Only the plan projection decides the axis; members AxisOf cannot
                            // place are dropped.
                            PlanAxis? axis = IntersectionProposer.AxisOf(end.X - start.X, end.Y - start.Y, 1.0);
                            if (axis == null) continue;

                            bool releasedHere = false;
                            // Releases are read only for beams, so braces are never marked
                            // released.
                            if (d == eFrameDesignOrientation.Beam)
                            {
                                bool[] u1 = new bool[6], u2 = new bool[6];
                                double[] cSt = new double[6], cFnl = new double[6];
                                // Uses the sixth release flag of the beam end that sits on this
                                // joint; if releases cannot be read, the beam counts as not
                                // released.
                                if (sm.FrameObj.GetReleases(names[k], ref u1, ref u2, ref cSt, ref cFnl) == 0)
                                    releasedHere = (p == point ? u1[5] : u2[5]);
                            }

                            // Orients the member from this joint outward, whichever end the beam
                            // starts at.
                            var near = p == point ? start : end;
                            var far = p == point ? end : start;
                            // Plan angle in degrees from −180 to 180. Example: near (0,0), far
                            // (0,5) gives 90.
                            double angle = Math.Atan2(far.Y - near.Y, far.X - near.X) * 180.0 / Math.PI;
                            members.Add(new JointMember(names[k], d == eFrameDesignOrientation.Beam ? MemberKind.Beam : MemberKind.Brace, axis.Value, releasedHere, angle));
                        }
                        else if (types[k] == 5)
                        {
                            // Type 5 entries are read as area objects, and only walls are kept.
                            eAreaDesignOrientation a = eAreaDesignOrientation.Other;
                            sm.AreaObj.GetDesignOrientation(names[k], ref a);
                            if (a != eAreaDesignOrientation.Wall) continue;

                            int np = 0;
                            string[] pts = new string[0];
                            // An area with fewer than two points gives no direction and is
                            // skipped.
                            if (sm.AreaObj.GetPoints(names[k], ref np, ref pts) != 0 || np < 2) continue;

                            // از بین نقاط گوشه دورترین جفت امتداد دیوار را تعیین می\u200Cکند
                            double best = -1, bx = 0, by = 0;
                            // Checks every pair of corners in plan, ignoring Z; strict > keeps the
                            // first pair among equal distances. Example: corners (0,0), (6,0),
                            // (6,0), (0,0) at two heights give dx 6, dy 0.
                            for (int a1 = 0; a1 < np; a1++)
                                for (int b1 = a1 + 1; b1 < np; b1++)
                                {
                                    var first = Coord(sm, pts[a1], coords);
                                    var second = Coord(sm, pts[b1], coords);
                                    double dx = second.X - first.X, dy = second.Y - first.Y;
                                    double d2 = dx * dx + dy * dy;
                                    if (d2 > best) { best = d2; bx = dx; by = dy; }
                                }

                            // Walls have no release and no angle, hence false and NaN.
                            PlanAxis? axis = IntersectionProposer.AxisOf(bx, by, 1.0);
                            if (axis != null)
                                members.Add(new JointMember(names[k], MemberKind.FramingWall, axis.Value, false, double.NaN));
                        }
                    }
                }

                // Appended in I-end then J-end order.
                col.Ends.Add(members);
            }
        }

        private static (double LengthMm, double TopZMm) Geometry(cSapModel sm, string frame)
        {
            string i = "", j = "";
            sm.FrameObj.GetPoints(frame, ref i, ref j);
            double xi = 0, yi = 0, zi = 0, xj = 0, yj = 0, zj = 0;
            sm.PointObj.GetCoordCartesian(i, ref xi, ref yi, ref zi, "Global");
            sm.PointObj.GetCoordCartesian(j, ref xj, ref yj, ref zj, "Global");
            double length = 1000 * Math.Sqrt((xj - xi) * (xj - xi) + (yj - yi) * (yj - yi) + (zj - zi) * (zj - zi));
            return (length, 1000 * Math.Max(zi, zj));
        }

        /// <summary>
        /// Reads a section by its property type and returns a steel section, a concrete section or
        /// only a problem text.
        /// </summary>
        private static (SteelColumnSection Steel, ConcreteColumnSection Concrete, string Problem) ReadSection(cSapModel sm, string prop, Func<Dictionary<string, List<(string Material, SdPlate Plate)>>> sdPlates)
        {
            eFramePropType type = eFramePropType.General;
            // If the type cannot be read, it stays General and falls through to the
            // unsupported-type message.
            sm.PropFrame.GetTypeOAPI(prop, ref type);

            // Rectangular and circular sections are read as reinforced concrete.
            if (type == eFramePropType.Rectangular || type == eFramePropType.Circle)
            {
                (ConcreteColumnSection concrete, string problem) = ReadConcrete(sm, prop, type == eFramePropType.Circle);
                return (null, concrete, problem);
            }
            if (type == eFramePropType.SD)
            {
                (SteelColumnSection sdSteel, string sdProblem) = ReadSdBox(sm, prop, sdPlates());
                return (sdSteel, null, sdProblem);
            }
            if (type == eFramePropType.I)
            {
                return (ReadI(sm, prop, out string problem), null, problem);
            }
            if (type == eFramePropType.Pipe)
            {
                return (ReadPipe(sm, prop, out string problem), null, problem);
            }
            // Every type other than those above and Box is rejected, and the type name goes into
            // the message.
            if (type != eFramePropType.Box)
            {
                return (null, null, "این نوع مقطع (" + type + ") هنوز پشتیبانی نمی\u200Cشود");
            }

            if (TubeReader.Read(sm, prop, out TubeRead tube) != 0) return (null, null, "مشخصات مقطع قوطی خوانده نشد");

            string mat = tube.Material;
            double t3 = tube.T3, t2 = tube.T2, tf = tube.Tf, tw = tube.Tw;
            double area = 0, as2 = 0, as3 = 0, torsion = 0, i22 = 0, i33 = 0, s22 = 0, s33 = 0, z22 = 0, z33 = 0, r22 = 0, r33 = 0;
            if (sm.PropFrame.GetSectProps(prop, ref area, ref as2, ref as3, ref torsion, ref i22, ref i33, ref s22, ref s33, ref z22, ref z33, ref r22, ref r33) != 0)
                return (null, null, "مشخصات هندسی مقطع خوانده نشد");

            double fy = 0, fu = 0, efy = 0, efu = 0, strainAtHardening = 0, strainAtMaxStress = 0, strainAtRupture = 0, finalSlope = 0;
            int ssType = 0, ssHysType = 0;
            if (sm.PropMaterial.GetOSteel_1(mat, ref fy, ref fu, ref efy, ref efu, ref ssType, ref ssHysType, ref strainAtHardening, ref strainAtMaxStress, ref strainAtRupture, ref finalSlope, 0) != 0)
                return (null, null, "مشخصات فولاد «" + mat + "» خوانده نشد");

            // The corner radius comes from TubeReader when available; otherwise zero is assumed
            // only if the area matches sharp corners, and the section is rejected if not.
            double zeroRadiusRel = 0;
            double radius;
            if (tube.Radius.HasValue) radius = tube.Radius.Value;
            else if (BoxSectionCheck.MatchesWalls(area, t3, t2, tf, tw, 0, ref zeroRadiusRel)) radius = 0;
            else return (null, null, RadiusUnknown);

            double rel = 0;
            // The area must agree with the walls at the chosen radius; rel is the relative gap,
            // printed as a signed percent.
            if (!BoxSectionCheck.MatchesWalls(area, t3, t2, tf, tw, radius, ref rel))
                return (null, null, "مساحت مقطع با ابعاد قوطی سازگار نیست (" + (100.0 * rel).ToString("+0.0;-0.0", CultureInfo.InvariantCulture) + " درصد)؛ مقطع معادل یا ساخته\u200Cشده است و ضابطه آن (بند ۱۰-۲-۴-۶) هنوز در این کنترل پشتیبانی نمی\u200Cشود");

            // Any positive corner radius marks the tube as SquareTube, and the flat widths then
            // subtract three wall thicknesses instead of two.
            bool square = radius > 0;
            double flat = square ? t2 - 3.0 * tf : t2 - 2.0 * tw;
            double flatOther = square ? t3 - 3.0 * tw : t3 - 2.0 * tf;
            // Picks the wall with the higher width-to-thickness ratio. Example with zero radius,
            // t3 0.3, t2 0.2, tf 0.01, tw 0.008: 0.184/0.01 = 18.4 against 0.28/0.008 = 35, so 280
            // mm and 8 mm are used.
            bool firstWallGoverns = flat / tf >= flatOther / tw;
            double flatMm = 1000 * (firstWallGoverns ? flat : flatOther);
            double thicknessMm = 1000 * (firstWallGoverns ? tf : tw);

            // Area goes to mm², fy from kN/m² to MPa and radii of gyration to mm; the length slots
            // stay at 1.0 until WithLength fills them.
            var steel = new SteelColumnSection(square ? SteelShape.SquareTube : SteelShape.RectTube,
                area * 1e6, fy / 1000.0, r22 * 1000.0, r33 * 1000.0, 1.0, 1.0, 1.0, 1.0, flatMm, thicknessMm, 0, null, 0, 0);
            return (steel, null, null);
        }

        /// <summary>
        /// Accepts only doubly symmetric I-sections that match a rolled catalogue shape within 2%
        /// area.
        /// </summary>
        private static SteelColumnSection ReadI(cSapModel sm, string prop, out string problem)
        {
            problem = null;
            string fileName = "", mat = "", notes = "", guid = "";
            double t3 = 0, t2 = 0, tf = 0, tw = 0, t2b = 0, tfb = 0;
            int color = 0;
            // Non-positive dimensions count as unreadable.
            if (sm.PropFrame.GetISection(prop, ref fileName, ref mat, ref t3, ref t2, ref tf, ref tw, ref t2b, ref tfb, ref color, ref notes, ref guid) != 0 || t3 <= 0 || t2 <= 0 || tf <= 0 || tw <= 0)
            {
                problem = "مشخصات مقطع I خوانده نشد";
                return null;
            }
            // Top and bottom flanges must match within 1e-9 m.
            if (Math.Abs(t2b - t2) > 1e-9 || Math.Abs(tfb - tf) > 1e-9)
            {
                problem = "مقطع I با بال\u200Cهای نامساوی (یک محور تقارن، بند ۱۰-۲-۴-۴ ب) هنوز در این کنترل پشتیبانی نمی\u200Cشود";
                return null;
            }

            double area = 0, as2 = 0, as3 = 0, torsion = 0, i22 = 0, i33 = 0, s22 = 0, s33 = 0, z22 = 0, z33 = 0, r22 = 0, r33 = 0;
            if (sm.PropFrame.GetSectProps(prop, ref area, ref as2, ref as3, ref torsion, ref i22, ref i33, ref s22, ref s33, ref z22, ref z33, ref r22, ref r33) != 0)
            {
                problem = "مشخصات هندسی مقطع خوانده نشد";
                return null;
            }

            // Readable size tag in mm for the messages.
            string tag = (t3 * 1000.0).ToString("0.#", CultureInfo.InvariantCulture) + "×" + (t2 * 1000.0).ToString("0.#", CultureInfo.InvariantCulture) + "×" + (tf * 1000.0).ToString("0.##", CultureInfo.InvariantCulture) + "×" + (tw * 1000.0).ToString("0.##", CultureInfo.InvariantCulture);
            RolledIShape catalogue = RolledIShapeCatalogue.Match(t3 * 1000, t2 * 1000, tf * 1000, tw * 1000);
            if (catalogue == null)
            {
                // The message says whether the catalogue is empty or merely has no match.
                problem = RolledIShapeCatalogue.Shapes().Count == 0
                    ? "کاتالوگ نیمرخ\u200Cهای نوردشده ایتبس در دسترس نیست؛ نوردشده بودن مقطع I (" + tag + ") تأیید نشد و بررسی نشد"
                    : "مقطع I (" + tag + ") در کاتالوگ نیمرخ\u200Cهای نوردشده نیست؛ مقطع معادل یا ساخته\u200Cشده از ورق است و ضابطه آن (بند ۱۰-۲-۴-۶ یا جدول ۱۰-۲-۲-۱ حالت ۲) هنوز در این کنترل پشتیبانی نمی\u200Cشود";
                return null;
            }
            // Example: 0.0053 m² is 5300 mm²; against a catalogue 5380 mm², rel is about −1.5% and
            // passes the 2% limit.
            double rel = (area * 1e6 - catalogue.AreaMm2) / catalogue.AreaMm2;
            if (Math.Abs(rel) > 0.02)
            {
                problem = "مساحت مقطع با نیمرخ " + catalogue.Label + " سازگار نیست (" + (100.0 * rel).ToString("+0.0;-0.0", CultureInfo.InvariantCulture) + " درصد)؛ مقطع معادل است و ضابطه آن (بند ۱۰-۲-۴-۶) هنوز در این کنترل پشتیبانی نمی\u200Cشود";
                return null;
            }

            double fy = 0, fu = 0, efy = 0, efu = 0, strainAtHardening = 0, strainAtMaxStress = 0, strainAtRupture = 0, finalSlope = 0;
            int ssType = 0, ssHysType = 0;
            if (sm.PropMaterial.GetOSteel_1(mat, ref fy, ref fu, ref efy, ref efu, ref ssType, ref ssHysType, ref strainAtHardening, ref strainAtMaxStress, ref strainAtRupture, ref finalSlope, 0) != 0)
            {
                problem = "مشخصات فولاد «" + mat + "» خوانده نشد";
                return null;
            }

            double areaMm2 = area * 1e6, fyMpa = fy / 1000.0;
            double r22Mm = r22 * 1000, r33Mm = r33 * 1000;
            double depthMm = t3 * 1000, flangeWidthMm = t2 * 1000, flangeThicknessMm = tf * 1000, webThicknessMm = tw * 1000;
            // i33 becomes Ix and i22 becomes Iy, converted from m⁴ to mm⁴.
            double ixMm4 = i33 * 1e12, iyMm4 = i22 * 1e12, jEtabsMm4 = torsion * 1e12;
            string shapeLabel = catalogue.Label + " (" + catalogue.File + ")";
            // The length slots stay at 1.0 or 0 until WithLength replaces them per column.
            return new SteelColumnSection(areaMm2, fyMpa, r22Mm, r33Mm,
                1.0, 1.0, 1.0, 1.0,
                depthMm, flangeWidthMm, flangeThicknessMm, webThicknessMm,
                ixMm4, iyMm4, jEtabsMm4, 1.0, 0, null, shapeLabel);
        }

        /// <summary>
        /// Accepts a pipe only when its section area matches the plain annulus within 1%.
        /// </summary>
        private static SteelColumnSection ReadPipe(cSapModel sm, string prop, out string problem)
        {
            problem = null;
            string fileName = "", mat = "", notes = "", guid = "";
            double t3 = 0, tw = 0;
            int color = 0;
            if (sm.PropFrame.GetPipe(prop, ref fileName, ref mat, ref t3, ref tw, ref color, ref notes, ref guid) != 0 || t3 <= 0 || tw <= 0)
            {
                problem = "مشخصات مقطع لوله خوانده نشد";
                return null;
            }

            double area = 0, as2 = 0, as3 = 0, torsion = 0, i22 = 0, i33 = 0, s22 = 0, s33 = 0, z22 = 0, z33 = 0, r22 = 0, r33 = 0;
            if (sm.PropFrame.GetSectProps(prop, ref area, ref as2, ref as3, ref torsion, ref i22, ref i33, ref s22, ref s33, ref z22, ref z33, ref r22, ref r33) != 0)
            {
                problem = "مشخصات هندسی مقطع خوانده نشد";
                return null;
            }

            // Example: diameter 0.1 and wall 0.005 give inner 0.09 and a nominal area of π/4 ×
            // 0.0019 ≈ 0.001492 m²; the section area must be within 1% of that.
            double id = t3 - 2.0 * tw;
            double nominal = 0.7853981633974483 * (t3 * t3 - id * id);
            double rel = (area - nominal) / nominal;
            if (Math.Abs(rel) > 0.01)
            {
                problem = "مساحت مقطع با ابعاد لوله سازگار نیست (" + (100.0 * rel).ToString("+0.0;-0.0", CultureInfo.InvariantCulture) + " درصد)؛ مقطع معادل است یا ضخامت طراحی دیگری دارد";
                return null;
            }

            double fy = 0, fu = 0, efy = 0, efu = 0, strainAtHardening = 0, strainAtMaxStress = 0, strainAtRupture = 0, finalSlope = 0;
            int ssType = 0, ssHysType = 0;
            if (sm.PropMaterial.GetOSteel_1(mat, ref fy, ref fu, ref efy, ref efu, ref ssType, ref ssHysType, ref strainAtHardening, ref strainAtMaxStress, ref strainAtRupture, ref finalSlope, 0) != 0)
            {
                problem = "مشخصات فولاد «" + mat + "» خوانده نشد";
                return null;
            }

            // Pipes pass the wall thickness and the outside diameter in mm, with the flat width
            // set to 0.
            return new SteelColumnSection(SteelShape.Pipe, area * 1e6, fy / 1000.0, r22 * 1000.0, r33 * 1000.0,
                1.0, 1.0, 1.0, 1.0, 0, tw * 1000.0, t3 * 1000.0, null, 0, 0);
        }

        /// <summary>
        /// مقطع SD ساخته\u200Cشده از ورق\u200Cهای فولادی: قوطی چهار ورقی یا قوطی تقویت\u200Cشده با ورق پوششی.
        /// </summary>
        private static (SteelColumnSection Steel, string Problem) ReadSdBox(cSapModel sm, string prop, Dictionary<string, List<(string Material, SdPlate Plate)>> table)
        {
            string mat = "";
            string notes = "", guid = "";
            int numberItems = 0;
            int designType = 0;
            int color = 0;
            string[] shapeNames = new string[0];
            int[] shapeTypes = new int[0];
            // Reads the section material and item shape types; plates themselves come from the
            // table.
            int ret = sm.PropFrame.GetSDSection(prop, ref mat, ref numberItems, ref shapeNames, ref shapeTypes, ref designType, ref color, ref notes, ref guid);
            if (ret != 0) return (null, "مشخصات مقطع SD خوانده نشد");
            // An SD section with no items, or with any non-plate item, is rejected.
            if (numberItems == 0 || shapeTypes.Take(numberItems).Any(x => x != SdPlateType))
                return (null, "مقطع SD از نیمرخ ساخته شده است (عضو ساخته\u200Cشده، بند ۱۰-۲-۴-۶)؛ هنوز در این کنترل پشتیبانی نمی\u200Cشود");
            // The table must list exactly as many plates for this section as the section reports.
            if (!table.TryGetValue(prop, out List<(string Material, SdPlate Plate)> rows) || rows.Count != numberItems)
                return (null, "ورق\u200Cهای مقطع SD خوانده نشد");
            // Every plate must use the section's material, compared case-insensitively.
            if (rows.Any(r => !string.Equals(r.Material, mat, StringComparison.OrdinalIgnoreCase)))
                return (null, "ورق\u200Cهای مقطع SD از یک مصالح نیستند");

            List<SdPlate> plates = rows.Select(r => r.Plate).ToList();
            PlateBox box;
            double coverB = 0.0, coverT = 0.0;
            double plateArea;
            // Exactly four plates go to the plain-box recognizer; any other count goes to the
            // strengthened-box recognizer, which also returns cover plate sizes.
            if (plates.Count == 4)
            {
                box = PlateBoxRecognizer.Recognize(plates);
                if (!box.IsBox) return (null, "مقطع SD: " + box.Reason);
                plateArea = box.PlateArea;
            }
            else
            {
                StrengthenedBox sb = PlateBoxRecognizer.RecognizeStrengthened(plates);
                if (!sb.IsBox || sb.Box == null) return (null, "مقطع SD: " + sb.Reason);
                box = sb.Box;
                coverB = sb.CoverB;
                coverT = sb.CoverT;
                plateArea = sb.PlateArea;
            }

            double area = 0, as2 = 0, as3 = 0, torsion = 0, i22 = 0, i33 = 0, s22 = 0, s33 = 0, z22 = 0, z33 = 0, r22 = 0, r33 = 0;
            if (sm.PropFrame.GetSectProps(prop, ref area, ref as2, ref as3, ref torsion, ref i22, ref i33, ref s22, ref s33, ref z22, ref z33, ref r22, ref r33) != 0) return (null, "مشخصات هندسی مقطع خوانده نشد");
            // Plate area is in mm² from the table, and the model area is converted to mm² to
            // compare within 1%.
            double rel = (area * 1e6 - plateArea) / plateArea;
            if (Math.Abs(rel) > 0.01) return (null, "مساحت مقطع SD با مجموع ورق\u200Cها سازگار نیست (" + (100.0 * rel).ToString("+0.0;-0.0", CultureInfo.InvariantCulture) + " درصد)");

            double fy = 0, fu = 0, efy = 0, efu = 0, strainAtHardening = 0, strainAtMaxStress = 0, strainAtRupture = 0, finalSlope = 0;
            int ssType = 0, ssHysType = 0;
            if (sm.PropMaterial.GetOSteel_1(mat, ref fy, ref fu, ref efy, ref efu, ref ssType, ref ssHysType, ref strainAtHardening, ref strainAtMaxStress, ref strainAtRupture, ref finalSlope, 0) != 0) return (null, "مشخصات فولاد «" + mat + "» خوانده نشد");

            // Every accepted SD section is treated as a rectangular tube.
            SteelShape shape = SteelShape.RectTube;
            double areaMm2 = area * 1e6, fyMpa = fy / 1000.0;
            double r22Mm = r22 * 1000.0;
            double r33Mm = r33 * 1000.0;
            // Governing width and thickness are already in mm because the plate table is read in
            // mm.
            double flatWidthMm = box.GoverningB, thicknessMm = box.GoverningT;
            double coverWidthMm = coverB, coverThicknessMm = coverT;
            var steel = new SteelColumnSection(shape, areaMm2, fyMpa, r22Mm, r33Mm, 1.0, 1.0, 1.0, 1.0,
                flatWidthMm, thicknessMm, 0, null,
                coverWidthMm, coverThicknessMm);
            return (steel, null);
        }

        /// <summary>
        /// ورق\u200Cهای مقطع\u200Cهای SD از جدول «Section Designer Shapes - Steel Plate»، با یکای میلی\u200Cمتر خوانده می\u200Cشوند.
        /// </summary>
        private static Dictionary<string, List<(string Material, SdPlate Plate)>> ReadSdPlates(cSapModel sm)
        {
            // Groups plates by SD section name, ordinal, keeping each plate's material.
            var result = new Dictionary<string, List<(string Material, SdPlate Plate)>>(StringComparer.Ordinal);
            // Switches to mm for the table; the finally block sets kN, m, °C back, which is the
            // unit system Harvest set before ReadColumns and which later GetSectProps calls rely
            // on.
            sm.SetPresentUnits(eUnits.kN_mm_C);
            try
            {
                string[] fields = new string[0];
                string[] included = new string[0];
                string[] data = new string[0];
                int tableVersion = 0, records = 0;
                // Any failure returns an empty dictionary, and ReadSdBox then reports the plates
                // as unread.
                if (sm.DatabaseTables.GetTableForDisplayArray("Section Designer Shapes - Steel Plate", ref fields, "", ref tableVersion, ref included, ref records, ref data) != 0 || included == null || data == null) return result;
                // Values are stored row-major: field c of record r is data[r × width + c].
                int width = included.Length;

                int Col(string key) => Array.IndexOf(included, key);
                // A cell that does not parse becomes NaN rather than failing.
                double Num(int row, int column) => double.TryParse(data[row * width + column], NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN;

                int cType = Col("SectionType"), cName = Col("SectionName"), cMat = Col("Material");
                int cX = Col("XCenter"), cY = Col("YCenter"), cRot = Col("Rotation"), cWidth = Col("Width"), cThick = Col("Thickness");
                // SectionType is optional; all other columns must be present.
                if (new[] { cName, cMat, cX, cY, cRot, cWidth, cThick }.Any(c => c < 0)) return result;

                for (int r = 0; r < records; r++)
                {
                    // When SectionType is present, only "Frame" rows are kept.
                    if (cType >= 0 && !string.Equals(data[r * width + cType], "Frame", StringComparison.OrdinalIgnoreCase)) continue;
                    string propName = data[r * width + cName];
                    if (!result.TryGetValue(propName, out List<(string Material, SdPlate Plate)> rows)) result[propName] = rows = new List<(string Material, SdPlate Plate)>();
                    rows.Add((data[r * width + cMat], new SdPlate(Num(r, cX), Num(r, cY), Num(r, cRot), Num(r, cWidth), Num(r, cThick))));
                }
                return result;
            }
            finally
            {
                sm.SetPresentUnits(eUnits.kN_m_C);
            }
        }

        /// <summary>
        /// Builds a concrete column from gross area, longitudinal steel area and material
        /// strengths, rejecting sections whose rebar is not fixed.
        /// </summary>
        private static (ConcreteColumnSection Concrete, string Problem) ReadConcrete(cSapModel sm, string prop, bool circle)
        {
            string fileName = "", mat = "", notes = "", guid = "";
            double t3 = 0;
            double t2 = 0;
            int color = 0;
            // A circle has only a diameter, read into t3.
            int ret = circle ? sm.PropFrame.GetCircle(prop, ref fileName, ref mat, ref t3, ref color, ref notes, ref guid) : sm.PropFrame.GetRectangle(prop, ref fileName, ref mat, ref t3, ref t2, ref color, ref notes, ref guid);
            if (ret != 0) return (null, "ابعاد مقطع بتنی خوانده نشد");

            // Gross area in mm². Example: 0.4 × 0.5 m gives 200000 mm².
            double ac = circle ? Math.PI * t3 * t3 / 4.0 * 1e6 : t3 * t2 * 1e6;

            string matLong = "", matConfine = "", rebarSize = "", tieSize = "", cornerRebarSize = "";
            int pattern = 0, confineType = 0, numberCBars = 0, numberR3Bars = 0, numberR2Bars = 0, number2DirTieBars = 0, number3DirTieBars = 0;
            double cover = 0, tieSpacing = 0, barArea = 0, cornerBarArea = 0;
            bool toBeDesigned = false;
            ret = sm.PropFrame.GetRebarColumn_1(prop, ref matLong, ref matConfine, ref pattern, ref confineType, ref cover, ref numberCBars, ref numberR3Bars, ref numberR2Bars, ref rebarSize, ref tieSize, ref tieSpacing, ref number2DirTieBars, ref number3DirTieBars, ref toBeDesigned, ref cornerRebarSize, ref barArea, ref cornerBarArea);
            if (ret != 0) return (null, "آرماتور ستون بتنی خوانده نشد");
            if (toBeDesigned) return (null, "آرماتور طولی ستون در ایتبس «برای طراحی» تعریف شده و مقدار مشخصی ندارد");
            // With no corner bar area, corner bars are taken as equal to the other bars.
            if (cornerBarArea <= 0) cornerBarArea = barArea;

            // Pattern 2 counts numberCBars equal bars; otherwise four corner bars plus the
            // remaining perimeter bars. Example: 4 and 3 bars per face give 4 corners + (14 − 8) =
            // 6 side bars.
            double ast = pattern == 2
                ? numberCBars * barArea
                : 4.0 * cornerBarArea + (2 * (numberR3Bars + numberR2Bars) - 8) * barArea;
            // A zero or negative steel area rejects the section.
            if (ast <= 0) return (null, "سطح آرماتور طولی ستون صفر است");

            double fc = 0, fcsFactor = 0, strainAtFc = 0, strainUltimate = 0, concFinalSlope = 0, frictionAngle = 0, dilatationalAngle = 0;
            bool isLightweight = false;
            int concSsType = 0, concSsHysType = 0;
            // Concrete strength comes from the section material; the rebar strength below comes
            // from the longitudinal rebar material.
            ret = sm.PropMaterial.GetOConcrete_1(mat, ref fc, ref isLightweight, ref fcsFactor, ref concSsType, ref concSsHysType, ref strainAtFc, ref strainUltimate, ref concFinalSlope, ref frictionAngle, ref dilatationalAngle, 0);
            if (ret != 0) return (null, "مشخصات بتن «" + mat + "» خوانده نشد");

            double fy = 0, fu = 0, efy = 0, efu = 0, strainAtHardening = 0, rebarStrainUltimate = 0, rebarFinalSlope = 0;
            int rebarSsType = 0, rebarSsHysType = 0;
            bool useCaltransDefaults = false;
            ret = sm.PropMaterial.GetORebar_1(matLong, ref fy, ref fu, ref efy, ref efu, ref rebarSsType, ref rebarSsHysType, ref strainAtHardening, ref rebarStrainUltimate, ref rebarFinalSlope, ref useCaltransDefaults, 0);
            if (ret != 0) return (null, "مشخصات میلگرد «" + matLong + "» خوانده نشد");

            // Areas go from m² to mm², strengths from kN/m² to MPa, and confinement type 2 maps to
            // spiral while any other value maps to ties.
            var result = new ConcreteColumnSection(ac, ast * 1e6, fc / 1000.0, fy / 1000.0, confineType == 2 ? Transverse.Spiral : Transverse.Tie);
            return (result, null);
        }

        /// <summary>
        /// For each case used in X or Y and for the dead case, stores each column's axial force
        /// with the largest magnitude.
        /// </summary>
        private static void ReadForces(cSapModel sm, HarvestResult result)
        {
            // Duplicate names are removed so a case used in both directions is read once.
            List<string> used = CaseSelection.Used(result.Cases, CaseDirection.X)
                .Concat(CaseSelection.Used(result.Cases, CaseDirection.Y))
                .Select(c => c.Name)
                .Distinct()
                .ToList();

            foreach (string name in used.Concat(result.DeadCase != null ? new[] { result.DeadCase } : new string[0]))
            {
                // Selects one case at a time so FrameForce returns only that case's rows.
                sm.Results.Setup.DeselectAllCasesAndCombosForOutput();
                sm.Results.Setup.SetCaseSelectedForOutput(name, true);
                bool isDeadCase = name == result.DeadCase;
                foreach (ColumnObjectData col in result.Columns)
                {
                    int n = 0;
                    string[] obj = new string[0], elm = new string[0], loadCase = new string[0], stepType = new string[0];
                    double[] objSta = new double[0], elmSta = new double[0], stepNum = new double[0], p = new double[0], v2 = new double[0], v3 = new double[0], t = new double[0], m2 = new double[0], m3 = new double[0];
                    // Columns whose forces cannot be read, or have no rows, get no value for this
                    // case.
                    if (sm.Results.FrameForce(col.Name, eItemTypeElm.ObjectElm, ref n, ref obj, ref objSta, ref elm, ref elmSta, ref loadCase,
                        ref stepType, ref stepNum, ref p, ref v2, ref v3, ref t, ref m2, ref m3) != 0 || n == 0) continue;

                    // Keeps the sign of the largest magnitude; ties keep the first. Example: −120,
                    // 80, −95 gives −120.
                    double extreme = 0.0;
                    for (int i = 0; i < n; i++)
                        if (Math.Abs(p[i]) > Math.Abs(extreme)) extreme = p[i];

                    // The dead case goes to its own field; every other case is stored by name.
                    if (isDeadCase) col.DeadExtremePKn = extreme;
                    else col.ExtremePByCaseKn[name] = extreme;
                }
            }
        }
    }
}
