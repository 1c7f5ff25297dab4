// Stands in for ETABS's API (ETABSv1): the interfaces the project calls, in the API's call shapes. All int returns: 0 = done.
namespace ETABSv1
{
    public interface cPluginCallback
    {
        void Finish(int iVal);
    }

    public interface cPluginContract
    {
        int Info(ref string Text);
        void Main(ref cSapModel SapModel, ref cPluginCallback ISapPlugin);
    }

    /// <summary>
    /// The ETABS API's cSapModel has many more members than this stub, such as InitializeNewModel
    /// and the selection and view objects; only these are declared here.
    /// </summary>
    public interface cSapModel
    {
        cFile File { get; }
        cStory Story { get; }
        cAnalyze Analyze { get; }
        cDatabaseTables DatabaseTables { get; }
        cPropArea PropArea { get; }
        cPropFrame PropFrame { get; }
        cPropMaterial PropMaterial { get; }
        cAreaObj AreaObj { get; }
        cFrameObj FrameObj { get; }
        cPointObj PointObj { get; }
        cLoadPatterns LoadPatterns { get; }
        cLoadCases LoadCases { get; }
        cCombo RespCombo { get; }
        cAnalysisResults Results { get; }
        cGroup GroupDef { get; }
        cDesignSteel DesignSteel { get; }
        cDesignConcrete DesignConcrete { get; }

        string GetModelFilename(bool IncludePath = true);
        int GetVersion(ref string Version, ref double MyVersionNumber);
        eUnits GetPresentUnits();
        int SetPresentUnits(eUnits Units);
        bool GetModelIsLocked();
        int SetModelIsLocked(bool Lockit = true);
    }

    public interface cDesignSteel
    {
        int GetCode(ref string CodeName);
    }

    public interface cDesignConcrete
    {
        int GetCode(ref string CodeName);
    }

    /// <summary>
    /// The real cFile also offers saving and new-model calls; this stub declares only OpenFile.
    /// </summary>
    public interface cFile
    {
        int OpenFile(string FileName);
    }

    public interface cStory
    {
        int GetNameList(ref int NumberNames, ref string[] MyName);
        int GetStories(ref int NumberStories, ref string[] StoryNames, ref double[] StoryElevations, ref double[] StoryHeights,
            ref bool[] IsMasterStory, ref string[] SimilarToStory, ref bool[] SpliceAbove, ref double[] SpliceHeight);
    }

    /// <summary>
    /// The real cAnalyze also declares calls such as CreateAnalysisModel and SetRunCaseFlag, which
    /// this stub leaves out.
    /// </summary>
    public interface cAnalyze
    {
        int RunAnalysis();
        int GetCaseStatus(ref int NumberItems, ref string[] CaseName, ref int[] Status);
    }

    /// <summary>
    /// The real interface also has calls such as GetAvailableTables and GetAllFieldsInTable; only
    /// the two table reads are declared here.
    /// </summary>
    public interface cDatabaseTables
    {
        int GetTableForEditingArray(string TableKey, string GroupName, ref int TableVersion, ref string[] FieldsKeysIncluded,
            ref int NumberRecords, ref string[] TableData);
        int GetTableForDisplayArray(string TableKey, ref string[] FieldKeyList, string GroupName, ref int TableVersion,
            ref string[] FieldsKeysIncluded, ref int NumberRecords, ref string[] TableData);
    }

    public interface cPropArea
    {
        int GetDeck(string Name, ref eDeckType DeckType, ref eShellType ShellType, ref string MatProp, ref double Thickness,
            ref int color, ref string notes, ref string GUID);
        int GetDeck_1(string Name, ref eDeckType DeckType, ref string SlabMaterial, ref string DeckMaterial,
            ref double SlabDepth, ref double RibDepth, ref double RibWidthTop, ref double RibWidthBot, ref double RibSpacing,
            ref double ShearThickness, ref double UnitWeight, ref double ShearStudDia, ref double ShearStudHt, ref double ShearStudFu,
            ref int color, ref string notes, ref string GUID);
        int GetDeckFilled(string Name, ref double SlabDepth, ref double RibDepth, ref double RibWidthTop, ref double RibWidthBot,
            ref double RibSpacing, ref double ShearThickness, ref double UnitWeight, ref double ShearStudDia, ref double ShearStudHt,
            ref double ShearStudFu);
        int GetDeckUnfilled(string Name, ref double RibDepth, ref double RibWidthTop, ref double RibWidthBot, ref double RibSpacing,
            ref double ShearThickness, ref double UnitWeight);
        int GetDeckSolidSlab(string Name, ref double SlabDepth, ref double ShearStudDia, ref double ShearStudHt, ref double ShearStudFu);
        int GetSlab(string Name, ref eSlabType SlabType, ref eShellType ShellType, ref string MatProp, ref double Thickness,
            ref int color, ref string notes, ref string GUID);
    }

    public interface cPropFrame
    {
        int GetTypeOAPI(string Name, ref eFramePropType PropType);
        int GetSectProps(string Name, ref double Area, ref double As2, ref double As3, ref double Torsion, ref double I22,
            ref double I33, ref double S22, ref double S33, ref double Z22, ref double Z33, ref double R22, ref double R33);
        int GetISection(string Name, ref string FileName, ref string MatProp, ref double T3, ref double T2, ref double Tf,
            ref double Tw, ref double T2b, ref double Tfb, ref int Color, ref string Notes, ref string GUID);
        int GetPipe(string Name, ref string FileName, ref string MatProp, ref double T3, ref double TW, ref int Color,
            ref string Notes, ref string GUID);
        int GetTube(string Name, ref string FileName, ref string MatProp, ref double T3, ref double T2, ref double Tf,
            ref double Tw, ref int Color, ref string Notes, ref string GUID);
        int GetTube_1(string Name, ref string FileName, ref string MatProp, ref double T3, ref double T2, ref double Tf,
            ref double Tw, ref double Radius, ref int Color, ref string Notes, ref string GUID);
        int GetSDSection(string Name, ref string MatProp, ref int NumberItems, ref string[] ShapeName, ref int[] MyType,
            ref int DesignType, ref int Color, ref string Notes, ref string GUID);
        int GetCircle(string Name, ref string FileName, ref string MatProp, ref double T3, ref int Color, ref string Notes,
            ref string GUID);
        int GetRectangle(string Name, ref string FileName, ref string MatProp, ref double T3, ref double T2, ref int Color,
            ref string Notes, ref string GUID);
        int GetRebarColumn_1(string Name, ref string MatPropLong, ref string MatPropConfine, ref int Pattern, ref int ConfineType,
            ref double Cover, ref int NumberCBars, ref int NumberR3Bars, ref int NumberR2Bars, ref string RebarSize,
            ref string TieSize, ref double TieSpacingLongit, ref int Number2DirTieBars, ref int Number3DirTieBars,
            ref bool ToBeDesigned, ref string CornerRebarSize, ref double RebarArea, ref double CornerRebarArea);
    }

    public interface cPropMaterial
    {
        int GetTypeOAPI(string Name, ref eMatType MatType, ref int SymType);
        int GetOConcrete_1(string Name, ref double Fc, ref bool IsLightweight, ref double FcsFactor, ref int SSType,
            ref int SSHysType, ref double StrainAtFc, ref double StrainUltimate, ref double FinalSlope, ref double FrictionAngle,
            ref double DilatationalAngle, double Temp = 0);
        int GetOSteel_1(string Name, ref double Fy, ref double Fu, ref double EFy, ref double EFu, ref int SSType,
            ref int SSHysType, ref double StrainAtHardening, ref double StrainAtMaxStress, ref double StrainAtRupture,
            ref double FinalSlope, double Temp = 0);
        int GetORebar_1(string Name, ref double Fy, ref double Fu, ref double EFy, ref double EFu, ref int SSType,
            ref int SSHysType, ref double StrainAtHardening, ref double StrainUltimate, ref double FinalSlope,
            ref bool UseCaltransSSDefaults, double Temp = 0);
        int GetWeightAndMass(string Name, ref double W, ref double M, double Temp = 0);
        int GetMPIsotropic(string Name, ref double E, ref double U, ref double A, ref double G, double Temp = 0);
    }

    public interface cAreaObj
    {
        int GetNameList(ref int NumberNames, ref string[] MyName);
        int GetDesignOrientation(string Name, ref eAreaDesignOrientation DesignOrientation);
        int GetLabelFromName(string Name, ref string Label, ref string Story);
        int GetProperty(string Name, ref string PropName);
        int GetLocalAxes(string Name, ref double Ang, ref bool Advanced);
        int GetPoints(string Name, ref int NumberPoints, ref string[] Point);
        int GetLoadUniform(string Name, ref int NumberItems, ref string[] AreaName, ref string[] LoadPat, ref string[] CSys,
            ref int[] Dir, ref double[] Value, eItemType ItemType = eItemType.Objects);
    }

    public interface cFrameObj
    {
        int GetNameList(ref int NumberNames, ref string[] MyName);
        int GetNameListOnStory(string StoryName, ref int NumberNames, ref string[] MyName);
        int GetDesignOrientation(string Name, ref eFrameDesignOrientation DesignOrientation);
        int GetLabelFromName(string Name, ref string Label, ref string Story);
        int GetPoints(string Name, ref string Point1, ref string Point2);
        int GetSection(string Name, ref string PropName, ref string SAuto);
        int GetReleases(string Name, ref bool[] II, ref bool[] JJ, ref double[] StartValue, ref double[] EndValue);
        int GetEndLengthOffset(string Name, ref bool AutoOffset, ref double Length1, ref double Length2, ref double RZ);
        int GetDesignProcedure(string Name, ref int MyType);
        int SetGroupAssign(string Name, string GroupName, bool Remove = false, eItemType ItemType = eItemType.Objects);
    }

    public interface cPointObj
    {
        int GetCoordCartesian(string Name, ref double X, ref double Y, ref double Z, string CSys = "Global");
        int GetConnectivity(string Name, ref int NumberItems, ref int[] ObjectType, ref string[] ObjectName, ref int[] PointNumber);
    }

    public interface cLoadPatterns
    {
        int GetNameList(ref int NumberNames, ref string[] MyName);
        int GetLoadType(string Name, ref eLoadPatternType MyType);
        int GetSelfWTMultiplier(string Name, ref double SelfWTMultiplier);
    }

    public interface cLoadCases
    {
        cCaseStaticLinear StaticLinear { get; }
        cCaseResponseSpectrum ResponseSpectrum { get; }
        int GetNameList(ref int NumberNames, ref string[] MyName, eLoadCaseType CaseType = 0);
    }

    public interface cCaseStaticLinear
    {
        int GetLoads(string Name, ref int NumberLoads, ref string[] LoadType, ref string[] LoadName, ref double[] SF);
    }

    public interface cCaseResponseSpectrum
    {
        int GetLoads(string Name, ref int NumberLoads, ref string[] LoadName, ref string[] Func, ref double[] SF,
            ref string[] CSys, ref double[] Ang);
    }

    public interface cCombo
    {
        int GetNameList(ref int NumberNames, ref string[] MyName);
    }

    /// <summary>
    /// The real results interface has many more result calls, such as StoryDrifts and ModalPeriod;
    /// this stub declares only these three and the setup object.
    /// </summary>
    public interface cAnalysisResults
    {
        cAnalysisResultsSetup Setup { get; }
        int BaseReact(ref int NumberResults, ref string[] LoadCase, ref string[] StepType, ref double[] StepNum,
            ref double[] Fx, ref double[] Fy, ref double[] Fz, ref double[] Mx, ref double[] ParamMy, ref double[] Mz,
            ref double gx, ref double gy, ref double gz);
        int FrameForce(string Name, eItemTypeElm ItemTypeElm, ref int NumberResults, ref string[] Obj, ref double[] ObjSta,
            ref string[] Elm, ref double[] ElmSta, ref string[] LoadCase, ref string[] StepType, ref double[] StepNum,
            ref double[] P, ref double[] V2, ref double[] V3, ref double[] T, ref double[] M2, ref double[] M3);
        int JointDispl(string Name, eItemTypeElm ItemTypeElm, ref int NumberResults, ref string[] Obj, ref string[] Elm,
            ref string[] LoadCase, ref string[] StepType, ref double[] StepNum, ref double[] U1, ref double[] U2,
            ref double[] U3, ref double[] R1, ref double[] R2, ref double[] R3);
    }

    public interface cAnalysisResultsSetup
    {
        int DeselectAllCasesAndCombosForOutput();
        int SetCaseSelectedForOutput(string Name, bool Selected = true);
        int SetComboSelectedForOutput(string Name, bool Selected = true);
        int GetCaseSelectedForOutput(string Name, ref bool Selected);
        int GetComboSelectedForOutput(string Name, ref bool Selected);
    }

    public interface cGroup
    {
        int Delete(string Name);
        int SetGroup(string Name, int color = -1, bool SpecifiedForSelection = true, bool SpecifiedForSectionCutDefinition = true,
            bool SpecifiedForSteelDesign = true, bool SpecifiedForConcreteDesign = true, bool SpecifiedForAluminumDesign = true,
            bool SpecifiedForColdFormedDesign = true, bool SpecifiedForStaticNLActiveStage = true,
            bool SpecifiedForBridgeResponseOutput = true, bool SpecifiedForAutoSeismicOutput = false,
            bool SpecifiedForAutoWindOutput = false, bool SpecifiedForMassAndWeight = true);
        int GetAssignments(string Name, ref int NumberItems, ref int[] ObjectType, ref string[] ObjectName);
    }
}
