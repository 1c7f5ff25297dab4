namespace LanleVan.SettingsCenter.Model
{
    /// <summary>How a setting is edited and what form its value takes in the dialog.</summary>
    public enum SettingKind
    {
        /// <summary>A switch; bool.</summary>
        Bool,
        /// <summary>A switch whose stored bool is the opposite of what the row says.</summary>
        InvertedBool,
        /// <summary>The menu look; bool, true for the modern strip.</summary>
        MenuStyle,
        /// <summary>A number of minutes; int.</summary>
        Minutes,
        /// <summary>A whole number; int.</summary>
        Int,
        /// <summary>A factor; double.</summary>
        Double,
        /// <summary>Free text with a length limit; string.</summary>
        Text,
        /// <summary>A colour kept as RRGGBB text in the store too.</summary>
        Hex,
        /// <summary>A colour kept as a <see cref="System.Drawing.Color"/> in the store; RRGGBB in the dialog.</summary>
        ColourRgb,
        /// <summary>One id out of a fixed list; string.</summary>
        Choice,
        /// <summary>The report palette; a <see cref="PaletteValue"/>.</summary>
        Palette,
    }

    /// <summary>A: a key every installed host has. B: a newer key, shown only where the host offers it.</summary>
    public enum Tier
    {
        A,
        B,
    }

    /// <summary>When a saved change takes effect.</summary>
    public enum Effect
    {
        None,
        Now,
        NextReport,
        NextOpen,
        Restart,
    }
}
