namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// The kind of a map tile. Maps store each tile as (short)value, and DrawMap's colour table
    /// holds values under 1023. Values from NOREQUIREMENT on are never placed in a map: they are
    /// requirement groups for patterns, matched by TileTypeUtils.IsTileTypeMatching.
    /// </summary>
    public enum TileType
    {
        Empty = 0,
        Corridor,
        Spawn,
        Ending,
        Entrance,
        Entrance2,
        EntranceBoss,
        SecretEntrance,
        SecretCorridor,
        Room,
        Room2,
        Chest,
        ToiletRoom,
        BossRoom,
        BossSpawn,
        BossBridge,
        BossStairs,
        BossRaised,
        Room_RaisedFloor,
        Room_RaisedStairs,
        Room_Stairs,
        Stairs,
        Staircase,
        ERROR,
        NOTLOADED,

        NOREQUIREMENT = 100,
        NONEMPTY,
        WALKABLE,
        UNWALKABLE,
        WALKABLE_RAISED,
        WALKABLE_SECRET,
        WALKABLE_NOT_ROOM,
        WALKABLE_NOT_CORRIDOR,
        WALKABLE_NOT_CORRIDORSTAIRS,
        WALKABLE_NOT_ENTRANCE,
        WALKABLE_NOT_SECRET,
        ANYROOM,
        ANYROOM_NOT_RAISED,
        ANYROOM_STAIRS,
        ANYENTRANCE,
        ANYENTRANCE_NOT_SECRET,
        ANYSTAIRS
    }
}
