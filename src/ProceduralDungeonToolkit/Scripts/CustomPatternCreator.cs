/*
 * Holds one neighbour pattern as separate editable fields and converts it to and from
 * NeighborRequirements. The pattern is nine tiles (a 3x3 grid from northwest to southeast), plus
 * tiles above and below, an invert flag and three small signed offsets. loadPattern fills the
 * fields, they can then be changed one by one, and savePatternAsReqs writes them back out as a new
 * object.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class CustomPatternCreator
    {
        public bool invertedPatternMode = false;
        /// <summary>
        /// sbyte limits each offset to the range -128 to 127.
        /// </summary>
        public sbyte levelOffset = 0;
        public sbyte xOffset = 0;
        public sbyte yOffset = 0;
        public TileType north = TileType.NOREQUIREMENT;
        public TileType northeast = TileType.NOREQUIREMENT;
        public TileType northwest = TileType.NOREQUIREMENT;
        public TileType center = TileType.NOREQUIREMENT;
        public TileType east = TileType.NOREQUIREMENT;
        public TileType west = TileType.NOREQUIREMENT;
        public TileType south = TileType.NOREQUIREMENT;
        public TileType southeast = TileType.NOREQUIREMENT;
        public TileType southwest = TileType.NOREQUIREMENT;
        public TileType above = TileType.NOREQUIREMENT;
        public TileType below = TileType.NOREQUIREMENT;

        public CustomPatternCreator()
        {
            resetPattern();
        }
        /// <summary>
        /// This clears all eleven tiles, inversion and levelOffset, but leaves xOffset and yOffset
        /// unchanged. A creator reused after a load therefore keeps the earlier x and y offsets.
        /// </summary>
        public void resetPattern()
        {
            northwest = TileType.NOREQUIREMENT;
            north = TileType.NOREQUIREMENT;
            northeast = TileType.NOREQUIREMENT;
            west = TileType.NOREQUIREMENT;
            center = TileType.NOREQUIREMENT;
            east = TileType.NOREQUIREMENT;
            southwest = TileType.NOREQUIREMENT;
            south = TileType.NOREQUIREMENT;
            southeast = TileType.NOREQUIREMENT;
            above = TileType.NOREQUIREMENT;
            below = TileType.NOREQUIREMENT;
            invertedPatternMode = false;
            levelOffset = 0;
        }
        /// <summary>
        /// Tiles are taken row by row from northwest to southeast, then above and below. Swapping
        /// two of these same-typed arguments would still compile. lo, xo and yo go to levelOffset,
        /// xOffset and yOffset.
        /// </summary>
        public void loadPattern(TileType northwest, TileType north, TileType northeast, TileType west, TileType center, TileType east, TileType southwest, TileType south, TileType southeast, TileType above, TileType below, bool invert, sbyte lo, sbyte xo, sbyte yo)
        {
            this.northwest = northwest;
            this.north = north;
            this.northeast = northeast;
            this.west = west;
            this.center = center;
            this.east = east;
            this.southwest = southwest;
            this.south = south;
            this.southeast = southeast;
            this.above = above;
            this.below = below;
            levelOffset = lo;
            xOffset = xo;
            yOffset = yo;
            invertedPatternMode = invert;
        }

        /// <summary>
        /// Every pattern field is copied from reqs, so reqs must not be null.
        /// </summary>
        public void loadPattern(NeighborRequirements reqs)
        {
            this.northwest = reqs.northwest;
            this.north = reqs.north;
            this.northeast = reqs.northeast;
            this.west = reqs.west;
            this.center = reqs.center;
            this.east = reqs.east;
            this.southwest = reqs.southwest;
            this.south = reqs.south;
            this.southeast = reqs.southeast;
            this.above = reqs.above;
            this.below = reqs.below;
            this.invertedPatternMode = reqs.invertedPatternMode;
            this.levelOffset = reqs.levelOffset;
            this.xOffset = reqs.xOffset;
            this.yOffset = reqs.yOffset;
        }

        public NeighborRequirements savePatternAsReqs()
        {
            // Returns a new object each call, so editing it does not change this creator. Any
            // NeighborRequirements field not listed here keeps whatever its constructor sets.
            return new NeighborRequirements() { northwest = northwest, north = north, northeast = northeast, west = west, center = center, east = east, southwest = southwest, south = south, southeast = southeast, below = below, above = above, invertedPatternMode = invertedPatternMode, levelOffset = levelOffset, xOffset = xOffset, yOffset = yOffset };
        }
    }
}
