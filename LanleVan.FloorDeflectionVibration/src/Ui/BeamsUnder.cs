namespace LanleVan.FloorDeflectionVibration.Ui
{
    /// <summary>The steel floor beams under one floor property's panels, counted when the model is read.</summary>
    public sealed class BeamsUnder
    {
        public int Count { get; set; }

        /// <summary>How many of them ETABS designs as composite.</summary>
        public int Composite { get; set; }

        /// <summary>Every composite beam is shored in ETABS's composite design settings.</summary>
        public bool EtabsShored { get; set; }
    }
}
