namespace ProceduralDungeonToolkit.Prefabs.Standard.Scripts
{
    /// <summary>
    /// The standard prefab kit's script namespace. LootItems imports it; nothing in it is used.
    /// </summary>
    internal static class StandardKit
    {
    }
}
