namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// The cross-section sketched on a property card and in the reports: a T (joist with its flange) or
    /// a one-metre slab strip, in mm, with the bottom bars at depth D.
    /// </summary>
    public sealed class SketchModel
    {
        public double Bf { get; set; }
        public double Tf { get; set; }
        public double Bw { get; set; }
        public double H { get; set; }
        public double D { get; set; }
        public double As { get; set; }
        public bool IsStrip { get; set; }

        /// <summary>The bar area as the card shows it, in the chosen units; null when none is given.</summary>
        public string AsLabel { get; set; }
    }
}
