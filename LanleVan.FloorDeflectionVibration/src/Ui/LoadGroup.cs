using System.Collections.Generic;
using System.Globalization;
using LanleVan.FloorDeflectionVibration.Evaluation;

namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>
    /// Panels of one floor property that carry the same loads: one load bar on the card, with the
    /// number of panels it stands for. Every bar of the window is drawn against the same scale.
    /// </summary>
    public sealed class LoadGroup
    {
        /// <summary>The card's bar at full scale, in px.</summary>
        public const double BarWidth = 300;

        private static readonly CultureInfo IC = CultureInfo.InvariantCulture;
        private readonly FdvUnits _units;

        public LoadGroup(LoadBreakdown first, int count, double scaleKPa, FdvUnits units)
        {
            Loads = first;
            Count = count;
            ScaleKPa = scaleKPa;
            _units = units ?? FdvUnits.Default;
        }

        public LoadBreakdown Loads { get; }
        public int Count { get; }
        public double ScaleKPa { get; }

        public string CountText => Count.ToString(IC) + " پانل";

        public string TotalText => _units.LoadText(Loads.TotalKPa) + " " + _units.LoadUnit;

        /// <summary>Own weight, dead, sustained live and the rest of the live load, in the colours of the report's bar.</summary>
        public IReadOnlyList<LoadSegment> Segments => new[]
        {
            Segment(Loads.OwnKPa, "#5F6B7A", "#FFFFFF", "وزن سقف"),
            Segment(Loads.DeadKPa, "#9AA5B1", "#FFFFFF", "بار مرده سطحی مدل"),
            Segment(Loads.PermanentLiveKPa, "#1591D0", "#FFFFFF", "سهم دائمی زنده"),
            Segment(Loads.TransientLiveKPa, "#A9D6F0", "#2F3640", "بقیه بار زنده"),
        };

        private LoadSegment Segment(double kpa, string fill, string ink, string what)
        {
            // As in the report's bar: a negative load draws nothing, and a segment under 30 px shows no figure.
            double width = ScaleKPa > 0 ? System.Math.Max(kpa, 0) / ScaleKPa * BarWidth : 0;
            string text = _units.LoadText(kpa);
            return new LoadSegment(width, fill, ink, width >= 30 ? text : "", what + ": " + text + " " + _units.LoadUnit);
        }
    }

    /// <summary>One coloured part of a load bar.</summary>
    public sealed class LoadSegment
    {
        public LoadSegment(double width, string fill, string ink, string text, string tip)
        {
            Width = width; Fill = fill; Ink = ink; Text = text; Tip = tip;
        }

        public double Width { get; }
        public string Fill { get; }
        public string Ink { get; }
        public string Text { get; }
        public string Tip { get; }
    }
}
