using LanleVan.FloorDeflectionVibration.Engine;
using LanleVan.FloorDeflectionVibration.Harvest;

namespace LanleVan.FloorDeflectionVibration.Evaluation
{
    /// <summary>One mapped panel, kept beside its source panel and the reason it was or was not mapped.</summary>
    public sealed class PanelMapping
    {
        /// <summary>
        /// Input may be null; Reason holds the text explaining the outcome, mapped or not.
        /// </summary>
        public PanelMapping(FloorPanel panel, StripInput input, string reason)
        {
            Panel = panel;
            Input = input;
            Reason = reason;
        }

        public FloorPanel Panel { get; }
        public StripInput Input { get; }
        public string Reason { get; }

        /// <summary>Story + label.</summary>
        public string DisplayName => Panel.Story + " " + Panel.Label;

        /// <summary>
        /// These loads and width are stored separately from Input and are not written by
        /// PanelFile.Write.
        /// </summary>
        public double SelfWeightLine { get; set; }
        public double DeadAreaLoad { get; set; }
        public double LiveAreaLoad { get; set; }
        public double Width { get; set; }
    }
}
