using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.OrthogonalAxialCheck.Engine
{
    /// <summary>Whether 100-30 is required for a column.</summary>
    public enum Verdict { Required, NotRequired, NotChecked }

    public static class StackVerdict
    {
        /// <summary>
        /// A stack is required when any of its objects is; otherwise it is not checked when any
        /// object is not checked (or it has none), and not required only when every object is not.
        /// </summary>
        public static Verdict Combine(IEnumerable<Verdict> verdicts)
        {
            var all = verdicts.ToList();
            if (all.Contains(Verdict.Required)) return Verdict.Required;
            if (all.Count == 0 || all.Contains(Verdict.NotChecked)) return Verdict.NotChecked;
            return Verdict.NotRequired;
        }
    }

    /// <summary>Where a direction's seismic axial force was read from.</summary>
    public enum DemandSource { Static, Spectral }

    /// <summary>
    /// One direction's seismic axial force on a column: the envelope of the direction's cases in
    /// both senses, times ρ, in newtons.
    /// </summary>
    public sealed class DirectionalDemand
    {
        public DirectionalDemand(double magnitudeN, double rho, string governingCase, DemandSource source)
        { MagnitudeN = magnitudeN; Rho = rho; GoverningCase = governingCase; Source = source; }
        /// <summary>The force with ρ already applied.</summary>
        public double MagnitudeN { get; }
        public double Rho { get; }
        public string GoverningCase { get; }
        public DemandSource Source { get; }
    }

    /// <summary>
    /// The 20 % trigger of Standard 2800 (3-6-2 b): each direction's force against the design
    /// capacity in compression and in tension.
    /// </summary>
    public sealed class TriggerResult
    {
        public const double Limit = 0.20;
        /// <summary>The cut used wherever a ratio is compared with the limit, so round-off just under 0.20 counts.</summary>
        public const double Cut = 0.199999999999;

        public TriggerResult(AxialCapacity capacity, DirectionalDemand x, DirectionalDemand y)
        {
            bool cap = capacity != null && capacity.IsComputed;
            RatioXc = cap && x != null ? x.MagnitudeN / capacity.PhiPncN : double.NaN;
            RatioXt = cap && x != null ? x.MagnitudeN / capacity.PhiPntN : double.NaN;
            RatioYc = cap && y != null ? y.MagnitudeN / capacity.PhiPncN : double.NaN;
            RatioYt = cap && y != null ? y.MagnitudeN / capacity.PhiPntN : double.NaN;
            var known = Ratios.Where(r => !double.IsNaN(r)).ToList();
            MaxRatio = known.Count == 0 ? double.NaN : known.Max();
            Verdict = known.Any(r => r >= Cut) ? Verdict.Required
                : known.Count == 4 ? Verdict.NotRequired : Verdict.NotChecked;
        }

        public double RatioXc { get; }
        public double RatioXt { get; }
        public double RatioYc { get; }
        public double RatioYt { get; }
        /// <summary>The largest ratio computed; NaN when none was.</summary>
        public double MaxRatio { get; }
        public Verdict Verdict { get; }

        private IEnumerable<double> Ratios => new[] { RatioXc, RatioXt, RatioYc, RatioYt };
    }
}
