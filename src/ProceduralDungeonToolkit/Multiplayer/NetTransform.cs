/*
 * Holds plain copies of a position, local scale and local Euler angles, so a transform's values
 * can be kept in NetVar slots and sent in packets without a live Transform. The default
 * constructor sets all three to zero, including the scale.
 */
using UnityEngine;

namespace ProceduralDungeonToolkit.Multiplayer
{
	public class NetTransform
	{
		public NetTransform ()
		{
				position = Vector3.zero;
				localScale = Vector3.zero;
				localEulerAngles = Vector3.zero;
		}

		public NetTransform (Vector3 pos, Vector3 rot, Vector3 scl)
		{
				position = pos;
				localScale = scl;
				localEulerAngles = rot;
		}

		public NetTransform (Transform transform)
		{
				position = transform.position;
				localScale = transform.localScale;
				localEulerAngles = transform.localEulerAngles;
		}

		public Vector3 position;
		public Vector3 localScale;
		public Vector3 localEulerAngles;
	}
}
