using System.Collections.Generic;
using System.Linq;

namespace Dalnoro.BLL
{
    /// <summary>The storeys of the current model, top first, the base left out.</summary>
    public static class GetListOfStories
    {
        public class Story
        {
            public string storyName { get; set; }
        }

        public static List<Story> Read()
        {
            int n = 0;
            string[] names = null, similar = null;
            double[] elevations = null, heights = null, spliceHeights = null;
            bool[] master = null, splice = null;
            CurrentModel.SapModel.Story.GetStories(ref n, ref names, ref elevations, ref heights, ref master, ref similar, ref splice, ref spliceHeights);
            // GetStories lists the base first (index 0), then the storeys from the bottom up.
            return Enumerable.Range(1, n - 1).OrderByDescending(i => elevations[i]).Select(i => new Story { storyName = names[i] }).ToList();
        }
    }
}
