namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// The network type numbers of the interactive objects, as InteractiveObject.NetworkType and
    /// InteractiveObjectState.type hold them.
    /// </summary>
    public static class ObjectTypeFlags
    {
        public const byte Door = 0,
                          Torch = 1,
                          ItemSpawner = 2,
                          Switch = 3,
                          LootChest = 4,
                          Lamp = 5;
    }
}
