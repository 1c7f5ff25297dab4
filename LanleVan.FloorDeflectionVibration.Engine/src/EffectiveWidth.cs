using System;

namespace LanleVan.FloorDeflectionVibration.Engine
{
    /// <summary>
    /// عرض مؤثر یک سمت: کمینهٔ یک‌هشتم دهانه و نصف فاصله تا تیر مجاور، یا فاصله تا لبهٔ آزاد.
    /// </summary>
    public static class EffectiveWidth
    {
        public static double Side(double span, double? toNeighbour, double? toFreeEdge)
        {
            if (!(span > 0)) throw new ArgumentOutOfRangeException("span");
            // A neighbour distance takes precedence over a free edge; negative inputs give 0.
            if (toNeighbour.HasValue) return Math.Max(0, Math.Min(span / 8, toNeighbour.Value / 2));
            if (toFreeEdge.HasValue) return Math.Max(0, Math.Min(span / 8, toFreeEdge.Value));
            // With neither distance given this side adds no width.
            return 0;
        }
    }
}
