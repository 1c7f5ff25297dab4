using System;
using System.Collections.Generic;
using System.Globalization;
using Dalnoro.FeatureKit.Host;
using LanleVan.FloorDeflectionVibration.Engine;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>
    /// The saved form of one line's answers, stored as key-value pairs through
    /// the host's settings interface and keyed by the line's identity. Psi and the
    /// duration are project answers shared by every line.
    /// </summary>
    public static class FdvProject
    {
        public const string PsiKey = "FDV_Psi";
        public const string DurationKey = "FDV_Duration";
        public const string FromModelValue = "FromModel";
        public const double DefaultPsi = 0.25;
        public const Occupancy DefaultOccupancy = Occupancy.Residential;
        public const string ConstructionKey = "FDV_ConstructionKPa";
        public const string UnitsKey = "FDV_Units";
        public const double DefaultFyMpa = 400.0;

        public static string Key(string property, string field) => "FDV_P_" + property + "_" + field;

        /// <summary>
        /// The line's saved answers, possibly empty. The name of every field that was
        /// not saved is returned in defaulted, so the options window can show
        /// which answers the user never gave.
        /// </summary>
        public static FloorSettings Read(IFeatureHost host, string property, out HashSet<string> defaulted)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));
            defaulted = new HashSet<string>(StringComparer.Ordinal);

            var s = new FloorSettings();
            s.Psi = Num(host.GetValue(PsiKey));
            // Psi falls back to its default here. The numeric fields below fall back to zero or to
            // a default, and most are flagged so the window can ask for them.
            if (s.Psi == null) { s.Psi = DefaultPsi; defaulted.Add("Psi"); }
            // Enum.TryParse also accepts numeric strings, so a stored "3" parses even when no
            // named member has that value.
            if (Enum.TryParse(host.GetValue(DurationKey) ?? "", out SustainedDuration du)) s.Duration = du;
            else defaulted.Add("Duration");

            string F(string field) => host.GetValue(Key(property, field));
            s.AsBottom = Num(F("As")) ?? 0;
            s.DBottomFromTop = Num(F("d")) ?? 0;
            // Parsed again only to learn whether a value was stored; a stored 0 counts as
            // answered.
            if (Num(F("d")) == null) defaulted.Add("d");
            s.AsTopSupport = Num(F("AsTop")) ?? 0;
            s.DTopFromTop = Num(F("dTop")) ?? 0;
            if (Num(F("dTop")) == null) defaulted.Add("dTop");
            s.FyMpa = Num(F("fy")) ?? DefaultFyMpa;
            if (Num(F("fy")) == null) defaulted.Add("fy");
            if (Enum.TryParse(F("Occupancy") ?? "", out Occupancy oc)) s.Occupancy = oc;
            else { s.Occupancy = DefaultOccupancy; defaulted.Add("Occupancy"); }
            string cont = F("Continuity");
            // FromModel sets SimpleSimple as the base condition, as the window does. The flag shows
            // that the map decides the real one.
            if (cont == FromModelValue) { s.ContinuityFromModel = true; s.Continuity = Continuity.SimpleSimple; }
            else if (Enum.TryParse(cont ?? "", out Continuity ct)) s.Continuity = ct;
            else defaulted.Add("Continuity");
            if (Enum.TryParse(F("Attachment") ?? "", out Attachment at)) s.Attachment = at;
            else defaulted.Add("Attachment");
            if (Enum.TryParse(F("MemberKind") ?? "", out MemberKind mk)) s.MemberKind = mk;
            else defaulted.Add("MemberKind");
            string par = F("Partitions");
            // Anything other than "1", including a missing value, means no full-height partitions.
            s.FullHeightPartitions = par == "1";
            if (par == null) defaulted.Add("Partitions");
            // The shortcut is on unless "0" was stored explicitly, so it defaults to on and is
            // never flagged as defaulted.
            s.OrdinaryBuildingShortcut = F("Ordinary") != "0";
            s.ToppingMm = Num(F("Topping")) ?? 0;
            s.ConcreteFcMpa = Num(F("Fc")) ?? 0;
            s.ConcreteUnitWeightKgM3 = Num(F("Wc")) ?? 2400;
            s.JoistDepthMm = Num(F("JoistH")) ?? 0;
            s.JoistWidthMm = Num(F("JoistBw")) ?? 0;
            if (Num(F("JoistBw")) == null) defaulted.Add("JoistBw");
            string rib = F("RibWeight");
            s.RibWeightInDeadLoad = rib == "1";
            if (rib == null) defaulted.Add("RibWeight");
            string shored = F("Shored");
            // A missing or unrecognized value leaves Shored unknown, null, instead of false.
            s.Shored = shored == "1" ? true : shored == "0" ? (bool?)false : null;
            // A line without bottom reinforcement counts as unanswered.
            if (!(s.AsBottom > 0)) defaulted.Add("As");
            return s;
        }

        /// <summary>The project construction load (kPa), or null when no value is stored.</summary>
        public static double? ReadConstruction(IFeatureHost host) =>
            Num((host ?? throw new ArgumentNullException(nameof(host))).GetValue(ConstructionKey));

        /// <summary>
        /// One project answer, overwritten outright; an empty value clears it.
        /// </summary>
        public static void WriteConstruction(IFeatureHost host, double? kpa)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));
            // An empty string clears the value, because Num fails to parse it and ReadConstruction
            // returns null.
            host.SetValue(ConstructionKey, kpa.HasValue ? N(kpa.Value) : "");
            host.Flush("FloorDeflectionVibration construction load");
        }

        /// <param name="keepDefault">Fields whose answer is still the computed default;
        /// these are not written, so a stored value for them stays as it is.</param>
        public static void Write(IFeatureHost host, string property, FloorSettings s, ICollection<string> keepDefault = null)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));
            if (s == null) throw new ArgumentNullException(nameof(s));
            // Psi and Duration are project-wide keys, so saving any one line overwrites them for
            // every line.
            if (s.Psi != null && !Kept("Psi")) host.SetValue(PsiKey, N(s.Psi.Value));
            if (!Kept("Duration")) host.SetValue(DurationKey, s.Duration.ToString());
            // As is written once it is set, or always when no field is kept at its default.
            if (s.AsBottom > 0 || keepDefault == null) Set("As", N(s.AsBottom));
            Set("d", N(s.DBottomFromTop));
            Set("AsTop", N(s.AsTopSupport));
            Set("dTop", N(s.DTopFromTop));
            Set("fy", N(s.FyMpa));
            // A null occupancy writes an empty string, which Read then treats as defaulted.
            Set("Occupancy", s.Occupancy?.ToString() ?? "");
            Set("Continuity", s.ContinuityFromModel ? FromModelValue : s.Continuity.ToString());
            Set("Attachment", s.Attachment.ToString());
            Set("MemberKind", s.MemberKind.ToString());
            Set("Partitions", s.FullHeightPartitions ? "1" : "0");
            Set("Ordinary", s.OrdinaryBuildingShortcut ? "1" : "0");
            Set("Topping", N(s.ToppingMm));
            Set("Fc", N(s.ConcreteFcMpa));
            Set("Wc", N(s.ConcreteUnitWeightKgM3));
            if (s.JoistDepthMm > 0 || keepDefault == null) Set("JoistH", N(s.JoistDepthMm));
            Set("JoistBw", N(s.JoistWidthMm));
            Set("RibWeight", s.RibWeightInDeadLoad ? "1" : "0");
            // An unknown Shored value leaves any stored value in place; it cannot be written back
            // to unknown.
            if (s.Shored != null) Set("Shored", s.Shored.Value ? "1" : "0");
            host.Flush("FloorDeflectionVibration settings of " + property);
            bool Kept(string field) => keepDefault != null && keepDefault.Contains(field);
            void Set(string field, string v) { if (!Kept(field)) host.SetValue(Key(property, field), v); }
        }

        /// <summary>
        /// The project answers for Psi and the duration, each overwritten when given.
        /// </summary>
        public static void WriteProject(IFeatureHost host, double? psi, SustainedDuration? duration)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));
            if (psi != null) host.SetValue(PsiKey, N(psi.Value));
            if (duration != null) host.SetValue(DurationKey, duration.Value.ToString());
            host.Flush("FloorDeflectionVibration project answers");
        }

        private static double? Num(string s) =>
            double.TryParse(s, NumberStyles.Float, Ic, out double d) ? d : (double?)null;

        private static readonly CultureInfo Ic = CultureInfo.InvariantCulture;
        /// <summary>
        /// Round-trip format with the invariant culture so Num reads back exactly the same double
        /// in any locale.
        /// </summary>
        private static string N(double v) => v.ToString("R", Ic);
    }
}
