using System.Windows;
using System.Windows.Controls;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// One bar per stack: its height is the stack's worst ratio, and its kind
    /// places that ratio against the 0.20 limit.
    /// </summary>
    public sealed class OacBar
    {
        /// <summary>
        /// Ratios from 0.16 up to, but not including, the limit count as near the limit.
        /// </summary>
        public const double NearFrom = 0.16;

        public OacBar(string label, double ratio, bool confirmed) { Label = label; Ratio = ratio; Confirmed = confirmed; }

        public string Label { get; }
        public double Ratio { get; }
        public bool Confirmed { get; }

        public string Kind => double.IsNaN(Ratio) ? "none"
            : Ratio >= Engine.TriggerResult.Cut ? "over"
            : Ratio >= NearFrom ? "near" : "ok";
    }
}
