using System;
using System.Collections.Generic;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Evaluation;

namespace LanleVan.OrthogonalAxialCheck.Ui
{
    /// <summary>
    /// A per-storey ratio table that does not depend on WPF: one column per row,
    /// storeys top first.
    /// </summary>
    public sealed class OacStoreyMap
    {
        public OacStoreyMap(IReadOnlyList<string> storeys, IReadOnlyList<OacStoreyColumn> columns)
        {
            Storeys = storeys;
            Columns = columns;
        }

        public IReadOnlyList<string> Storeys { get; }

        public IReadOnlyList<OacStoreyColumn> Columns { get; }

        /// <summary>
        /// One column per row, with a cell for every storey of the whole set,
        /// top storey first.
        /// </summary>
        public static OacStoreyMap Build(IEnumerable<OacRow> rows)
        {
            var all = rows.ToList();
            // Every row's storeys go into one order, so each column gets a cell for every storey
            // in the set, including storeys where that column has no object.
            var storeys = StoreyOrder(all.SelectMany(r => r.Stack.Objects));
            var columns = all.Select(r => new OacStoreyColumn(r.Label, r.IsConfirmed,
                storeys.Select(st => Cell(r.Stack.Objects.Where(o => (o.Column.Story ?? "") == st).ToList(), st, r.IsConfirmed)).ToList())).ToList();
            return new OacStoreyMap(storeys, columns);
        }

        public static readonly OacStoreyMap Empty = new OacStoreyMap(Array.Empty<string>(), Array.Empty<OacStoreyColumn>());

        private static OacStoreyCell Cell(List<ObjectResult> here, string storey, bool confirmed)
        {
            // A storey the column does not reach gives an empty cell (present false, NaN), which
            // is kept apart from a cell that is present but unmeasured.
            if (here.Count == 0) return new OacStoreyCell(storey, false, double.NaN, confirmed);
            var measured = here.Where(o => o.Trigger.Verdict != Engine.Verdict.NotChecked).ToList();
            // Objects marked NotChecked are left out of the maximum; if all of them are, the cell
            // is present but its ratio is NaN.
            return new OacStoreyCell(storey, true, measured.Count == 0 ? double.NaN
                : measured.Max(o => o.Trigger.MaxRatio), confirmed);
        }

        /// <summary>
        /// Top storey first: a storey's place is the top of the highest column
        /// on it; storeys at the same height keep the order they were first seen in.
        /// </summary>
        public static IReadOnlyList<string> StoreyOrder(IEnumerable<ObjectResult> objects)
        {
            var top = new Dictionary<string, double>(StringComparer.Ordinal);
            var seen = new List<string>();
            foreach (var o in objects)
            {
                // A null storey is grouped under the empty name, so it still gets one place in the
                // order.
                var story = o.Column.Story ?? "";
                if (!top.TryGetValue(story, out var best))
                {
                    seen.Add(story);
                    top[story] = o.Column.TopZMm;
                }
                else if (o.Column.TopZMm > best) top[story] = o.Column.TopZMm;
            }
            // The first-seen index breaks ties, so storeys whose tops are equal keep the input
            // order rather than depending on how the sort handles them.
            return seen.Select((s, i) => (s, i)).OrderByDescending(p => top[p.s]).ThenBy(p => p.i).Select(p => p.s).ToList();
        }

        /// <summary>
        /// The storeys holding a column whose verdict is required, top storey first.
        /// </summary>
        public static IReadOnlyList<string> RequiredStoreys(StackResult stack)
        {
            // Ordinal comparison matches StoreyOrder's dictionary, so a storey name is the same
            // key in both places.
            var required = new HashSet<string>(stack.Objects.Where(o => o.Trigger.Verdict == Engine.Verdict.Required).Select(o => o.Column.Story ?? ""), StringComparer.Ordinal);
            return StoreyOrder(stack.Objects).Where(required.Contains).ToList();
        }
    }
}
