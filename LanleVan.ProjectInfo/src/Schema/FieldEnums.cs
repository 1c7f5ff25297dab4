namespace LanleVan.ProjectInfo.Schema
{
    /// <summary>The kind of control a field is.</summary>
    public enum FieldKind
    {
        Text,
        Numeric,
        EditableList,
        FixedList,
        Check,
    }

    /// <summary>The edition of the seismic standard a field applies to.</summary>
    public enum FieldEdition
    {
        Both,
        V4,
        V5,
    }

    /// <summary>Where a list field's items come from.</summary>
    public enum ListSource
    {
        Fixed,
        Stories,
        LateralSystems,
    }
}
