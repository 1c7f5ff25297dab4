using System;
using System.Collections.Generic;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;
using LanleVan.OrthogonalAxialCheck.Harvest;

namespace LanleVan.OrthogonalAxialCheck.Evaluation
{
    /// <summary>Evaluates every column stack of a harvest against the 20 % rule.</summary>
    public static class ColumnEvaluation
    {
        /// <summary>
        /// One result per column label, its objects in harvest order. Each direction's force is
        /// the largest |P| over the direction's used cases, times that direction's ρ.
        /// </summary>
        public static IEnumerable<StackResult> Evaluate(HarvestResult harvest, double rhoX, double rhoY,
            IProgress<int> progress, ICollection<string> excluded)
        {
            if (harvest == null) throw new ArgumentNullException(nameof(harvest));
            var casesX = CaseSelection.Used(harvest.Cases, CaseDirection.X, excluded);
            var casesY = CaseSelection.Used(harvest.Cases, CaseDirection.Y, excluded);
            var results = new List<StackResult>();
            int done = 0;
            foreach (var stack in harvest.Columns.GroupBy(c => c.Label ?? "", StringComparer.Ordinal))
            {
                var objects = new List<ObjectResult>();
                foreach (var col in stack)
                {
                    var capacity = Capacity(col);
                    var x = Demand(col, casesX, rhoX);
                    var y = Demand(col, casesY, rhoY);
                    objects.Add(new ObjectResult(col, capacity, x, y, new TriggerResult(capacity, x, y)));
                    progress?.Report(++done);
                }
                results.Add(new StackResult(stack.Key, objects));
            }
            return results;
        }

        public static AxialCapacity Capacity(ColumnObjectData col)
            => col.Steel != null ? AxialCapacity.ForSteel(col.Steel)
             : col.Concrete != null ? AxialCapacity.ForConcrete(col.Concrete)
             : AxialCapacity.Missing(col.CapacityProblem);

        /// <summary>Null when the direction has no case, or the column no force under any of them.</summary>
        public static DirectionalDemand Demand(ColumnObjectData col, IReadOnlyList<EarthquakeCase> cases, double rho)
        {
            EarthquakeCase governing = null;
            double largest = 0;
            foreach (var c in cases)
            {
                if (!col.ExtremePByCaseKn.TryGetValue(c.Name, out double p)) continue;
                if (governing == null || Math.Abs(p) > largest) { governing = c; largest = Math.Abs(p); }
            }
            if (governing == null) return null;
            return new DirectionalDemand(largest * 1000.0 * rho, rho, governing.Name,
                governing.Source == CaseSource.Spectral ? DemandSource.Spectral : DemandSource.Static);
        }
    }
}
