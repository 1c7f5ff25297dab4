namespace LanleVan.OrthogonalAxialCheck.Report
{
    /// <summary>
    /// One trigger line of the report: its letter, its condition, the reading at the
    /// detail (display only) and this line's verdict (null when it cannot be decided).
    /// </summary>
    public sealed class TriggerLine
    {
        /// <summary>
        /// Arguments are stored unchecked, nulls included; get-only properties keep each line fixed
        /// after construction.
        /// </summary>
        public TriggerLine(string letter, string condition, string here, bool? applies)
        {
            Letter = letter;
            Condition = condition;
            Here = here;
            Applies = applies;
        }

        public string Letter { get; }
        public string Condition { get; }
        public string Here { get; }
        /// <summary>
        /// Three states: true applies, false does not, null undecided; collapsing to bool would
        /// report undecided lines as not applying.
        /// </summary>
        public bool? Applies { get; }
    }
}
