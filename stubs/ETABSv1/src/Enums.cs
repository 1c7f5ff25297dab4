// Stands in for ETABS's API (ETABSv1): the enumerations the project uses, with the API's numeric values.
namespace ETABSv1
{
    public enum eUnits
    {
        lb_in_F = 1, lb_ft_F = 2, kip_in_F = 3, kip_ft_F = 4, kN_mm_C = 5, kN_m_C = 6, kgf_mm_C = 7, kgf_m_C = 8,
        N_mm_C = 9, N_m_C = 10, Ton_mm_C = 11, Ton_m_C = 12, kN_cm_C = 13, kgf_cm_C = 14, N_cm_C = 15, Ton_cm_C = 16
    }

    public enum eLoadPatternType
    {
        Dead = 1, SuperDead = 2, Live = 3, ReduceLive = 4, Quake = 5, Wind = 6, Snow = 7, Other = 8, Rooflive = 11
    }

    public enum eLoadCaseType
    {
        LoadCaseType_LinearStatic = 1, LoadCaseType_NonlinearStatic = 2, LoadCaseType_Modal = 3, LoadCaseType_ResponseSpectrum = 4
    }

    public enum eFrameDesignOrientation { Column = 1, Beam = 2, Brace = 3, Null = 4, Other = 5 }

    public enum eAreaDesignOrientation { Wall = 1, Floor = 2, Ramp_DO_NOT_USE = 3, Null = 4, Other = 5 }

    public enum eFramePropType
    {
        I = 1, Channel = 2, T = 3, Angle = 4, DblAngle = 5, Box = 6, Pipe = 7, Rectangular = 8, Circle = 9,
        General = 10, DbChannel = 11, Auto = 12, SD = 13
    }

    public enum eItemTypeElm { ObjectElm = 0, Element = 1, GroupElm = 2, SelectionElm = 3 }

    public enum eItemType { Objects = 0, Group = 1, SelectedObjects = 2 }

    public enum eDeckType { Filled = 1, Unfilled = 2, SolidSlab = 3 }

    /// <summary>
    /// Unlike the ETABS API, this stub has no members for 4 and 5, the thin and thick plate types.
    /// </summary>
    public enum eShellType { ShellThin = 1, ShellThick = 2, Membrane = 3, Layered = 6 }

    public enum eSlabType { Slab = 0, Drop = 1, Stiff_DO_NOT_USE = 2, Ribbed = 3, Waffle = 4, Mat = 5, Footing = 6 }

    public enum eMatType { Steel = 1, Concrete = 2, NoDesign = 3, Aluminum = 4, ColdFormed = 5, Rebar = 6, Tendon = 7 }
}
