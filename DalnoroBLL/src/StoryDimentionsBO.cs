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
    }
}
