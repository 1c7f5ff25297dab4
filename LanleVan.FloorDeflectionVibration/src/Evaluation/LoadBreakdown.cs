using System;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>
    /// The unfactored areal loads a section's joists carry, in kPa: its own
    /// weight, the dead it carries and the live it is loaded with. Live arrives
    /// unfactored and Ψ is the project answer the user gave.
    /// </summary>
    public sealed class LoadBreakdown
    {
        public LoadBreakdown(double ownKPa, double deadKPa, double liveKPa, double? psi)
        {
            OwnKPa = ownKPa;
            DeadKPa = deadKPa;
            LiveKPa = liveKPa;
            Psi = psi;
        }

        public double OwnKPa { get; }
        public double DeadKPa { get; }
        public double LiveKPa { get; }
        public double? Psi { get; }

        /// <summary>
        /// Without Psi no live load is sustained, and all of it is transient.
        /// </summary>
        public double PermanentLiveKPa => Psi.HasValue ? Psi.Value * LiveKPa : 0.0;
        /// <summary>
        /// Psi null counts as zero here too, so permanent plus transient always equals LiveKPa.
        /// </summary>
        public double TransientLiveKPa => LiveKPa - Psi.GetValueOrDefault() * LiveKPa;
        public double SustainedKPa => OwnKPa + DeadKPa + PermanentLiveKPa;
        public double TotalKPa => OwnKPa + DeadKPa + LiveKPa;

        public static LoadBreakdown Of(PanelMapping m, double? psi)
        {
            if (m == null) throw new ArgumentNullException(nameof(m));
            // Without input or a positive width there are no loads per area to give; the caller
            // gets null.
            if (m.Input == null || !(m.Width > 0)) return null;
            // The harvest reads the model in N and mm, so multiplying by 1000 turns N/mm² into kPa.
            // Own weight is a line load spread over the width, for example 3 N/mm / 1500 mm × 1000
            // = 2 kPa.
            return new LoadBreakdown(
                ownKPa: m.SelfWeightLine / m.Width * 1000.0,
                deadKPa: m.DeadAreaLoad * 1000.0,
                liveKPa: m.LiveAreaLoad * 1000.0,
                psi: psi);
        }
    }
}
