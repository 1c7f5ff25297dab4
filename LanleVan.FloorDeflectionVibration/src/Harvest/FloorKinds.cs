namespace LanleVan.FloorDeflectionVibration.Harvest
{
    /// <summary>What a floor property is in the model. The window's names are aliases of the
    /// harvester's.</summary>
    public enum FloorKind
    {
        Unknown, FilledJoistLike, FilledGeneral, UnfilledJoistLike, UnfilledGeneral, DeckSolid,
        Ribbed, Waffle, Drop, ShellThin, ShellThick, ShellOneWay, ShellTwoWay,
        DeckFilledJoist = FilledJoistLike, DeckFilled = FilledGeneral, DeckUnfilledJoist = UnfilledJoistLike,
        DeckUnfilled = UnfilledGeneral, SlabShellThin = ShellThin, SlabShellThick = ShellThick,
        MembraneOneWay = ShellOneWay, Membrane = ShellTwoWay
    }

    /// <summary>How a panel is checked: a one-way strip, a joist on a deck, or through its steel beams.</summary>
    public enum FloorSystem { NotInFirstRelease, OneWayStrip, JoistDeck, SteelDeck }

    /// <summary>The load classes a steel beam's moment diagrams are summed into.</summary>
    public enum BeamLoadClass { Dead, SuperDead, Live, Snow }
}
