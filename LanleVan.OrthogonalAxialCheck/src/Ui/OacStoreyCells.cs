using System.Collections.Generic;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>One column of the per-storey map: a stack and its cells, top storey first.</summary>
    public sealed class OacStoreyColumn
    {
        public OacStoreyColumn(string label, bool confirmed, IReadOnlyList<OacStoreyCell> cells)
        { Label = label; Confirmed = confirmed; Cells = cells; }
        public string Label { get; }
        public bool Confirmed { get; }
        public IReadOnlyList<OacStoreyCell> Cells { get; }
    }

    /// <summary>One storey of one stack: its largest ratio there, or empty where the stack does not reach.</summary>
    public sealed class OacStoreyCell
    {
        public OacStoreyCell(string storey, bool present, double ratio, bool confirmed)
        { Storey = storey; Present = present; Ratio = ratio; Confirmed = confirmed; }
        public string Storey { get; }
        public bool Present { get; }
        public double Ratio { get; }
        public bool Confirmed { get; }
        /// <summary>"empty" where the stack has no column, else the bar kinds: "none", "ok", "near", "over".</summary>
        public string Kind => !Present ? "empty" : new OacBar(Storey, Ratio, Confirmed).Kind;
    }
}
