/*
 * Converts SI values (kPa, MPa, mm²) into the chosen display units and back, and formats them as
 * invariant-culture text. The kN-m instance passes every value through unchanged, while the kgf-cm
 * instance rescales through KgfInNewton. Each ToX method undoes its matching display method.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// The units values are shown in — kN-m, the default, or kgf-cm.
    ///
    /// The calculations stay in SI; only what is shown changes.
    /// </summary>
    public sealed class FdvUnits
    {
        public static readonly FdvUnits KnM = new FdvUnits("kN-m", "kN و m", false);
        public static readonly FdvUnits KgfCm = new FdvUnits("kgf-cm", "kgf و cm", true);

        public static IReadOnlyList<FdvUnits> All { get; } = new[] { KnM, KgfCm };

        public static FdvUnits Default => KnM;

        // 1 kgf = 9.80665 N exactly.
        public const double KgfInNewton = 9.80665;
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        /// <summary>
        /// Trims the key and compares it ignoring case, so " KGF-CM " finds KgfCm. A null, empty or
        /// unknown key falls back to Default.
        /// </summary>
        public static FdvUnits FromKey(string? key) =>
            All.FirstOrDefault(u => string.Equals(u.Key, (key ?? "").Trim(), System.StringComparison.OrdinalIgnoreCase))
            ?? Default;

        private FdvUnits(string key, string name, bool kgfCm) { Key = key; Name = name; IsKgfCm = kgfCm; }

        public string Key { get; }
        public string Name { get; }
        public bool IsKgfCm { get; }

        public string LoadUnit => IsKgfCm ? "kgf/m²" : "kPa";
        public string ConstructionUnit => IsKgfCm ? "kgf/m²" : "kN/m²";
        public string StressUnit => IsKgfCm ? "kgf/cm²" : "MPa";
        public string AreaUnit => IsKgfCm ? "cm²" : "mm²";

        /// <summary>
        /// 1 kPa is 1000 N/m², divided by 9.80665 this is about 101.97 kgf/m², which LoadText shows
        /// as "102".
        /// </summary>
        public double Load(double kpa) => IsKgfCm ? kpa * 1000 / KgfInNewton : kpa;
        public double LoadToKPa(double shown) => IsKgfCm ? shown * KgfInNewton / 1000 : shown;

        /// <summary>
        /// 1 MPa is 100 N/cm², so 25 MPa becomes about 254.9 kgf/cm².
        /// </summary>
        public double Stress(double mpa) => IsKgfCm ? mpa * 100 / KgfInNewton : mpa;
        public double StressToMpa(double shown) => IsKgfCm ? shown * KgfInNewton / 100 : shown;

        /// <summary>
        /// 1 cm² is 100 mm², so 314 mm² becomes 3.14 cm².
        /// </summary>
        public double Area(double mm2) => IsKgfCm ? mm2 / 100.0 : mm2;
        public double AreaToMm2(double shown) => IsKgfCm ? shown * 100.0 : shown;

        public string LoadText(double kpa)
        {
            double v = Load(kpa);
            return v.ToString(IsKgfCm ? "0" : "0.00", IC);
        }

        /// <summary>
        /// mpaFormat applies only to kN-m; kgf-cm always uses "0.#".
        /// </summary>
        public string StressText(double mpa, string mpaFormat = "0.#")
        {
            double v = Stress(mpa);
            return v.ToString(IsKgfCm ? "0.#" : mpaFormat, IC);
        }

        /// <summary>
        /// Both unit sets show whole numbers with grouping, so 25000 MPa shows as "25,000" or
        /// "254,929".
        /// </summary>
        public string ModulusText(double mpa) => Stress(mpa).ToString("#,0", IC);

        public string AreaText(double mm2)
        {
            double v = Area(mm2);
            return v.ToString(IsKgfCm ? "0.##" : "0.#", IC);
        }

        /// <summary>
        /// Rounds mm² to whole numbers but keeps two decimals for cm².
        /// </summary>
        public string AreaText0(double mm2)
        {
            double v = Area(mm2);
            return v.ToString(IsKgfCm ? "0.##" : "0", IC);
        }
    }
}
