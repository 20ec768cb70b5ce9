/*
 * Decides whether a tile type meets a requirement. The requirement is either a concrete TileType,
 * which the tile must equal exactly, or a group value such as ANYROOM, WALKABLE or NOREQUIREMENT
 * that stands for a set of types. The if/else chain tries each group in turn, and the first one
 * equal to the requirement decides the result. Groups written as exclusions ("NOT", NONEMPTY,
 * WALKABLE) let through every type they don't name, including group values passed as the tile.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public static class TileTypeUtils
    {
        public static bool IsTileTypeMatching(TileType requirement, TileType tile)
        {
            bool result = false;

            if(requirement == TileType.ANYROOM)
            {
                // ANYROOM covers every room variant, including ToiletRoom, BossSpawn, BossBridge
                // and the raised and stair kinds.
                result = (tile == TileType.BossSpawn
                    || tile == TileType.ToiletRoom
                    || tile == TileType.Room
                    || tile == TileType.Room2
                    || tile == TileType.BossRoom
                    || tile == TileType.BossBridge
                    || tile == TileType.BossStairs 
                    || tile == TileType.Room_RaisedFloor
                    || tile == TileType.Room_RaisedStairs
                    || tile == TileType.Room_Stairs);
            }
            else if(requirement == TileType.ANYENTRANCE)
            {
                // Secret entrances count here but not under ANYENTRANCE_NOT_SECRET.
                result = (tile == TileType.Entrance
                    || tile == TileType.Entrance2
                    || tile == TileType.EntranceBoss
                    || tile == TileType.SecretEntrance);
            }
            else if(requirement == TileType.ANYENTRANCE_NOT_SECRET)
            {
                result = (tile == TileType.Entrance
                    || tile == TileType.Entrance2
                    || tile == TileType.EntranceBoss);
            }
            else if (requirement == TileType.ANYSTAIRS)
            {
                result = (tile == TileType.Stairs
                    || tile == TileType.BossStairs
                    || tile == TileType.Room_Stairs
                    || tile == TileType.Room_RaisedStairs);
            }
            else if (requirement == TileType.ANYROOM_STAIRS)
            {
                // These are the stair types that belong to rooms; plain Stairs is left out.
                result = (tile == TileType.BossStairs
                    || tile == TileType.Room_Stairs
                    || tile == TileType.Room_RaisedStairs);
            }
            else if (requirement == TileType.ANYROOM_NOT_RAISED)
            {
                // Narrower than ANYROOM. Besides the raised kinds, ToiletRoom, BossSpawn and
                // BossBridge are also left out.
                result = (tile == TileType.BossStairs
                    || tile == TileType.Room_Stairs
                    || tile == TileType.Room
                    || tile == TileType.Room2
                    || tile == TileType.BossRoom);
            }
            else if(requirement == TileType.NONEMPTY)
            {
                // Anything but Empty and ERROR passes, so BossRaised counts as non-empty.
                result = (tile != TileType.Empty
                    && tile != TileType.ERROR);
            }
            else if (requirement == TileType.WALKABLE)
            {
                // BossRaised is non-empty but not walkable; WALKABLE_RAISED is the group that
                // includes it.
                result = (tile != TileType.Empty
                    && tile != TileType.ERROR
                    && tile != TileType.BossRaised);
            }
            else if (requirement == TileType.WALKABLE_RAISED)
            {
                result = (tile == TileType.BossRaised
                    || tile == TileType.Room_RaisedFloor
                    || tile == TileType.Room_RaisedStairs
                    || tile == TileType.BossBridge);
            }
            else if (requirement == TileType.WALKABLE_NOT_ROOM)
            {
                // Excludes the ANYROOM types other than BossSpawn, so a BossSpawn tile passes both
                // this check and ANYROOM.
                result = (tile != TileType.Empty
                    && tile != TileType.ERROR
                    && tile != TileType.BossRaised
                    && tile != TileType.Room
                    && tile != TileType.Room2
                    && tile != TileType.BossRoom
                    && tile != TileType.BossBridge
                    && tile != TileType.BossStairs
                    && tile != TileType.Room_RaisedFloor
                    && tile != TileType.Room_RaisedStairs
                    && tile != TileType.ToiletRoom
                    && tile != TileType.Room_Stairs);
            }
            else if (requirement == TileType.WALKABLE_NOT_CORRIDOR)
            {
                result = (tile != TileType.Empty
                    && tile != TileType.ERROR
                    && tile != TileType.BossRaised
                    && tile != TileType.Corridor
                    && tile != TileType.SecretCorridor);
            }
            else if (requirement == TileType.WALKABLE_NOT_CORRIDORSTAIRS)
            {
                // The same as WALKABLE_NOT_CORRIDOR, plus Stairs and Staircase.
                result = (tile != TileType.Empty
                    && tile != TileType.ERROR
                    && tile != TileType.BossRaised
                    && tile != TileType.Corridor
                    && tile != TileType.SecretCorridor
                    && tile != TileType.Stairs
                    && tile != TileType.Staircase);
            }
            else if (requirement == TileType.WALKABLE_NOT_ENTRANCE)
            {
                // Excludes the same entrances as ANYENTRANCE_NOT_SECRET; SecretEntrance still
                // passes.
                result = (tile != TileType.Empty
                    && tile != TileType.ERROR
                    && tile != TileType.BossRaised
                    && tile != TileType.Entrance
                    && tile != TileType.Entrance2
                    && tile != TileType.EntranceBoss);
            }
            else if (requirement == TileType.WALKABLE_NOT_SECRET)
            {
                // Exactly the walkable types minus the two that WALKABLE_SECRET accepts.
                result = (tile != TileType.Empty
                    && tile != TileType.ERROR
                    && tile != TileType.BossRaised
                    && tile != TileType.SecretCorridor
                    && tile != TileType.SecretEntrance);
            }
            else if (requirement == TileType.WALKABLE_SECRET)
            {
                result = (tile == TileType.SecretCorridor
                    || tile == TileType.SecretEntrance);
            }
            else if (requirement == TileType.UNWALKABLE)
            {
                // The exact complement of WALKABLE: a tile passes one of the two and never both.
                result = (tile == TileType.Empty
                    || tile == TileType.ERROR
                    || tile == TileType.BossRaised);
            }
            else if (requirement == TileType.NOREQUIREMENT)
            {
                result = true;
            }
            else if (requirement != TileType.NOREQUIREMENT)
            {
                // Any other requirement is a concrete type, so Corridor matches only Corridor.
                result = tile == requirement;
            }

            return result;
        }
    }
}
