/*
 * Plain data record for a generator trigger: a position, an Orientation, a type code from the
 * TYPE_ constants, and the iexec execution flag. The constructor sets every field, and all of them
 * stay public for later change.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    public class PGTrigger
    {
        public PGTrigger(Vector3 p, Orientation o, short t, bool ie)
        {
            pos = p;
            orientation = o;
            type = t;
            iexec = ie;
        }

        public Vector3 pos;
        public Orientation orientation;
        public short type;

        //The actual trigger execution state
        public bool iexec;


        public const short TYPE_NOP = 0,
                           TYPE_ADDCORRIDOR = 1,
                           TYPE_ADDRANDROOM = 2,
                           TYPE_ADDRANDMODL = 3,
                           TYPE_ADDSECRETCORRIDOR = 4;
    }

}
