using LanleVan.OrthogonalAxialCheck.Harvest;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// A short message shown with a run's results; its kind marks it as a
    /// warning, an error or plain information.
    /// </summary>
    public sealed class OacNotice
    {
        public OacNotice(string text, string kind) { Text = text; Kind = kind; }
        public string Text { get; }
        public string Kind { get; }
        /// <summary>
        /// Kind is compared case-sensitively, so any other spelling counts as neither a warning nor
        /// an error.
        /// </summary>
        public bool IsWarning => Kind == "warning";
        public bool IsError => Kind == "error";
    }
}
