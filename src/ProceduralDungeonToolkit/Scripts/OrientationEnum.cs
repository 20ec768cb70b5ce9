namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// How a custom object is turned when placed: from the direction its pattern matched in
    /// (Automatic), fixed, or one of the matched directions at random.
    /// </summary>
    public enum OrientationEnum
    {
        Automatic,
        Northbound,
        Southbound,
        Eastbound,
        Westbound,
        Random
    }
}
