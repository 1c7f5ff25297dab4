using System;

namespace Dalnoro.BO
{
    /// <summary>
    /// One storey's plan dimensions as the project record keeps them (KMData's user and last-saved lists).
    /// The name keeps its spelling: BinaryFormatter files name the type.
    /// </summary>
    [Serializable]
    public class StoryDimentionsBO
    {
        public StoryDimentionsBO()
        {
        }

        // Optional, so that records whose storey lists were saved with other members still load.
        [System.Runtime.Serialization.OptionalField] public string StoryName;
        /// <summary>The storey's plan dimensions along X and Y, in metres.</summary>
        [System.Runtime.Serialization.OptionalField] public double DimensionX;
        [System.Runtime.Serialization.OptionalField] public double DimensionY;
    }
}
