/*
 * Holds one corridor's settings and state as public integer, float and boolean fields, and gives
 * callers an independent copy through Clone so the original can be changed without touching the
 * copy.
 */
namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// Clone is the only method; every field stays at 0, 0f or false until a caller sets it.
    /// </summary>
    public class CorridorInfo
    {
        public int x;
        public int y;
        public int l;

        public int dh;
        public int dv;

        public int maxlength;
        public int currentCount;
        public int cto;
        public int mlo;

        public int tallRoomMaxHeight;
        public int tallRoomMinHeight;

        public int roommin;
        public int roommax;

        public int prevdh;
        public int prevdv;

        public float branch;
        public float turn;
        public float end;
        public float room;
        public float stairs;
        public float model;
        public float csavoid;

        public float endRooms;
        public float tallRooms;
        public float largeCorridors;
        public float growFromRooms;

        public bool priority;
        public bool justBranched;
        public bool showoffmode;

        public bool singleBranchMode;
        public bool singleBranchChanceMode;

        public bool useModels;

        public bool secret;
        public bool planeMode;
        public bool large;

        /// <summary>
        /// Builds a new instance and assigns each field in turn. Because every field is an int,
        /// float or bool, the copy shares no state with the source, so changing one leaves the
        /// other as it was.
        /// </summary>
        public CorridorInfo Clone()
        {
            // Any field added to the class but not assigned below keeps its default value in the
            // copy, so each new field needs its own line here.
            CorridorInfo copy = new CorridorInfo();
            copy.x = x;
            copy.y = y;
            copy.l = l;

            copy.dh = dh;
            copy.dv = dv;

            copy.maxlength = maxlength;
            copy.currentCount = currentCount;
            copy.cto = cto;
            copy.mlo = mlo;

            copy.tallRoomMaxHeight = tallRoomMaxHeight;
            copy.tallRoomMinHeight = tallRoomMinHeight;

            copy.roommin = roommin;
            copy.roommax = roommax;

            copy.prevdh = prevdh;
            copy.prevdv = prevdv;

            copy.branch = branch;
            copy.turn = turn;
            copy.end = end;
            copy.room = room;
            copy.stairs = stairs;
            copy.model = model;
            copy.csavoid = csavoid;

            copy.endRooms = endRooms;
            copy.tallRooms = tallRooms;
            copy.largeCorridors = largeCorridors;
            copy.growFromRooms = growFromRooms;

            copy.priority = priority;
            copy.justBranched = justBranched;
            copy.showoffmode = showoffmode;

            copy.singleBranchMode = singleBranchMode;
            copy.singleBranchChanceMode = singleBranchChanceMode;

            copy.useModels = useModels;

            copy.secret = secret;
            copy.planeMode = planeMode;
            copy.large = large;
            return copy;
        }
    }
}
