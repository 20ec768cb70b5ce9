namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// The facing of a PGTrigger.
    /// </summary>
    public enum Orientation
    {
        Northbound,
        Southbound,
        Eastbound,
        Westbound
    }
}
