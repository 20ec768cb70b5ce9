namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// The facing a pattern matched in: direction -1 or 1, along x when horizontal.
    /// </summary>
    public class MatchedPatternInfo
    {
        public int direction;
        public bool horizontal;
    }
}
