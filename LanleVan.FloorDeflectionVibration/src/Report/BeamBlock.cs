/*
 * Pairs one FdvBeamRow with a read-only list of rows, both set once by the constructor.
 */
using System.Collections.Generic;
using LanleVan.FloorDeflectionVibration.Ui;

namespace LanleVan.FloorDeflectionVibration.Report
{
    public sealed class BeamBlock
    {
        public BeamBlock(FdvBeamRow row, IReadOnlyList<FdvBeamRow> same)
        {
            Row = row;
            // Keeps the caller's list reference, so changes to that list show through Same.
            Same = same;
        }

        public FdvBeamRow Row { get; }

        public IReadOnlyList<FdvBeamRow> Same { get; }
    }
}
