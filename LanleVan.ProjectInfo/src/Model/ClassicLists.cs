using System;
using System.Collections.Generic;

namespace LanleVan.ProjectInfo.Model
{
    /// <summary>The item lists the classic program supplies: the stories and the lateral systems.</summary>
    public sealed class ClassicLists
    {
        public ClassicLists(IReadOnlyList<string> stories, IReadOnlyList<string> lateralSystems)
        {
            // Both lists are required; the story count and list fields are read from them
            // directly.
            Stories = stories ?? throw new ArgumentNullException(nameof(stories));
            LateralSystems = lateralSystems ?? throw new ArgumentNullException(nameof(lateralSystems));
        }

        public IReadOnlyList<string> Stories { get; }

        public IReadOnlyList<string> LateralSystems { get; }
    }
}
