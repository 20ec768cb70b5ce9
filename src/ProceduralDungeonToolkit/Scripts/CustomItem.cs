namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// An item a spawner or chest can hold. type names it ("NULL" for none); unique items are
    /// generated at most once per dungeon.
    /// </summary>
    [System.Serializable]
    public struct CustomItem
    {
        public string type;
        public bool pickupable;
        public bool unique;
    }
}
