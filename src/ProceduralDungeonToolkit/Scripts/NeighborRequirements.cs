namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// A pattern of required tiles around a node: the eight compass neighbours (north is y+1, east
    /// is x+1), the centre, and the tiles above and below. The offsets move the tile the pattern is
    /// tested at. A new pattern requires nothing.
    /// </summary>
    [System.Serializable]
    public class NeighborRequirements
    {
        public TileType north;
        public TileType northeast;
        public TileType northwest;
        public TileType south;
        public TileType southeast;
        public TileType southwest;
        public TileType east;
        public TileType west;
        public TileType center;
        public TileType above;
        public TileType below;
        public bool invertedPatternMode;
        public sbyte levelOffset;
        public sbyte xOffset;
        public sbyte yOffset;

        public NeighborRequirements()
        {
            north = TileType.NOREQUIREMENT;
            northeast = TileType.NOREQUIREMENT;
            northwest = TileType.NOREQUIREMENT;
            south = TileType.NOREQUIREMENT;
            southeast = TileType.NOREQUIREMENT;
            southwest = TileType.NOREQUIREMENT;
            east = TileType.NOREQUIREMENT;
            west = TileType.NOREQUIREMENT;
            center = TileType.NOREQUIREMENT;
            above = TileType.NOREQUIREMENT;
            below = TileType.NOREQUIREMENT;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Turns the pattern half way round: the offset (x, y) becomes (-x, -y), as DungeonGenerator
        /// turns the pattern offset.
        /// </summary>
        public void initSouthboundVariant()
        {
            turnEast();
            turnEast();
        }

        /// <summary>
        /// Turns the pattern so (x, y) becomes (y, -x): what was required north is required east.
        /// </summary>
        public void initEastboundVariant()
        {
            turnEast();
        }

        /// <summary>
        /// Turns the pattern so (x, y) becomes (-y, x): what was required north is required west.
        /// </summary>
        public void initWestboundVariant()
        {
            turnEast();
            turnEast();
            turnEast();
        }

        /// <summary>
        /// One quarter turn of the eight compass fields, north to east. Centre, above, below and
        /// the offsets stay.
        /// </summary>
        private void turnEast()
        {
            TileType n = north, ne = northeast;
            north = west;
            northeast = northwest;
            west = south;
            northwest = southwest;
            south = east;
            southwest = southeast;
            east = n;
            southeast = ne;
        }
    }
}
