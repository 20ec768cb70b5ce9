/*
 * Stores the networked variables in eight fixed arrays of 255 entries, one array per value type,
 * indexed by the byte value IDs carried in packets. The constants name the IDs this code uses: 0
 * for the game seed and the random-seed flag, and 0 to 3 for player transforms and player names.
 * Every transform slot starts as a zeroed NetTransform instead of null, so readers get a zero
 * position and zero scale until data arrives.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Multiplayer
{
	public class NetVar : MonoBehaviour
	{
		public const byte INT_GAMESEED = 0;

		public const byte TRANSFORM_SELFPOSITION = 0;
		public const byte TRANSFORM_PLAYER2 = 1;
		public const byte TRANSFORM_PLAYER3 = 2;
		public const byte TRANSFORM_PLAYER4 = 3;

		public const byte BOOL_RANDOMSEEDMODE = 0;

		public const byte STRING_SLOT1NAME = 0;
		public const byte STRING_SLOT2NAME = 1;
		public const byte STRING_SLOT3NAME = 2;
		public const byte STRING_SLOT4NAME = 3;


		public float[] NVAR_FLOAT;
		public string[] NVAR_STRING;
		public int[] NVAR_INT;
		public Vector3[] NVAR_VECTOR;
		public bool[] NVAR_BOOL;
		public NetTransform[] NVAR_TRANSFORM;
		public long[] NVAR_LONG;
		public short[] NVAR_SHORT;


		public NetVar ()
		{
				NVAR_FLOAT = new float[255];
				NVAR_STRING = new string[255];
				NVAR_VECTOR = new Vector3[255];
				NVAR_INT = new int[255];
				NVAR_BOOL = new bool[255];
				NVAR_TRANSFORM = new NetTransform[255];
				NVAR_LONG = new long[255];
				NVAR_SHORT = new short[255];
				for (byte i = 0; i < 255; i++) {
						NVAR_TRANSFORM [i] = new NetTransform ();
				}
		}
	}
}
