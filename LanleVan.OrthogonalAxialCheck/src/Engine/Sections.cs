namespace LanleVan.OrthogonalAxialCheck.Engine
{
    /// <summary>
    /// The shape of a steel column other than an I. <c>Tube</c> is the circular tube (pipe) and
    /// <c>CRound</c> the tube with rounded corners; the harvester's names and the report's names
    /// are the same members.
    /// </summary>
    public enum SteelShape
    {
        I,
        /// <summary>A box with sharp corners: a welded four-plate box or a tube read with no radius.</summary>
        RectTube,
        /// <summary>A rolled hollow section with rounded corners.</summary>
        SquareTube,
        /// <summary>A circular tube.</summary>
        Pipe,
        Tube = Pipe,
        CRound = SquareTube,
    }

    /// <summary>How a concrete column's longitudinal bars are confined.</summary>
    public enum Transverse { Tie, Spiral }

    /// <summary>
    /// A steel column section in N and mm. K and L are the effective-length factor and the
    /// unbraced length about each axis; an I-shape also carries its plates, its moments of
    /// inertia and its torsional data.
    /// </summary>
    public sealed class SteelColumnSection
    {
        /// <summary>An I-shape.</summary>
        public SteelColumnSection(double agMm2, double fyMpa, double r22Mm, double r33Mm, double k22, double k33,
            double l22Mm, double l33Mm, double depthMm, double flangeWidthMm, double flangeThicknessMm,
            double webThicknessMm, double ixMm4, double iyMm4, double jEtabsMm4, double kz, double lzMm,
            double? eOverrideMpa, string catalogueLabel)
        {
            IsI = true; Shape = SteelShape.I;
            AgMm2 = agMm2; FyMpa = fyMpa; R22Mm = r22Mm; R33Mm = r33Mm; K22 = k22; K33 = k33; L22Mm = l22Mm; L33Mm = l33Mm;
            DepthMm = depthMm; FlangeWidthMm = flangeWidthMm; FlangeThicknessMm = flangeThicknessMm; WebThicknessMm = webThicknessMm;
            IxMm4 = ixMm4; IyMm4 = iyMm4; JEtabsMm4 = jEtabsMm4; Kz = kz; LzMm = lzMm;
            EOverrideMpa = eOverrideMpa; CatalogueLabel = catalogueLabel ?? "";
        }

        /// <summary>A tube, a pipe or a plate box, with the governing wall's flat width and thickness.</summary>
        public SteelColumnSection(SteelShape shape, double agMm2, double fyMpa, double r22Mm, double r33Mm, double k22, double k33,
            double l22Mm, double l33Mm, double flatWidthMm, double thicknessMm, double outsideDiameterMm,
            double? eOverrideMpa, double coverWidthMm, double coverThicknessMm)
        {
            Shape = shape;
            AgMm2 = agMm2; FyMpa = fyMpa; R22Mm = r22Mm; R33Mm = r33Mm; K22 = k22; K33 = k33; L22Mm = l22Mm; L33Mm = l33Mm;
            FlatWidthMm = flatWidthMm; ThicknessMm = thicknessMm; OutsideDiameterMm = outsideDiameterMm;
            EOverrideMpa = eOverrideMpa; CoverWidthMm = coverWidthMm; CoverThicknessMm = coverThicknessMm;
            CatalogueLabel = "";
        }

        public bool IsI { get; }
        public SteelShape Shape { get; }
        /// <summary>True when cover plates strengthen the box.</summary>
        public bool HasCover => CoverWidthMm > 0 && CoverThicknessMm > 0;
        public double AgMm2 { get; }
        public double FyMpa { get; }
        public double R22Mm { get; }
        public double R33Mm { get; }
        public double K22 { get; }
        public double K33 { get; }
        public double L22Mm { get; }
        public double L33Mm { get; }
        public double DepthMm { get; }
        public double FlangeWidthMm { get; }
        public double FlangeThicknessMm { get; }
        public double WebThicknessMm { get; }
        public double IxMm4 { get; }
        public double IyMm4 { get; }
        public double JEtabsMm4 { get; }
        public double Kz { get; }
        public double LzMm { get; }
        public double FlatWidthMm { get; }
        public double ThicknessMm { get; }
        public double OutsideDiameterMm { get; }
        public double CoverWidthMm { get; }
        public double CoverThicknessMm { get; }
        public double? EOverrideMpa { get; }
        public string CatalogueLabel { get; }
    }

    /// <summary>A reinforced concrete column section in N and mm.</summary>
    public sealed class ConcreteColumnSection
    {
        public ConcreteColumnSection(double agMm2, double astMm2, double fcMpa, double fyMpa, Transverse transverse)
        { AgMm2 = agMm2; AstMm2 = astMm2; FcMpa = fcMpa; FyMpa = fyMpa; Transverse = transverse; }
        public double AgMm2 { get; }
        public double AstMm2 { get; }
        public double FcMpa { get; }
        public double FyMpa { get; }
        public Transverse Transverse { get; }
    }
}
