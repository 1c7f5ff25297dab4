namespace LanleVan.OrthogonalAxialCheck.Harvest
{
    /// <summary>The plan direction an earthquake case acts in; Unknown when it reads as neither.</summary>
    public enum CaseDirection { X, Y, Unknown }

    /// <summary>Whether an earthquake case is a static load case or a response spectrum.</summary>
    public enum CaseSource { Static, Spectral }
}
