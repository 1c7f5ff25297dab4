// Stands in for ETABS's API (ETABSv1): the area, frame and material properties of the model file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ETABSv1
{
    sealed class PropAreaOf : cPropArea
    {
        readonly SapModelFile m;
        internal PropAreaOf(SapModelFile m) { this.m = m; }

        AreaSectionData Of(string name, string kind)
        {
            var s = SapModelFile.Find(m.Data.AreaSections, x => x.Name, name);
            return s != null && SapModelFile.Same(s.Kind, kind) ? s : null;
        }

        AreaSectionData Deck(string name, eDeckType type) =>
            Of(name, "Deck") is AreaSectionData d && SapModelFile.TryEnum(d.DeckType, out eDeckType t) && t == type ? d : null;

        public int GetDeck(string Name, ref eDeckType DeckType, ref eShellType ShellType, ref string MatProp, ref double Thickness,
            ref int color, ref string notes, ref string GUID)
        {
            var d = Of(Name, "Deck");
            if (d == null || !SapModelFile.TryEnum(d.DeckType, out eDeckType t) || !SapModelFile.TryEnum(d.ShellType, out eShellType sh)) return 1;
            DeckType = t; ShellType = sh; MatProp = d.SlabMaterial; Thickness = m.L(d.SlabDepth);
            // This stub always gives 0 for the display color and empty strings for notes and GUID,
            // and so does every getter in this file that has these arguments. ETABS returns the
            // values stored with the property.
            color = 0; notes = ""; GUID = "";
            return 0;
        }

        public int GetDeck_1(string Name, ref eDeckType DeckType, ref string SlabMaterial, ref string DeckMaterial,
            ref double SlabDepth, ref double RibDepth, ref double RibWidthTop, ref double RibWidthBot, ref double RibSpacing,
            ref double ShearThickness, ref double UnitWeight, ref double ShearStudDia, ref double ShearStudHt, ref double ShearStudFu,
            ref int color, ref string notes, ref string GUID)
        {
            var d = Of(Name, "Deck");
            if (d == null || !SapModelFile.TryEnum(d.DeckType, out eDeckType t)) return 1;
            DeckType = t; SlabMaterial = d.SlabMaterial; DeckMaterial = d.DeckMaterial;
            SlabDepth = m.L(d.SlabDepth); RibDepth = m.L(d.RibDepth); RibWidthTop = m.L(d.RibWidthTop); RibWidthBot = m.L(d.RibWidthBot);
            RibSpacing = m.L(d.RibSpacing); ShearThickness = m.L(d.ShearThickness); UnitWeight = m.Q(d.UnitWeight, 1, -2);
            ShearStudDia = m.L(d.ShearStudDia); ShearStudHt = m.L(d.ShearStudHt); ShearStudFu = m.Q(d.ShearStudFu, 1, -2);
            color = 0; notes = ""; GUID = "";
            return 0;
        }

        public int GetDeckFilled(string Name, ref double SlabDepth, ref double RibDepth, ref double RibWidthTop, ref double RibWidthBot,
            ref double RibSpacing, ref double ShearThickness, ref double UnitWeight, ref double ShearStudDia, ref double ShearStudHt,
            ref double ShearStudFu)
        {
            var d = Deck(Name, eDeckType.Filled);
            if (d == null) return 1;
            SlabDepth = m.L(d.SlabDepth); RibDepth = m.L(d.RibDepth); RibWidthTop = m.L(d.RibWidthTop); RibWidthBot = m.L(d.RibWidthBot);
            RibSpacing = m.L(d.RibSpacing); ShearThickness = m.L(d.ShearThickness); UnitWeight = m.Q(d.UnitWeight, 1, -2);
            ShearStudDia = m.L(d.ShearStudDia); ShearStudHt = m.L(d.ShearStudHt); ShearStudFu = m.Q(d.ShearStudFu, 1, -2);
            return 0;
        }

        public int GetDeckUnfilled(string Name, ref double RibDepth, ref double RibWidthTop, ref double RibWidthBot, ref double RibSpacing,
            ref double ShearThickness, ref double UnitWeight)
        {
            var d = Deck(Name, eDeckType.Unfilled);
            if (d == null) return 1;
            RibDepth = m.L(d.RibDepth); RibWidthTop = m.L(d.RibWidthTop); RibWidthBot = m.L(d.RibWidthBot);
            RibSpacing = m.L(d.RibSpacing); ShearThickness = m.L(d.ShearThickness); UnitWeight = m.Q(d.UnitWeight, 1, -2);
            return 0;
        }

        public int GetDeckSolidSlab(string Name, ref double SlabDepth, ref double ShearStudDia, ref double ShearStudHt, ref double ShearStudFu)
        {
            var d = Deck(Name, eDeckType.SolidSlab);
            if (d == null) return 1;
            SlabDepth = m.L(d.SlabDepth);
            ShearStudDia = m.L(d.ShearStudDia); ShearStudHt = m.L(d.ShearStudHt); ShearStudFu = m.Q(d.ShearStudFu, 1, -2);
            return 0;
        }

        public int GetSlab(string Name, ref eSlabType SlabType, ref eShellType ShellType, ref string MatProp, ref double Thickness,
            ref int color, ref string notes, ref string GUID)
        {
            var s = Of(Name, "Slab");
            if (s == null || !SapModelFile.TryEnum(s.SlabType, out eSlabType st) || !SapModelFile.TryEnum(s.ShellType, out eShellType sh)) return 1;
            SlabType = st; ShellType = sh; MatProp = s.Material; Thickness = m.L(s.Thickness);
            color = 0; notes = ""; GUID = "";
            return 0;
        }
    }

    sealed class PropFrameOf : cPropFrame
    {
        readonly SapModelFile m;
        internal PropFrameOf(SapModelFile m) { this.m = m; }

        FrameSectionData Of(string name, eFramePropType? type = null)
        {
            var s = SapModelFile.Find(m.Data.FrameSections, x => x.Name, name);
            if (s == null || !SapModelFile.TryEnum(s.Type, out eFramePropType t)) return null;
            return type == null || t == type ? s : null;
        }

        public int GetTypeOAPI(string Name, ref eFramePropType PropType)
        {
            var s = Of(Name);
            if (s == null) return 1;
            SapModelFile.TryEnum(s.Type, out PropType);
            return 0;
        }

        /// <summary>Worked out from the dimensions of I, Box, Pipe, Rectangular and Circle; the file's "props" win.</summary>
        public int GetSectProps(string Name, ref double Area, ref double As2, ref double As3, ref double Torsion, ref double I22,
            ref double I33, ref double S22, ref double S33, ref double Z22, ref double Z33, ref double R22, ref double R33)
        {
            var s = Of(Name);
            if (s == null) return 1;
            SapModelFile.TryEnum(s.Type, out eFramePropType type);
            var p = Worked(s, type);
            foreach (var kv in s.Props) p[kv.Key] = kv.Value;
            double Get(string key) => p.TryGetValue(key, out double v) ? v : 0.0;
            double a = Get("area"), i22 = Get("i22"), i33 = Get("i33");
            if (!p.ContainsKey("r22") && a > 0) p["r22"] = Math.Sqrt(i22 / a);
            if (!p.ContainsKey("r33") && a > 0) p["r33"] = Math.Sqrt(i33 / a);
            Area = m.Q(a, 0, 2); As2 = m.Q(Get("as2"), 0, 2); As3 = m.Q(Get("as3"), 0, 2); Torsion = m.Q(Get("torsion"), 0, 4);
            I22 = m.Q(i22, 0, 4); I33 = m.Q(i33, 0, 4); S22 = m.Q(Get("s22"), 0, 3); S33 = m.Q(Get("s33"), 0, 3);
            Z22 = m.Q(Get("z22"), 0, 3); Z33 = m.Q(Get("z33"), 0, 3); R22 = m.L(Get("r22")); R33 = m.L(Get("r33"));
            return 0;
        }

        /// <summary>Section properties from the dimensions, in the file's units.</summary>
        static Dictionary<string, double> Worked(FrameSectionData s, eFramePropType type)
        {
            var p = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            double h = s.T3, b = s.T2, tf = s.Tf, tw = s.Tw;
            switch (type)
            {
                case eFramePropType.I:
                {
                    double bb = s.T2b > 0 ? s.T2b : b, tfb = s.Tfb > 0 ? s.Tfb : tf, hw = h - tf - tfb;
                    double aT = b * tf, aB = bb * tfb, aW = tw * hw, a = aT + aB + aW;
                    double yc = (aT * (h - tf / 2) + aB * tfb / 2 + aW * (tfb + hw / 2)) / a;
                    double i33 = b * tf * tf * tf / 12 + aT * Math.Pow(h - tf / 2 - yc, 2) + bb * tfb * tfb * tfb / 12 + aB * Math.Pow(tfb / 2 - yc, 2)
                        + tw * hw * hw * hw / 12 + aW * Math.Pow(tfb + hw / 2 - yc, 2);
                    double i22 = tf * b * b * b / 12 + tfb * bb * bb * bb / 12 + hw * tw * tw * tw / 12;
                    p["area"] = a; p["i33"] = i33; p["i22"] = i22;
                    p["as2"] = h * tw; p["as3"] = 5.0 / 6.0 * (aT + aB);
                    p["torsion"] = (b * tf * tf * tf + bb * tfb * tfb * tfb + hw * tw * tw * tw) / 3;
                    p["s33"] = i33 / Math.Max(yc, h - yc); p["s22"] = i22 / (Math.Max(b, bb) / 2);
                    p["z33"] = (aT + aB) / 2 * (h - (tf + tfb) / 2) + tw * hw * hw / 4;
                    p["z22"] = (tf * b * b + tfb * bb * bb + hw * tw * tw) / 4;
                    break;
                }
                case eFramePropType.Box:
                {
                    double hi = h - 2 * tf, bi = b - 2 * tw, r = s.Radius, ri = Math.Max(0, r - (tf + tw) / 2);
                    double i33 = (b * h * h * h - bi * hi * hi * hi) / 12, i22 = (h * b * b * b - hi * bi * bi * bi) / 12;
                    p["area"] = b * h - bi * hi - (4 - Math.PI) * (r * r - ri * ri);
                    p["i33"] = i33; p["i22"] = i22; p["as2"] = 2 * h * tw; p["as3"] = 2 * b * tf;
                    p["torsion"] = 2 * tf * tw * Math.Pow(b - tw, 2) * Math.Pow(h - tf, 2) / (b * tw + h * tf - tw * tw - tf * tf);
                    p["s33"] = i33 / (h / 2); p["s22"] = i22 / (b / 2);
                    p["z33"] = (b * h * h - bi * hi * hi) / 4; p["z22"] = (h * b * b - hi * bi * bi) / 4;
                    break;
                }
                case eFramePropType.Pipe:
                {
                    double d = h - 2 * tw, i = Math.PI / 64 * (h * h * h * h - d * d * d * d), a = Math.PI / 4 * (h * h - d * d);
                    p["area"] = a; p["i33"] = p["i22"] = i; p["as2"] = p["as3"] = a / 2; p["torsion"] = 2 * i;
                    p["s33"] = p["s22"] = i / (h / 2); p["z33"] = p["z22"] = (h * h * h - d * d * d) / 6;
                    break;
                }
                case eFramePropType.Rectangular:
                {
                    double lo = Math.Min(h, b), hi = Math.Max(h, b);
                    p["area"] = b * h; p["i33"] = b * h * h * h / 12; p["i22"] = h * b * b * b / 12;
                    p["as2"] = p["as3"] = 5.0 / 6.0 * b * h;
                    p["torsion"] = hi * lo * lo * lo * (1.0 / 3 - 0.21 * lo / hi * (1 - Math.Pow(lo / hi, 4) / 12));
                    p["s33"] = b * h * h / 6; p["s22"] = h * b * b / 6; p["z33"] = b * h * h / 4; p["z22"] = h * b * b / 4;
                    break;
                }
                case eFramePropType.Circle:
                {
                    double a = Math.PI * h * h / 4, i = Math.PI * Math.Pow(h, 4) / 64;
                    p["area"] = a; p["i33"] = p["i22"] = i; p["as2"] = p["as3"] = 0.9 * a; p["torsion"] = 2 * i;
                    p["s33"] = p["s22"] = i / (h / 2); p["z33"] = p["z22"] = h * h * h / 6;
                    break;
                }
            }
            return p;
        }

        public int GetISection(string Name, ref string FileName, ref string MatProp, ref double T3, ref double T2, ref double Tf,
            ref double Tw, ref double T2b, ref double Tfb, ref int Color, ref string Notes, ref string GUID)
        {
            var s = Of(Name, eFramePropType.I);
            if (s == null) return 1;
            FileName = s.FileName; MatProp = s.Material; T3 = m.L(s.T3); T2 = m.L(s.T2); Tf = m.L(s.Tf); Tw = m.L(s.Tw);
            T2b = m.L(s.T2b > 0 ? s.T2b : s.T2); Tfb = m.L(s.Tfb > 0 ? s.Tfb : s.Tf);
            Color = 0; Notes = ""; GUID = "";
            return 0;
        }

        public int GetPipe(string Name, ref string FileName, ref string MatProp, ref double T3, ref double TW, ref int Color,
            ref string Notes, ref string GUID)
        {
            var s = Of(Name, eFramePropType.Pipe);
            if (s == null) return 1;
            FileName = s.FileName; MatProp = s.Material; T3 = m.L(s.T3); TW = m.L(s.Tw);
            Color = 0; Notes = ""; GUID = "";
            return 0;
        }

        public int GetTube(string Name, ref string FileName, ref string MatProp, ref double T3, ref double T2, ref double Tf,
            ref double Tw, ref int Color, ref string Notes, ref string GUID)
        {
            double radius = 0;
            return GetTube_1(Name, ref FileName, ref MatProp, ref T3, ref T2, ref Tf, ref Tw, ref radius, ref Color, ref Notes, ref GUID);
        }

        public int GetTube_1(string Name, ref string FileName, ref string MatProp, ref double T3, ref double T2, ref double Tf,
            ref double Tw, ref double Radius, ref int Color, ref string Notes, ref string GUID)
        {
            var s = Of(Name, eFramePropType.Box);
            if (s == null) return 1;
            FileName = s.FileName; MatProp = s.Material; T3 = m.L(s.T3); T2 = m.L(s.T2); Tf = m.L(s.Tf); Tw = m.L(s.Tw);
            Radius = m.L(s.Radius);
            Color = 0; Notes = ""; GUID = "";
            return 0;
        }

        public int GetSDSection(string Name, ref string MatProp, ref int NumberItems, ref string[] ShapeName, ref int[] MyType,
            ref int DesignType, ref int Color, ref string Notes, ref string GUID)
        {
            var s = Of(Name, eFramePropType.SD);
            if (s == null) return 1;
            MatProp = s.Material; NumberItems = s.Shapes.Count;
            ShapeName = s.Shapes.Select(x => x.Name).ToArray(); MyType = s.Shapes.Select(x => x.Type).ToArray();
            DesignType = s.DesignType;
            Color = 0; Notes = ""; GUID = "";
            return 0;
        }

        public int GetCircle(string Name, ref string FileName, ref string MatProp, ref double T3, ref int Color, ref string Notes,
            ref string GUID)
        {
            var s = Of(Name, eFramePropType.Circle);
            if (s == null) return 1;
            FileName = s.FileName; MatProp = s.Material; T3 = m.L(s.T3);
            Color = 0; Notes = ""; GUID = "";
            return 0;
        }

        public int GetRectangle(string Name, ref string FileName, ref string MatProp, ref double T3, ref double T2, ref int Color,
            ref string Notes, ref string GUID)
        {
            var s = Of(Name, eFramePropType.Rectangular);
            if (s == null) return 1;
            FileName = s.FileName; MatProp = s.Material; T3 = m.L(s.T3); T2 = m.L(s.T2);
            Color = 0; Notes = ""; GUID = "";
            return 0;
        }

        public int GetRebarColumn_1(string Name, ref string MatPropLong, ref string MatPropConfine, ref int Pattern, ref int ConfineType,
            ref double Cover, ref int NumberCBars, ref int NumberR3Bars, ref int NumberR2Bars, ref string RebarSize,
            ref string TieSize, ref double TieSpacingLongit, ref int Number2DirTieBars, ref int Number3DirTieBars,
            ref bool ToBeDesigned, ref string CornerRebarSize, ref double RebarArea, ref double CornerRebarArea)
        {
            var r = (Of(Name, eFramePropType.Rectangular) ?? Of(Name, eFramePropType.Circle))?.Rebar;
            if (r == null) return 1;
            MatPropLong = r.MatLong; MatPropConfine = r.MatConfine; Pattern = r.Pattern; ConfineType = r.ConfineType;
            Cover = m.L(r.Cover); NumberCBars = r.NumberCBars; NumberR3Bars = r.NumberR3Bars; NumberR2Bars = r.NumberR2Bars;
            RebarSize = r.RebarSize; TieSize = r.TieSize; TieSpacingLongit = m.L(r.TieSpacing);
            Number2DirTieBars = r.Number2DirTieBars; Number3DirTieBars = r.Number3DirTieBars; ToBeDesigned = r.ToBeDesigned;
            CornerRebarSize = r.CornerRebarSize; RebarArea = m.Q(r.BarArea, 0, 2); CornerRebarArea = m.Q(r.CornerBarArea, 0, 2);
            return 0;
        }
    }

    /// <summary>Answers the fields the project reads; the other ref arguments are left as passed.</summary>
    sealed class PropMaterialOf : cPropMaterial
    {
        readonly SapModelFile m;
        internal PropMaterialOf(SapModelFile m) { this.m = m; }

        MaterialData Of(string name, eMatType? type = null)
        {
            var d = SapModelFile.Find(m.Data.Materials, x => x.Name, name);
            if (d == null || !SapModelFile.TryEnum(d.Type, out eMatType t)) return null;
            return type == null || t == type ? d : null;
        }

        public int GetTypeOAPI(string Name, ref eMatType MatType, ref int SymType)
        {
            var d = Of(Name);
            if (d == null) return 1;
            SapModelFile.TryEnum(d.Type, out MatType);
            // SymType is always 0 (isotropic) in this stub. ETABS reports the material's own
            // symmetry type, which can also be orthotropic, anisotropic or uniaxial.
            SymType = 0;
            return 0;
        }

        /// <summary>
        /// Temp is ignored by this stub and by every other getter of this class. ETABS uses it to
        /// choose the property values at that temperature when a material has temperature-dependent
        /// properties.
        /// </summary>
        public int GetOConcrete_1(string Name, ref double Fc, ref bool IsLightweight, ref double FcsFactor, ref int SSType,
            ref int SSHysType, ref double StrainAtFc, ref double StrainUltimate, ref double FinalSlope, ref double FrictionAngle,
            ref double DilatationalAngle, double Temp = 0)
        {
            var d = Of(Name, eMatType.Concrete);
            if (d == null) return 1;
            Fc = m.Q(d.Fc, 1, -2); IsLightweight = d.IsLightweight;
            return 0;
        }

        public int GetOSteel_1(string Name, ref double Fy, ref double Fu, ref double EFy, ref double EFu, ref int SSType,
            ref int SSHysType, ref double StrainAtHardening, ref double StrainAtMaxStress, ref double StrainAtRupture,
            ref double FinalSlope, double Temp = 0)
        {
            var d = Of(Name, eMatType.Steel);
            if (d == null) return 1;
            Yield(d, ref Fy, ref Fu, ref EFy, ref EFu);
            return 0;
        }

        public int GetORebar_1(string Name, ref double Fy, ref double Fu, ref double EFy, ref double EFu, ref int SSType,
            ref int SSHysType, ref double StrainAtHardening, ref double StrainUltimate, ref double FinalSlope,
            ref bool UseCaltransSSDefaults, double Temp = 0)
        {
            var d = Of(Name, eMatType.Rebar);
            if (d == null) return 1;
            Yield(d, ref Fy, ref Fu, ref EFy, ref EFu);
            return 0;
        }

        void Yield(MaterialData d, ref double Fy, ref double Fu, ref double EFy, ref double EFu)
        {
            Fy = m.Q(d.Fy, 1, -2); Fu = m.Q(d.Fu, 1, -2);
            EFy = m.Q(d.Efy > 0 ? d.Efy : d.Fy, 1, -2); EFu = m.Q(d.Efu > 0 ? d.Efu : d.Fu, 1, -2);
        }

        /// <summary>Weight per volume, and mass per volume as that weight over g.</summary>
        public int GetWeightAndMass(string Name, ref double W, ref double M, double Temp = 0)
        {
            var d = Of(Name);
            if (d == null) return 1;
            W = m.Q(d.Weight, 1, -3);
            M = W / m.G;
            return 0;
        }

        public int GetMPIsotropic(string Name, ref double E, ref double U, ref double A, ref double G, double Temp = 0)
        {
            var d = Of(Name);
            if (d == null) return 1;
            E = m.Q(d.E, 1, -2); U = d.U; A = d.A; G = E / (2 * (1 + U));
            return 0;
        }
    }
}
