// Stands in for ETABS's API (ETABSv1): the JSON model file that cFile.OpenFile reads in place of a model.
//
// The model file: one JSON object (names below; Newtonsoft matches them case-insensitively). Every number is in
// the file's "units"; the model answers in the present units (cSapModel.SetPresentUnits), converted from those.
// Lists not given are empty. Enumeration values are written by their ETABSv1 member name ("Column", "Filled").
//
// {
//   "version": "22.0.0",                  GetVersion: the program version the model answers with
//   "steelCode": "AISC 360-16",           DesignSteel.GetCode: the steel frame design code ("" when not given)
//   "concreteCode": "ACI 318-19",         DesignConcrete.GetCode: the concrete frame design code
//   "units": "kN_m_C",                    an eUnits name: the units of every number in this file
//   "locked": false,                      GetModelIsLocked
//   "analysed": false,                    results (and results tables) answer only when true; RunAnalysis sets it
//   "baseElevation": 0,                   elevation of the storey "Base"
//   "stories": [ { "name": "Story1", "height": 3.2, "isMaster": true, "similarTo": "", "spliceAbove": false,
//                  "spliceHeight": 0 } ],                             bottom storey first; elevations add up the heights
//   "materials": [ { "name": "C25", "type": "Concrete",             an eMatType name (Concrete, Steel, Rebar, ...)
//                    "e": 2.5e7, "u": 0.2, "a": 1e-5, "weight": 24.99,   E, Poisson, thermal coefficient, weight per volume
//                    "fc": 25000, "isLightweight": false,           concrete
//                    "fy": 235000, "fu": 360000, "efy": 0, "efu": 0 } ],   steel and rebar (efy/efu 0 = fy/fu)
//   "frameSections": [ { "name": "IPE300", "type": "I",              an eFramePropType name: I, Box, Pipe, Rectangular,
//                        "material": "S235", "fileName": "",         Circle, SD, General
//                        "t3": 0.3, "t2": 0.15, "tf": 0.0107, "tw": 0.0071,   depth, width, flange and web thickness;
//                        "t2b": 0.15, "tfb": 0.0107, "radius": 0,    I: bottom flange (0 = as top); Box: corner radius
//                        "props": { "area": 0, ... },                GetSectProps: given values win over those worked out
//                                                                    from the dimensions (area, as2, as3, torsion, i22, i33,
//                                                                    s22, s33, z22, z33, r22, r33; SD and General need them)
//                        "shapes": [ { "name": "Plate1", "type": 8 } ], "designType": 1,     SD: its shapes (8 = plate)
//                        "rebar": { "matLong": "A3", "matConfine": "A2", "pattern": 1, "confineType": 1, "cover": 0.04,
//                                   "numberCBars": 0, "numberR3Bars": 4, "numberR2Bars": 4, "rebarSize": "20d",
//                                   "tieSize": "10d", "tieSpacing": 0.15, "number2DirTieBars": 2, "number3DirTieBars": 2,
//                                   "toBeDesigned": false, "cornerRebarSize": "20d", "barArea": 3.14e-4,
//                                   "cornerBarArea": 3.14e-4 } } ],                concrete column reinforcement
//   "areaSections": [ { "name": "Slab150", "kind": "Slab",           "Slab" or "Deck"
//                       "slabType": "Slab", "shellType": "Membrane", "material": "C25", "thickness": 0.15,     slabs
//                       "deckType": "Filled", "slabMaterial": "C25", "deckMaterial": "S235",                  decks
//                       "slabDepth": 0.075, "ribDepth": 0.075, "ribWidthTop": 0.18, "ribWidthBot": 0.12,
//                       "ribSpacing": 0.3, "shearThickness": 0.0009, "unitWeight": 0.1,   deck weight per area
//                       "shearStudDia": 0.019, "shearStudHt": 0.125, "shearStudFu": 400000 } ],
//   "points": [ { "name": "1", "x": 0, "y": 0, "z": 3.2 } ],
//   "frames": [ { "name": "1", "label": "B1", "story": "Story1", "point1": "1", "point2": "2", "section": "IPE300",
//                 "design": "Beam",                                   an eFrameDesignOrientation name
//                 "releasesI": ["M3"], "releasesJ": ["M3"],           released of P, V2, V3, T, M2, M3
//                 "autoOffset": false, "offset1": 0, "offset2": 0, "rigidZone": 0,     end length offsets
//                 "designProcedure": 3 } ],                           0 (or absent): steel 1, concrete 2, otherwise 7
//   "areas": [ { "name": "1", "label": "F1", "story": "Story1", "property": "Slab150", "design": "Floor",
//                "points": ["1", "2", "3", "4"], "localAngle": 0,
//                "loads": [ { "pattern": "SDead", "value": -1.5, "dir": 6, "csys": "Global" } ] } ],  uniform, per area
//   "loadPatterns": [ { "name": "Dead", "type": "Dead", "selfWeight": 1 } ],          an eLoadPatternType name
//   "loadCases": [ { "name": "EX", "type": "LinearStatic",           LinearStatic, ResponseSpectrum, Modal, ...
//                    "loads": [ { "type": "Load", "name": "EX", "sf": 1 } ] },                     static: patterns
//                  { "name": "SpecX", "type": "ResponseSpectrum",
//                    "loads": [ { "name": "U1", "function": "Spec", "sf": 9.81, "csys": "Global", "angle": 0 } ] } ],
//   "combos": [ "Env" ],                                              names of the load combinations
//   "groups": [ { "name": "G1", "points": [], "frames": ["1"], "areas": [] } ],
//   "tables": { "Slab Property Definitions": {                       database tables by key, rows in field order
//                 "fields": ["Name", "OneWayLoad"],
//                 "units": { "Thickness": "length" },                fields whose numbers follow the present units:
//                                                                    length, area, force, moment, stress, weight, mass
//                 "results": false,                                  true: an analysis result, only when analysed
//                 "rows": [ ["Slab150", "Yes"] ] } },
//   "results": {                                                     per case (or combo) name
//     "baseReactions": [ { "case": "EX", "stepType": "", "fx": -500, "fy": 0, "fz": 0, "mx": 0, "my": 0, "mz": 0 } ],
//     "frameForces": [ { "frame": "1", "case": "Dead", "stepType": "", "stations": [0, 2.5, 5],
//                        "p": [..], "v2": [..], "v3": [..], "t": [..], "m2": [..], "m3": [..] } ],  absent arrays are 0
//     "jointDispl": [ { "point": "1", "case": "Dead", "stepType": "", "u1": 0, "u2": 0, "u3": -0.004,
//                       "r1": 0, "r2": 0.001, "r3": 0 } ] }
// }
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ETABSv1
{
    public sealed class ModelFile
    {
        public string Version = "22.0.0";
        public string SteelCode = "", ConcreteCode = "";
        public string Units = "kN_m_C";
        public bool Locked;
        public bool Analysed;
        public double BaseElevation;
        public List<StoryData> Stories = new List<StoryData>();
        public List<MaterialData> Materials = new List<MaterialData>();
        public List<FrameSectionData> FrameSections = new List<FrameSectionData>();
        public List<AreaSectionData> AreaSections = new List<AreaSectionData>();
        public List<PointData> Points = new List<PointData>();
        public List<FrameData> Frames = new List<FrameData>();
        public List<AreaData> Areas = new List<AreaData>();
        public List<LoadPatternData> LoadPatterns = new List<LoadPatternData>();
        public List<LoadCaseData> LoadCases = new List<LoadCaseData>();
        public List<string> Combos = new List<string>();
        public List<GroupData> Groups = new List<GroupData>();
        public Dictionary<string, TableData> Tables = new Dictionary<string, TableData>();
        public ResultsData Results = new ResultsData();
    }

    public sealed class StoryData
    {
        public string Name = "";
        public double Height;
        public bool IsMaster = true;
        public string SimilarTo = "";
        public bool SpliceAbove;
        public double SpliceHeight;
    }

    public sealed class MaterialData
    {
        public string Name = "", Type = "";
        public double E, U, A, Weight, Fc, Fy, Fu, Efy, Efu;
        public bool IsLightweight;
    }

    public sealed class FrameSectionData
    {
        public string Name = "", Type = "", Material = "", FileName = "";
        public double T3, T2, Tf, Tw, T2b, Tfb, Radius;
        public Dictionary<string, double> Props = new Dictionary<string, double>();
        public List<SdShapeData> Shapes = new List<SdShapeData>();
        public int DesignType;
        public RebarColumnData Rebar;
    }

    public sealed class SdShapeData
    {
        public string Name = "";
        public int Type;
    }

    public sealed class RebarColumnData
    {
        public string MatLong = "", MatConfine = "", RebarSize = "", TieSize = "", CornerRebarSize = "";
        public int Pattern, ConfineType, NumberCBars, NumberR3Bars, NumberR2Bars, Number2DirTieBars, Number3DirTieBars;
        public double Cover, TieSpacing, BarArea, CornerBarArea;
        public bool ToBeDesigned;
    }

    public sealed class AreaSectionData
    {
        public string Name = "", Kind = "Slab";
        public string SlabType = "Slab", ShellType = "Membrane", Material = "";
        public double Thickness;
        public string DeckType = "Filled", SlabMaterial = "", DeckMaterial = "";
        public double SlabDepth, RibDepth, RibWidthTop, RibWidthBot, RibSpacing, ShearThickness, UnitWeight,
            ShearStudDia, ShearStudHt, ShearStudFu;
    }

    public sealed class PointData
    {
        public string Name = "";
        public double X, Y, Z;
    }

    public sealed class FrameData
    {
        public string Name = "", Label = "", Story = "", Point1 = "", Point2 = "", Section = "", Design = "Other";
        public List<string> ReleasesI = new List<string>(), ReleasesJ = new List<string>();
        public bool AutoOffset;
        public double Offset1, Offset2, RigidZone;
        public int DesignProcedure;
    }

    public sealed class AreaData
    {
        public string Name = "", Label = "", Story = "", Property = "", Design = "Other";
        public List<string> Points = new List<string>();
        public double LocalAngle;
        public List<AreaLoadData> Loads = new List<AreaLoadData>();
    }

    public sealed class AreaLoadData
    {
        public string Pattern = "", CSys = "Global";
        public int Dir = 6;
        public double Value;
    }

    public sealed class LoadPatternData
    {
        public string Name = "", Type = "Other";
        public double SelfWeight;
    }

    public sealed class LoadCaseData
    {
        public string Name = "", Type = "LinearStatic";
        public List<CaseLoadData> Loads = new List<CaseLoadData>();
    }

    public sealed class CaseLoadData
    {
        public string Type = "Load", Name = "", Function = "", CSys = "Global";
        public double Sf = 1, Angle;
    }

    public sealed class GroupData
    {
        public string Name = "";
        public List<string> Points = new List<string>(), Frames = new List<string>(), Areas = new List<string>();
    }

    public sealed class TableData
    {
        public List<string> Fields = new List<string>();
        public Dictionary<string, string> Units = new Dictionary<string, string>();
        public bool Results;
        public List<List<JValue>> Rows = new List<List<JValue>>();
    }

    public sealed class ResultsData
    {
        public List<BaseReactionData> BaseReactions = new List<BaseReactionData>();
        public List<FrameForceData> FrameForces = new List<FrameForceData>();
        public List<JointDisplData> JointDispl = new List<JointDisplData>();
    }

    public sealed class BaseReactionData
    {
        public string Case = "", StepType = "";
        public double Fx, Fy, Fz, Mx, My, Mz;
    }

    public sealed class FrameForceData
    {
        public string Frame = "", Case = "", StepType = "";
        public double[] Stations = new double[0], P, V2, V3, T, M2, M3;
    }

    public sealed class JointDisplData
    {
        public string Point = "", Case = "", StepType = "";
        public double U1, U2, U3, R1, R2, R3;
    }
}
