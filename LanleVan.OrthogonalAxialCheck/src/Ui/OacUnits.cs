/*
 * Converts values that are always given in newtons, MPa, millimetres and mm² into either kgf and
 * cm or kN and mm, for display only. The only two instances are fixed, and FromKey selects one by
 * key. Each Text method formats with the invariant culture and a format chosen per system. For
 * example, 9806.65 N shows as 1,000 kgf or 9.8 kN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// The report's unit system. Only the displayed units change; the model's
    /// units are never switched.
    /// </summary>
    public sealed class OacUnits
    {
        public static readonly OacUnits KgfCm = new OacUnits("kgf-cm", "kgf و cm", true);
        public static readonly OacUnits KnMm = new OacUnits("kN-mm", "kN و mm", false);

        /// <summary>
        /// Used when no key, or an unknown key, is given.
        /// </summary>
        public static OacUnits Default => KgfCm;

        public static IReadOnlyList<OacUnits> All { get; } = new[] { KgfCm, KnMm };

        /// <summary>
        /// The key is trimmed and compared case-insensitively, so " KN-MM " gives KnMm. A null,
        /// blank or unknown key gives Default.
        /// </summary>
        public static OacUnits FromKey(string key) =>
            All.FirstOrDefault(u => string.Equals(u.Key, (key ?? "").Trim(), StringComparison.OrdinalIgnoreCase)) ?? Default;

        /// <summary>
        /// Newtons per kilogram-force, used as the divisor for every kgf conversion.
        /// </summary>
        public const double KgfInNewton = 9.80665;

        /// <summary>
        /// Formatting with the invariant culture keeps "." as the decimal point and "," as the
        /// group separator, whatever the current culture is.
        /// </summary>
        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;

        private OacUnits(string key, string name, bool kgfCm)
        {
            Key = key;
            Name = name;
            IsKgfCm = kgfCm;
        }

        public string Key { get; }
        public string Name { get; }
        public bool IsKgfCm { get; }
        public string ForceUnit => IsKgfCm ? "kgf" : "kN";
        public string StressUnit => IsKgfCm ? "kgf/cm²" : "MPa";
        public string LengthUnit => IsKgfCm ? "cm" : "mm";
        public string AreaUnit => IsKgfCm ? "cm²" : "mm²";
        /// <summary>The force unit as written in a Persian sentence.</summary>
        public string ForceWord => IsKgfCm ? "کیلوگرم\u200Cنیرو" : "کیلونیوتن";

        /// <summary>
        /// 1000 N becomes about 101.97 kgf, or 1 kN.
        /// </summary>
        public double Force(double n) => IsKgfCm ? n / KgfInNewton : n / 1000d;
        /// <summary>
        /// 1 MPa is 100 N/cm², which is about 10.197 kgf/cm² after dividing by 9.80665.
        /// </summary>
        public double Stress(double mpa) => IsKgfCm ? mpa * 100d / KgfInNewton : mpa;
        /// <summary>
        /// 250 mm becomes 25 cm. Area divides by 100, so 10000 mm² becomes 100 cm².
        /// </summary>
        public double Length(double mm) => IsKgfCm ? mm / 10d : mm;
        public double Area(double mm2) => IsKgfCm ? mm2 / 100d : mm2;

        public string ForceText(double n) => Force(n).ToString("N0", IC);
        /// <summary>
        /// kgf is shown rounded to whole units, and kN is shown with one decimal.
        /// </summary>
        public string ForceText1(double n) => Force(n).ToString(IsKgfCm ? "N0" : "0.0", IC);
        /// <summary>
        /// knFmt and mmFmt apply only to kN-mm. The kgf-cm formats are fixed.
        /// </summary>
        public string StressText(double mpa, string knFmt = "0.0") => Stress(mpa).ToString(IsKgfCm ? "0.0" : knFmt, IC);
        public string LengthText(double mm, string mmFmt = "0.#") => Length(mm).ToString(IsKgfCm ? "0.##" : mmFmt, IC);
        public string AreaText(double mm2) => Area(mm2).ToString(IsKgfCm ? "0.0" : "N0", IC);
    }
}
