namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// Which matched extra patterns of a custom object place it: every match, the first, the last,
    /// one at random, or only when every pattern matched.
    /// </summary>
    public enum PatternSelectionMode
    {
        Any,
        First,
        Last,
        All,
        All_Required
    }
}
