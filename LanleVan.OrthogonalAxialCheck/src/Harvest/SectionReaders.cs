using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;

namespace LanleVan.OrthogonalAxialCheck.Harvest
{
    /// <summary>
    /// One rolled I-shape from the section catalogue. Lengths are in mm,
    /// the area in mm² and the torsion constant in mm⁴.
    /// </summary>
    public sealed class RolledIShape
    {
        public RolledIShape(string label, string file, double d, double bf, double tf, double tw, double areaMm2, double jMm4)
        { Label = label; File = file; DMm = d; BfMm = bf; TfMm = tf; TwMm = tw; AreaMm2 = areaMm2; JMm4 = jMm4; }
        public string Label { get; }
        public string File { get; }
        public double DMm { get; }
        public double BfMm { get; }
        public double TfMm { get; }
        public double TwMm { get; }
        public double AreaMm2 { get; }
        public double JMm4 { get; }
    }

    /// <summary>
    /// The section catalogue ETABS ships as <c>*.xml</c> under
    /// <c>&lt;ETABS dir&gt;\Property Libraries\</c>. Every
    /// <c>STEEL_I_SECTION</c> with equal top and bottom flanges is read as a
    /// rolled I-shape.
    /// </summary>
    public static class RolledIShapeCatalogue
    {
        /// <summary>
        /// A library dimension counts as the quoted one when it is within 1%
        /// or 0.3 mm.
        /// </summary>
        public const double ToleranceRel = 0.01;

        /// <summary>The absolute tolerance in mm.</summary>
        public const double ToleranceAbsMm = 0.3;

        private static readonly object Gate = new object();
        private static List<RolledIShape> _shapes;
        private static string _source;

        /// <summary>Where the data came from, for the harvest's note.</summary>
        public static string Source { get { lock (Gate) { return _source; } } }

        /// <summary>The directory holding the catalogue, or <see langword="null"/> when none is installed.</summary>
        public static string FindLibraryDir()
        {
            var candidates = new List<string>();
            // The search order is the host executable's folder, then the ETABSv1 assembly folder,
            // then installed ETABS folders; the first folder with a library file wins.
            try { var host = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName; if (host != null) candidates.Add(Path.GetDirectoryName(host)); } catch { }
            try { var asm = EtabsAssemblyDir(); if (asm != null) candidates.Add(asm); } catch { }
            foreach (var root in new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) })
            {
                try
                {
                    var cands = Path.Combine(root, "Computers and Structures");
                    // Sorting descending by name tries higher-named installs first.
                    if (Directory.Exists(cands)) candidates.AddRange(Directory.GetDirectories(cands, "ETABS*").OrderByDescending(x => x, StringComparer.OrdinalIgnoreCase));
                }
                catch { }
            }
            foreach (var candidate in candidates)
            {
                var lib = Path.Combine(candidate, "Property Libraries");
                // A folder counts only if it has at least one xml file.
                if (Directory.Exists(lib) && Directory.GetFiles(lib, "*.xml").Length > 0) return lib;
            }
            return null;
        }

        // The directory the ETABSv1 assembly was loaded from.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string EtabsAssemblyDir()
        {
            var loc = typeof(ETABSv1.cSapModel).Assembly.Location;
            return string.IsNullOrEmpty(loc) ? null : Path.GetDirectoryName(loc);
        }

        /// <summary>Every rolled I-shape in the installed catalogue, read once and held until the process ends.</summary>
        public static IReadOnlyList<RolledIShape> Shapes()
        {
            lock (Gate)
            {
                // The first result is cached under the lock, even an empty one when no folder was
                // found, so later calls never search again.
                if (_shapes != null) return _shapes;
                var dir = FindLibraryDir();
                _shapes = new List<RolledIShape>();
                if (dir == null) { _source = "no ETABS property library folder found"; return _shapes; }
                int files = 0;
                foreach (var f in Directory.GetFiles(dir, "*.xml"))
                {
                    // files counts only the files that parsed, not every xml file present.
                    try { _shapes.AddRange(Parse(File.ReadAllText(f), Path.GetFileName(f))); files++; }
                    catch { /* an unreadable library file is skipped */ }
                }
                _source = dir + " (" + files + " files, " + _shapes.Count + " I-shapes)";
                return _shapes;
            }
        }

        /// <summary>The I-shapes in one catalogue file, converted to millimetres.</summary>
        public static List<RolledIShape> Parse(string xml, string fileName)
        {
            var doc = XDocument.Parse(xml);
            var ns = doc.Root?.Name.Namespace ?? XNamespace.None;
            var units = (doc.Root?.Element(ns + "CONTROL")?.Element(ns + "LENGTH_UNITS")?.Value ?? "mm").Trim().ToLowerInvariant();
            // An unknown unit is read as millimetres.
            double scale;
            switch (units)
            {
                case "m": scale = 1000; break;
                case "mm": scale = 1; break;
                case "cm": scale = 10; break;
                case "in": scale = 25.4; break;
                case "ft": scale = 304.8; break;
                default: scale = 1; break;
            }
            var shapes = new List<RolledIShape>();
            foreach (var el in doc.Descendants(ns + "STEEL_I_SECTION"))
            {
                var label = el.Element(ns + "LABEL")?.Value ?? "";
                var d = Num(el, ns, "D"); var bf = Num(el, ns, "BF"); var tf = Num(el, ns, "TF"); var tw = Num(el, ns, "TW");
                var a = Num(el, ns, "A"); var j = Num(el, ns, "J");
                // Shapes lacking a label or any positive main dimension are skipped; A and J may
                // still read as 0.
                if (label == "" || d <= 0 || bf <= 0 || tf <= 0 || tw <= 0) continue;
                var bfb = Num(el, ns, "BFB"); var tfb = Num(el, ns, "TFB");
                // Only a bottom flange value that is present and differs from the top excludes a
                // shape; an absent value reads as 0 and keeps it.
                if ((bfb > 0 && Math.Abs(bfb - bf) > 1e-9) || (tfb > 0 && Math.Abs(tfb - tf) > 1e-9)) continue;   // unequal flanges: neither flange is 'the' flange

                shapes.Add(new RolledIShape(label, fileName, d * scale, bf * scale, tf * scale, tw * scale, a * scale * scale, j * scale * scale * scale * scale));
            }
            return shapes;
        }

        private static double Num(XElement e, XNamespace ns, string name)
        {
            var s = e.Element(ns + name)?.Value;
            // A missing or unparsable element reads as 0.
            return s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        /// <summary>The catalogue shape matching these dimensions, or <see langword="null"/> when none does.</summary>
        public static RolledIShape Match(double dMm, double bfMm, double tfMm, double twMm)
            => Match(Shapes(), dMm, bfMm, tfMm, twMm);

        /// <param name="dMm">Overall depth.</param>
        /// <param name="bfMm">Flange width.</param>
        /// <param name="tfMm">Flange thickness.</param>
        /// <param name="twMm">Web thickness.</param>
        public static RolledIShape Match(IEnumerable<RolledIShape> shapes, double dMm, double bfMm, double tfMm, double twMm)
        {
            RolledIShape best = null; double bestErr = double.MaxValue;
            foreach (var s in shapes)
            {
                var e1 = Err(s.DMm, dMm); var e2 = Err(s.BfMm, bfMm); var e3 = Err(s.TfMm, tfMm); var e4 = Err(s.TwMm, twMm);
                // Every dimension must be within tolerance; one miss rules out the shape.
                if (e1 < 0 || e2 < 0 || e3 < 0 || e4 < 0) continue;
                var e = e1 + e2 + e3 + e4;
                // Picks the smallest summed relative error; on a tie the earlier shape stays.
                if (e < bestErr) { bestErr = e; best = s; }
            }
            return best;
        }

        private static double Err(double cat, double v)
        {
            var d = Math.Abs(cat - v);
            // Within 0.3 mm or 1 percent, whichever is larger; a 200 mm flange allows 2 mm.
            // Returns -1 when outside.
            return (d <= ToleranceAbsMm || d <= ToleranceRel * cat) ? d / cat : -1;
        }
    }

    /// <summary>
    /// A tube's section properties as read from the model.
    /// </summary>
    public sealed class TubeRead
    {
        /// <summary>Overall depth.</summary>
        public double T3;
        /// <summary>Overall width.</summary>
        public double T2;
        /// <summary>Flange thickness.</summary>
        public double Tf;
        /// <summary>Web thickness.</summary>
        public double Tw;
        /// <summary>Corner radius; null when it could not be read.</summary>
        public double? Radius;
        /// <summary>Material name as ETABS holds it.</summary>
        public string Material = "";
        /// <summary>Which export produced this reading.</summary>
        public string Route = "";
    }

    /// <summary>
    /// Reads a tube's properties through whichever <c>GetTube*</c> export the
    /// running ETABS version serves. See <see cref="TubeRead"/>.
    /// </summary>
    public static class TubeReader
    {
        public const string NewRoute = "GetTube_1";
        public const string OldRoute = "GetTube";
        /// <summary>The table the corner radius is read from when GetTube cannot return it.</summary>
        public const string TubeTable = "Frame Section Property Definitions - Steel Tube";
        public const string RadiusField = "CornerRad";
        public const string DepthField = "t3";
        public const string NameField = "Name";

        private static bool? _hasNew;

        /// <summary>True when the model object is a remoting transparent proxy backed by a framework proxy.</summary>
        public static bool OverRemoting(object o)
            => o != null && System.Runtime.Remoting.RemotingServices.IsTransparentProxy(o)
               && System.Runtime.Remoting.RemotingServices.GetRealProxy(o)?.GetType().Assembly == typeof(object).Assembly;

        // The version answer is cached per model object.
        private static object _versionOf;
        private static bool _versionOld;

        /// <summary>Test seam: always use the GetTube route.</summary>
        public static bool ForceOldRoute;

        /// <summary>True when the model is served over remoting or by ETABS 18 to 21.</summary>
        public static bool ServedByEtabs18To21(ETABSv1.cSapModel sm)
        {
            if (sm == null) return false;
            if (OverRemoting(sm)) return true;
            // Only the last model object is cached; a different object triggers a fresh version
            // read.
            if (ReferenceEquals(sm, _versionOf)) return _versionOld;
            bool old = false;
            try
            {
                string version = ""; double x = 0;
                if (sm.GetVersion(ref version, ref x) == 0)
                {
                    var major = ProgramMajor(version);
                    // Majors 18 through 21 use the old route; an unreadable version counts as
                    // newer.
                    old = major >= 18 && major < 22;
                }
            }
            catch (Exception) { }
            // A failed version read is cached as not old too.
            _versionOf = sm; _versionOld = old;
            return old;
        }

        /// <summary>'19.5.2.0' → 19; 0 when nothing leads the string.</summary>
        public static int ProgramMajor(string version)
        {
            var v = (version ?? "").Trim();
            int i = 0; while (i < v.Length && char.IsDigit(v[i])) i++;
            // For example, "21.0" gives 21 and "v21" gives 0.
            return i > 0 && int.TryParse(v.Substring(0, i), out var n) ? n : 0;
        }

        /// <summary>Read a tube's properties.</summary>
        public static int Read(ETABSv1.cSapModel sm, string prop, out TubeRead t)
        {
            // Once GetTube_1 is found missing, later reads in this process go straight to GetTube.
            if (!ForceOldRoute && _hasNew != false)
            {
                if (!IsEtabs18To21(sm))
                {
                    // MissingMethodException shows the running ETABS lacks GetTube_1; other
                    // exceptions propagate.
                    try { var rc = ReadNew(sm, prop, out t); _hasNew = true; return rc; }
                    catch (MissingMethodException)
                    { _hasNew = false; }
                }
            }
            return ReadOld(sm, prop, out t);
        }

        /// <summary>The GetTube_1 export, which returns the corner radius with the dimensions.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int ReadNew(ETABSv1.cSapModel sm, string prop, out TubeRead t)
        {
            t = new TubeRead { Route = NewRoute };
            string fileName = "", material = "", notes = "", guid = "";
            double t3 = 0, t2 = 0, tf = 0, tw = 0, radius = 0;
            int color = 0;
            int f = sm.PropFrame.GetTube_1(prop, ref fileName, ref material, ref t3, ref t2, ref tf, ref tw, ref radius, ref color, ref notes, ref guid);
            t.Material = material; t.T3 = t3; t.T2 = t2; t.Tf = tf; t.Tw = tw; t.Radius = radius;
            return f;
        }

        /// <summary>
        /// The GetTube export, which returns no radius. The radius is read
        /// from the tube table instead and scaled by the ratio of the reported
        /// depth to the table's depth, so the table's units do not matter.
        /// </summary>
        public static int ReadOld(ETABSv1.cSapModel sm, string prop, out TubeRead t)
        {
            t = new TubeRead { Route = OldRoute };
            string fileName = "", material = "", notes = "", guid = "";
            double t3 = 0, t2 = 0, tf = 0, tw = 0;
            int color = 0;
            int f = sm.PropFrame.GetTube(prop, ref fileName, ref material, ref t3, ref t2, ref tf, ref tw, ref color, ref notes, ref guid);
            t.Material = material; t.T3 = t3; t.T2 = t2; t.Tf = tf; t.Tw = tw;
            // The radius lookup runs only when the read worked and the depth is usable as a
            // divisor.
            if (f == 0 && t3 > 0)
            {
                var radius = TableNumber(sm, prop, RadiusField);
                var depth = TableNumber(sm, prop, DepthField);
                // For example, a reported depth of 300 with a table depth of 0.3 and a radius of
                // 0.015 gives a radius of 15.
                if (radius != null && depth != null && depth.Value > 0) t.Radius = radius.Value * t3 / depth.Value;
            }
            return f;
        }

        // null (never 0) on an unreadable cell, so a missing value stays one.
        private static double? TableNumber(ETABSv1.cSapModel sm, string prop, string field)
            => double.TryParse(TableField(sm, TubeTable, prop, field), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? (double?)v : null;

        /// <summary>The cell of a database table for the named row and field, or null; the present units are restored afterwards.</summary>
        public static string TableField(ETABSv1.cSapModel sm, string table, string rowName, string field)
        {
            // The present units are saved first, because reading a table may change them.
            var units = sm.GetPresentUnits();
            try
            {
                string[] fieldKeys = Array.Empty<string>(), fields = Array.Empty<string>(), data = Array.Empty<string>();
                int version = 0, n = 0;
                if (sm.DatabaseTables.GetTableForDisplayArray(table, ref fieldKeys, "", ref version, ref fields, ref n, ref data) != 0 || n <= 0) return null;
                int iName = Array.IndexOf(fields, NameField), iField = Array.IndexOf(fields, field), width = fields.Length;
                if (iName < 0 || iField < 0 || width == 0) return null;
                // Rows are laid out flat, so row r, field i sits at r times width plus i; the
                // first row whose name matches exactly wins.
                for (int r = 0; r < n; r++) if (string.Equals(data[r * width + iName], rowName, StringComparison.Ordinal)) return data[r * width + iField];
                return null;
            }
            catch (Exception) { return null; }
            finally { try { sm.SetPresentUnits(units); } catch (Exception) { } }
        }

        /// <summary>Test seam for the version check.</summary>
        public static Func<ETABSv1.cSapModel, bool> IsEtabs18To21 = ServedByEtabs18To21;
    }
}
