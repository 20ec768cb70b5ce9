using System.Collections.Generic;

namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// Bounds a generated map must meet: tile count, distance to the end and the count of each
    /// model type. -1 means no bound.
    /// </summary>
    public class GenerationRequirements
    {
        public int maximumTileCount = -1;
        public int minimumTileCount = -1;
        public int maxEndDistance = -1;
        public int minEndDistance = -1;
        public Dictionary<string, int> maximumModelRequirements = new Dictionary<string, int>();
        public Dictionary<string, int> minimumModelRequirements = new Dictionary<string, int>();

        /// <summary>
        /// Every model type of the list starts unbounded.
        /// </summary>
        public GenerationRequirements(List<Model> models)
        {
            foreach (Model model in models)
            {
                maximumModelRequirements[model.type] = -1;
                minimumModelRequirements[model.type] = -1;
            }
        }
    }
}
