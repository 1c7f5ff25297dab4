/*
 * Groups per-column check results into stacks. Each ObjectResult holds a column with its capacity,
 * X and Y demands and trigger result, and a StackResult derives its verdict and largest ratio from
 * its objects' trigger results.
 */
using System.Collections.Generic;
using System.Linq;
using LanleVan.OrthogonalAxialCheck.Engine;
using LanleVan.OrthogonalAxialCheck.Harvest;

namespace LanleVan.OrthogonalAxialCheck.Evaluation
{
    public sealed class ObjectResult
    {
        public ObjectResult(ColumnObjectData column, AxialCapacity capacity, DirectionalDemand x, DirectionalDemand y, TriggerResult trigger)
        { Column = column; Capacity = capacity; X = x; Y = y; Trigger = trigger; }
        public ColumnObjectData Column { get; }
        public AxialCapacity Capacity { get; }
        public DirectionalDemand X { get; }
        public DirectionalDemand Y { get; }
        public TriggerResult Trigger { get; }
    }

    public sealed class StackResult
    {
        /// <summary>
        /// The verdict is combined from every object's trigger verdict once, here in the
        /// constructor, rather than on each read.
        /// </summary>
        public StackResult(string label, IReadOnlyList<ObjectResult> objects)
        { Label = label; Objects = objects; Verdict = StackVerdict.Combine(objects.Select(o => o.Trigger.Verdict)); }
        public string Label { get; }
        public IReadOnlyList<ObjectResult> Objects { get; }
        public Verdict Verdict { get; }
        /// <summary>
        /// An empty stack reports 0 because Max throws on an empty sequence.
        /// </summary>
        public double MaxRatio => Objects.Count == 0 ? 0 : Objects.Max(o => o.Trigger.MaxRatio);
    }
}
