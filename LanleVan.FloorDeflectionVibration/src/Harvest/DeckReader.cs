using System;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using ETABSv1;

namespace LanleVan.FloorDeflectionVibration.Harvest
{
    // PropArea.GetDeck_1 is not asked of ETABS 18 to 21: those builds are read through GetDeck, the type-specific
    // deck getters and the deck property table. Every later build is tried on GetDeck_1 first, falling back to the
    // old route when the member is missing.

    public sealed class DeckRead
    {
        public eDeckType Type;
        public string SlabMaterial = "";
        /// <summary>
        /// Unlike SlabMaterial this starts null, and the table lookup can leave it null.
        /// </summary>
        public string DeckMaterial;
        public double SlabDepth, RibDepth, RibWidthTop, RibWidthBottom, RibSpacing, ShearThickness, DeckUnitWeight;
        public string Route = "";
    }

    public static class DeckReader
    {
        public const string NewRoute = "GetDeck_1";
        public const string OldRoute = "GetDeck";

        public const string DeckTable = "Deck Property Definitions";
        public const string DeckMaterialField = "MaterialDck";
        public const string NameField = "Name";

        private static bool? _hasNew;

        // When set, the old route is always taken.
        public static bool ForceOldRoute = false;

        // The GetVersion answer, memoised per model reference.
        private static object _versionOf;
        private static bool _versionOld;

        // A cSapModel that came through .NET Remoting.
        public static bool OverRemoting(object o) =>
            o != null
            && RemotingServices.IsTransparentProxy(o)
            && RemotingServices.GetRealProxy(o)?.GetType().Assembly == typeof(object).Assembly;

        public static bool ServedByEtabs18To21(cSapModel sap) {
            if (sap == null)
                return false;

            // A model reached through .NET Remoting is sent down the old route without asking
            // GetVersion.
            if (OverRemoting(sap))
                return true;

            // Only the most recent model reference is memoised, so alternating between two models
            // asks GetVersion again on each switch.
            if (ReferenceEquals(sap, _versionOf))
                return _versionOld;

            bool old = false;
            try {
                string b = "";
                double f = 0;
                if (sap.GetVersion(ref b, ref f) == 0) {
                    int major = ProgramMajor(b);
                    // A failed or unreadable GetVersion leaves old false, so the new route is
                    // tried.
                    old = major >= 18 && major < 22;   // ETABS 18, 19, 20, 21. 22 and everything after is new.
                }
            } catch (Exception) { }

            _versionOf = sap;
            _versionOld = old;
            return old;
        }

        // The lead number of "21.3.1 (Build 3567)" -> 21; 0 when there is none to read.
        public static int ProgramMajor(string version) {
            string v = (version ?? "").Trim();
            int i = 0;
            while (i < v.Length && char.IsDigit(v[i])) i++;
            // "21.3.1 (Build 3567)" gives 21. A string with a non-digit first, such as "v21",
            // gives 0.
            return i > 0 && int.TryParse(v.Substring(0, i), out int n) ? n : 0;
        }

        // Seam for deciding which builds take the old route.
        public static Func<cSapModel, bool> IsEtabs18To21 = ServedByEtabs18To21;

        // The new route first, and the old route when it is forced, the build predates it or the member is not there.
        public static int Read(cSapModel sap, string prop, out DeckRead d) {
            // The missing-member result is kept in a static for the whole process, so once
            // GetDeck_1 is found absent every later call, for any model, goes straight to the old
            // route.
            if (!ForceOldRoute && _hasNew != false && !IsEtabs18To21(sap)) {
                try {
                    int ret = ReadNew(sap, prop, out d);
                    _hasNew = true;
                    return ret;
                } catch (MissingMethodException) {
                    // Only MissingMethodException switches routes; any other exception from
                    // GetDeck_1 reaches the caller.
                    _hasNew = false;   // the member is bound at call time; retrying it can never succeed
                }
            }

            return ReadOld(sap, prop, out d);
        }

        /// <summary>
        /// Keeping this frame separate means a missing GetDeck_1 raises MissingMethodException when
        /// Read calls in here, where Read can catch it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]   // PropArea must not be resolved until this frame is live
        public static int ReadNew(cSapModel sap, string prop, out DeckRead d) {
            d = new DeckRead { Route = NewRoute };

            eDeckType type = 0;
            string slab = "", mat = "", notes = "", guid = "";
            int color = 0;
            double sd = 0, rt = 0, rwt = 0, rwb = 0, rs = 0, st = 0, w = 0,
                   studDia = 0, studHeight = 0, studFu = 0;
            int ret = sap.PropArea.GetDeck_1(prop, ref type, ref slab, ref mat,
                ref sd, ref rt, ref rwt, ref rwb, ref rs, ref st, ref w, ref studDia, ref studHeight, ref studFu,
                ref color, ref notes, ref guid);

            d.Type = type; d.SlabMaterial = slab; d.DeckMaterial = mat;
            d.SlabDepth = sd; d.RibDepth = rt;
            d.RibWidthTop = rwt; d.RibWidthBottom = rwb;
            d.RibSpacing = rs; d.ShearThickness = st; d.DeckUnitWeight = w;
            // The fields are copied whatever GetDeck_1 returned, so callers must check ret before
            // trusting them.
            return ret;
        }

        public static int ReadOld(cSapModel sap, string prop, out DeckRead d) {
            d = new DeckRead { Route = OldRoute };

            eDeckType type = 0; eShellType shell = 0;
            string slab = "", notes = "", guid = "";
            double thickness = 0;
            int color = 0, ret;
            ret = sap.PropArea.GetDeck(prop, ref type, ref shell, ref slab, ref thickness,
                ref color, ref notes, ref guid);
            // On failure d keeps its defaults, with Route still marked as the old route, and no
            // further query or table read is made.
            if (ret != 0) return ret;

            d.Type = type;
            d.SlabMaterial = slab;

            double depth = 0, rt = 0, rwt = 0, rwb = 0, rs = 0, sh = 0, w = 0,
                   studDia = 0, studHeight = 0, studFu = 0;
            // Each getter fills only its own fields. Unfilled decks leave SlabDepth at 0, and
            // solid slabs leave every rib field, ShearThickness and DeckUnitWeight at 0.
            if (type == eDeckType.Filled)
                ret = sap.PropArea.GetDeckFilled(prop, ref depth, ref rt, ref rwt, ref rwb, ref rs, ref sh, ref w,
                    ref studDia, ref studHeight, ref studFu);
            else if (type == eDeckType.Unfilled)
                ret = sap.PropArea.GetDeckUnfilled(prop, ref rt, ref rwt, ref rwb, ref rs, ref sh, ref w);
            else
                ret = sap.PropArea.GetDeckSolidSlab(prop, ref depth, ref studDia, ref studHeight, ref studFu);

            d.SlabDepth = depth; d.RibDepth = rt;
            d.RibWidthTop = rwt; d.RibWidthBottom = rwb; d.RibSpacing = rs;
            d.ShearThickness = sh; d.DeckUnitWeight = w;

            // Read from the property table even when the type-specific getter failed. It stays
            // null when the table or row cannot be read.
            d.DeckMaterial = TableField(sap, DeckTable, prop, DeckMaterialField);
            return ret;
        }

        public static string TableField(cSapModel sap, string table, string rowName, string field) {
            // The table call may change the present units, so they are captured here and restored
            // in finally on every exit.
            eUnits u = sap.GetPresentUnits();
            try {
                string[] key = Array.Empty<string>();
                string[] cols = Array.Empty<string>();
                string[] vals = Array.Empty<string>();
                int n = 0, records = 0;
                // vals is flat and row-major, cols.Length values per row.
                if (sap.DatabaseTables.GetTableForDisplayArray(table, ref key, "", ref n,
                        ref cols, ref records, ref vals) != 0 || records <= 0) return null;

                int colN = Array.IndexOf(cols, NameField);
                int colF = Array.IndexOf(cols, field);
                int width = cols.Length;
                if (colN < 0 || colF < 0 || width == 0) return null;

                // With 5 columns, row 2 and column 1 sit at vals[2 * 5 + 1] = vals[11]. The first
                // exact, case-sensitive name match wins.
                for (int r = 0; r < records; r++)
                    if (string.Equals(vals[r * width + colN], rowName, StringComparison.Ordinal))
                        return vals[r * width + colF];
                return null;
            } catch (Exception) {
                return null;
            } finally { try { sap.SetPresentUnits(u); } catch { } }
        }
    }
}
