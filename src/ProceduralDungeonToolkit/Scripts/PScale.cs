namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// The V2 generator's scaling of its chances per level: branch, turn, end, room, stairs, model,
    /// corridor self-avoidance and corridor max length. Mode 0 scales nothing.
    /// </summary>
    public class PScale
    {
        public byte mode;
        public float bval;
        public float tval;
        public float eval;
        public float rval;
        public float sval;
        public float mval;
        public float cval;
        public float mlval;

        public static PScale NoScalingDefault()
        {
            return new PScale() { mode = 0, bval = 1, tval = 1, eval = 1, rval = 1, sval = 1, mval = 1, cval = 1, mlval = 1 };
        }
    }
}
