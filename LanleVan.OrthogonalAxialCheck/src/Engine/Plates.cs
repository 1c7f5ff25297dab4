using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.OrthogonalAxialCheck.Engine
{
    /// <summary>One steel plate of a Section Designer section, in mm: its centre, rotation, width and thickness.</summary>
    public sealed class SdPlate
    {
        public SdPlate(double xCenter, double yCenter, double rotationDeg, double width, double thickness)
        { XCenter = xCenter; YCenter = yCenter; RotationDeg = rotationDeg; Width = width; Thickness = thickness; }
        public double XCenter { get; }
        public double YCenter { get; }
        public double RotationDeg { get; }
        public double Width { get; }
        public double Thickness { get; }
    }

    /// <summary>A four-plate box: its plate area in mm² and the wall with the largest flat width to thickness.</summary>
    public sealed class PlateBox
    {
        public PlateBox(bool isBox, string reason, double plateArea, double governingB, double governingT)
        { IsBox = isBox; Reason = reason; PlateArea = plateArea; GoverningB = governingB; GoverningT = governingT; }
        public bool IsBox { get; }
        public string Reason { get; }
        public double PlateArea { get; }
        public double GoverningB { get; }
        public double GoverningT { get; }
    }

    /// <summary>A box with cover plates on its faces; the cover with the largest width to thickness governs.</summary>
    public sealed class StrengthenedBox
    {
        public StrengthenedBox(bool isBox, string reason, PlateBox box, double coverB, double coverT, double plateArea)
        { IsBox = isBox; Reason = reason; Box = box; CoverB = coverB; CoverT = coverT; PlateArea = plateArea; }
        public bool IsBox { get; }
        public string Reason { get; }
        public PlateBox Box { get; }
        public double CoverB { get; }
        public double CoverT { get; }
        public double PlateArea { get; }
    }

    public static class PlateBoxRecognizer
    {
        /// <summary>How far two faces may be apart, in mm, and still touch.</summary>
        public const double ToleranceMm = 1.0;

        private sealed class Rect
        {
            public double X0, X1, Y0, Y1; public bool Horizontal; public SdPlate Plate;
        }

        /// <summary>Four plates closing a box: two horizontal walls and two vertical ones, flush at the outside.</summary>
        public static PlateBox Recognize(List<SdPlate> plates)
        {
            if (plates == null || plates.Count != 4) return Fail("قوطی باید چهار ورق داشته باشد");
            var r = new List<Rect>();
            foreach (var p in plates)
            {
                var one = Of(p);
                if (one == null) return Fail("ورق مایل دارد");
                r.Add(one);
            }
            var h = r.Where(x => x.Horizontal).OrderBy(x => x.Y0).ToList();
            var v = r.Where(x => !x.Horizontal).OrderBy(x => x.X0).ToList();
            if (h.Count != 2 || v.Count != 2) return Fail("دو ورق افقی و دو ورق قائم ندارد");
            double X0 = r.Min(x => x.X0), X1 = r.Max(x => x.X1), Y0 = r.Min(x => x.Y0), Y1 = r.Max(x => x.Y1);
            Rect bottom = h[0], top = h[1], left = v[0], right = v[1];
            bool walls = Near(bottom.Y0, Y0) && Near(top.Y1, Y1) && Near(left.X0, X0) && Near(right.X1, X1);
            bool closed = h.All(x => x.X0 <= left.X1 + ToleranceMm && x.X1 >= right.X0 - ToleranceMm)
                       && v.All(x => x.Y0 <= bottom.Y1 + ToleranceMm && x.Y1 >= top.Y0 - ToleranceMm);
            if (!walls || !closed) return Fail("چهار ورق یک قوطی بسته با دیواره\u200Cهای هم\u200Cبر نمی\u200Cسازند");
            double clearX = right.X0 - left.X1, clearY = top.Y0 - bottom.Y1;
            if (clearX <= 0 || clearY <= 0) return Fail("چهار ورق یک قوطی بسته نمی\u200Cسازند");
            // Each horizontal wall spans between the vertical ones, and each vertical wall between the horizontal ones.
            var walls4 = h.Select(x => (B: clearX, T: x.Plate.Thickness)).Concat(v.Select(x => (B: clearY, T: x.Plate.Thickness)));
            var gov = walls4.OrderByDescending(w => w.B / w.T).First();
            return new PlateBox(true, null, plates.Sum(p => p.Width * p.Thickness), gov.B, gov.T);
        }

        /// <summary>
        /// A four-plate box with one or more cover plates lying on its outer faces.
        /// </summary>
        public static StrengthenedBox RecognizeStrengthened(List<SdPlate> plates)
        {
            if (plates == null || plates.Count <= 4) return new StrengthenedBox(false, "مقطع از چهار ورق یا کمتر ساخته شده و قوطی نیست", null, 0, 0, 0);
            int n = plates.Count;
            for (int a = 0; a < n; a++) for (int b = a + 1; b < n; b++) for (int c = b + 1; c < n; c++) for (int d = c + 1; d < n; d++)
            {
                var four = new List<SdPlate> { plates[a], plates[b], plates[c], plates[d] };
                var box = Recognize(four);
                if (!box.IsBox) continue;
                var frame = four.Select(Of).ToList();
                double X0 = frame.Min(x => x.X0), X1 = frame.Max(x => x.X1), Y0 = frame.Min(x => x.Y0), Y1 = frame.Max(x => x.Y1);
                var covers = plates.Except(four).Select(Of).ToList();
                bool onFaces = covers.All(x => x != null && (x.Horizontal
                    ? (Near(x.Y0, Y1) || Near(x.Y1, Y0)) && x.X0 >= X0 - ToleranceMm && x.X1 <= X1 + ToleranceMm
                    : (Near(x.X0, X1) || Near(x.X1, X0)) && x.Y0 >= Y0 - ToleranceMm && x.Y1 <= Y1 + ToleranceMm));
                if (!onFaces) continue;
                var gov = covers.OrderByDescending(x => x.Plate.Width / x.Plate.Thickness).First().Plate;
                return new StrengthenedBox(true, null, box, gov.Width, gov.Thickness, plates.Sum(p => p.Width * p.Thickness));
            }
            return new StrengthenedBox(false, "ورق\u200Cها یک قوطی با ورق\u200Cهای تقویتی روی وجه\u200Cهای آن نمی\u200Cسازند", null, 0, 0, 0);
        }

        private static PlateBox Fail(string reason) => new PlateBox(false, reason, 0, 0, 0);

        private static bool Near(double a, double b) => Math.Abs(a - b) <= ToleranceMm;

        // A plate at 0° (or 180°) lies along X, at 90° (or 270°) along Y; any other angle is skewed.
        private static Rect Of(SdPlate p)
        {
            double a = p.RotationDeg % 180; if (a < 0) a += 180;
            bool horizontal = a < 0.5 || a > 179.5;
            if (!horizontal && Math.Abs(a - 90) > 0.5) return null;
            double hx = (horizontal ? p.Width : p.Thickness) / 2, hy = (horizontal ? p.Thickness : p.Width) / 2;
            return new Rect { X0 = p.XCenter - hx, X1 = p.XCenter + hx, Y0 = p.YCenter - hy, Y1 = p.YCenter + hy, Horizontal = horizontal, Plate = p };
        }
    }

    public static class BoxSectionCheck
    {
        /// <summary>
        /// True when the section area (m²) matches a box of these walls (m) and this outer corner
        /// radius to within 1 %; <paramref name="rel"/> is the signed deviation of the area from the walls'.
        /// </summary>
        public static bool MatchesWalls(double area, double t3, double t2, double tf, double tw, double radius, ref double rel)
        {
            double walls = 2 * t2 * tf + 2 * (t3 - 2 * tf) * tw;
            // Rounding the corners takes (4 − π)·R² from the outside and gives back (4 − π)·Ri² at the inside.
            double inner = Math.Max(0, radius - (tf + tw) / 2);
            walls -= (4 - Math.PI) * (radius * radius - inner * inner);
            if (walls <= 0) { rel = double.NaN; return false; }
            rel = (area - walls) / walls;
            return Math.Abs(rel) <= 0.01;
        }
    }
}
