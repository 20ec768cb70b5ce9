/*
 * Holds the tile types around one grid cell: the eight compass neighbours on its level, the cell
 * itself as center, and the cells above and below. Each starts as TileType.Empty until a caller
 * fills it in.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    //Neighbours of a tile
    public class TileNeighborhood
    {
        public TileNeighborhood()
        {
            north = TileType.Empty;
            northeast = TileType.Empty;
            northwest = TileType.Empty;
            south = TileType.Empty;
            southeast = TileType.Empty;
            southwest = TileType.Empty;
            center = TileType.Empty;
            east = TileType.Empty;
            west = TileType.Empty;
            above = TileType.Empty;
            below = TileType.Empty;
        }

        public TileType north;
        public TileType northeast;
        public TileType northwest;
        public TileType south;
        public TileType southeast;
        public TileType southwest;
        public TileType center;
        public TileType east;
        public TileType west;
        public TileType above;
        public TileType below;
    }
}
