namespace LanleVan.ProjectInfo.Model
{
    /// <summary>
    /// The edition 5 design rows from Ss, S1, the soil class and the importance group (1-4); null
    /// when the soil class has no table values.
    /// </summary>
    public delegate DesignRows DesignSpectrumFunction(double ss, double s1, string soilClass, int importanceGroup);
}
