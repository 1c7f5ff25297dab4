/*
 * Provides concrete material values (elastic modulus, modulus of rupture, modular ratio), the
 * effective moment of inertia of a cracked member, and the long-term deflection multiplier. Every
 * member is a static, stateless function: the Ec result can feed ModularRatio, and Ie values taken
 * at the left support, midspan and right support are then combined into one member value by
 * ForMember. LongTerm maps a sustained-load duration to a time factor and then scales it down by
 * the compression steel ratio.
 */
using System;

namespace LanleVan.FloorDeflectionVibration.Engine
{
    public static class ConcreteMaterial
    {
        public const double DefaultEsMpa = 200000;
        public const double DynamicModulusFactor = 1.25;

        /// <param name="unitWeightKgM3">required for Eq. 9-3-2(a) (ByUnitWeight).</param>
        public static double Ec(double fcMpa, EcRule rule, double unitWeightKgM3 = 0)
        {
            // Written as a negated comparison so that NaN is rejected along with zero and negative
            // values.
            if (!(fcMpa > 0)) throw new ArgumentOutOfRangeException(nameof(fcMpa), "f'c must be positive");
            switch (rule)
            {
                // Example: f'c = 25 MPa gives 4700 * 5 = 23500 MPa.
                case EcRule.NormalWeight: return 4700 * Math.Sqrt(fcMpa);
                case EcRule.ByUnitWeight:
                    // Both bounds are inclusive, so exactly 1440 or 2560 kg/m3 is accepted.
                    if (unitWeightKgM3 < MinUnitWeight || unitWeightKgM3 > MaxUnitWeight)
                        throw new ArgumentOutOfRangeException(nameof(unitWeightKgM3), "Eq. 9-3-2(a) covers 1440..2560 kg/m3 only");
                    // Example: 2400 kg/m3 and f'c = 25 MPa give 0.043 * 117575.5 * 5, about 25279
                    // MPa.
                    return 0.043 * Math.Pow(unitWeightKgM3, 1.5) * Math.Sqrt(fcMpa);
                default: throw new ArgumentOutOfRangeException(nameof(rule));
            }
        }

        public const double MinUnitWeight = 1440; // kg/m3
        public const double MaxUnitWeight = 2560; // kg/m3

        /// <summary>fr = 0.62*lambda*sqrt(f'c).</summary>
        public static double ModulusOfRupture(double fcMpa, double lambda = 1.0)
        {
            if (!(fcMpa > 0)) throw new ArgumentOutOfRangeException(nameof(fcMpa), "f'c must be positive");
            // Accepts lambda only in (0, 1]; NaN fails the first test. Example: f'c = 25, lambda =
            // 1 gives 0.62 * 5 = 3.1 MPa.
            if (!(lambda > 0) || lambda > 1) throw new ArgumentOutOfRangeException(nameof(lambda), "lambda is in (0, 1]");
            return 0.62 * lambda * Math.Sqrt(fcMpa);
        }

        public static double ModularRatio(double esMpa, double ecMpa)
        {
            // The exception always names ecMpa, even when it is esMpa that is invalid. Example:
            // 200000 / 25000 gives n = 8.
            if (!(esMpa > 0) || !(ecMpa > 0)) throw new ArgumentOutOfRangeException(nameof(ecMpa), "moduli must be positive");
            return esMpa / ecMpa;
        }
    }

    /// <summary>Effective moment of inertia of a cracked member.</summary>
    public static class EffectiveInertia
    {
        /// <summary>Ie = Icr / (1 - ((2/3)Mcr/Ma)^2 (1 - Icr/Ig)); Ig when |Ma| does not exceed
        /// (2/3)Mcr. Ma and Mcr share units; the result is capped at Ig.</summary>
        public static double Ie(double ma, double mcr, double ig, double icr)
        {
            if (!(ig > 0) || !(icr > 0) || !(mcr > 0)) throw new ArgumentOutOfRangeException(nameof(ig), "Ig, Icr and Mcr must be positive");
            // The absolute value lets hogging (negative) moments use the same formula as sagging
            // ones.
            double m = Math.Abs(ma);
            double knee = (2.0 / 3.0) * mcr;
            // Up to and including the knee, the section counts as uncracked; this also covers Ma =
            // 0.
            if (m <= knee) return ig;
            double r = knee / m;
            // Example: Mcr = 30, Ma = 40 gives knee 20 and r = 0.5; with Icr/Ig = 0.4 the
            // denominator is 1 - 0.25 * 0.6 = 0.85, so Ie is about 0.47 Ig.
            double ie = icr / (1.0 - r * r * (1.0 - icr / ig));
            // If Icr exceeds Ig, the denominator rises above 1 and Ie could pass Ig; the cap stops
            // that.
            return Math.Min(ie, ig);
        }

        /// <summary>(Ie,left + 2Ie,mid + Ie,right) / 4.</summary>
        public static double QuarterRule(double ieLeft, double ieMid, double ieRight)
            => (ieLeft + 2.0 * ieMid + ieRight) / 4.0;

        /// <summary>Simply supported members take Ie,mid, cantilevers the support value (right);
        /// continuous members choose by <paramref name="weighting"/>, the default being the
        /// smaller of Ie,mid and the quarter rule.</summary>
        public static double ForMember(Continuity continuity, ContinuityWeighting weighting,
            double ieLeft, double ieMid, double ieRight)
        {
            switch (continuity)
            {
                case Continuity.SimplySupported: return ieMid;
                case Continuity.Cantilever: return ieRight;
                case Continuity.OneEndContinuous:
                case Continuity.BothEndsContinuous:
                    // Example: left 1, mid 2, right 1 gives a quarter-rule value of 1.5, so the
                    // default weighting returns min(2, 1.5) = 1.5.
                    double quarter = QuarterRule(ieLeft, ieMid, ieRight);
                    switch (weighting)
                    {
                        case ContinuityWeighting.Midspan: return ieMid;
                        case ContinuityWeighting.QuarterRule: return quarter;
                        // Any weighting other than Midspan or QuarterRule falls back to the
                        // smaller value.
                        default: return Math.Min(ieMid, quarter);
                    }
                default: throw new ArgumentOutOfRangeException(nameof(continuity));
            }
        }
    }

    /// <summary>Table 9-19-2.</summary>
    public static class LongTerm
    {
        public static double Xi(SustainedDuration d)
        {
            switch (d)
            {
                case SustainedDuration.Months3: return 1.0;
                case SustainedDuration.Months6: return 1.2;
                case SustainedDuration.Months12: return 1.4;
                case SustainedDuration.Months60OrMore: return 2.0;
                default: throw new ArgumentOutOfRangeException(nameof(d));
            }
        }

        public static SustainedDuration FromMonths(int months)
        {
            // Only exact table durations are accepted: 9 months throws, while 72 months maps to
            // the 60-or-more row.
            if (months == 3) return SustainedDuration.Months3;
            if (months == 6) return SustainedDuration.Months6;
            if (months == 12) return SustainedDuration.Months12;
            if (months >= 60) return SustainedDuration.Months60OrMore;
            throw new ArgumentOutOfRangeException(nameof(months), "Table 9-19-2 prints 3, 6, 12 and 60+ months only");
        }

        /// <param name="rhoPrime">rho' = As'/bd.</param>
        public static double LambdaDelta(SustainedDuration d, double rhoPrime)
        {
            if (rhoPrime < 0) throw new ArgumentOutOfRangeException(nameof(rhoPrime));
            // Example: 60+ months with rho' = 0.01 gives 2.0 / 1.5, about 1.33; with no
            // compression steel the factor equals xi.
            return Xi(d) / (1.0 + 50.0 * rhoPrime);
        }
    }
}
