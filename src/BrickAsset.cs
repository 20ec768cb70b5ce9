/*
 * Routes Unity's serialization callbacks to the base asset's handlers, always passing false.
 */
using UnityEngine;
using BBUnity;

public class BrickAsset : InternalBrickAsset, ISerializationCallbackReceiver
{
	public void OnBeforeSerialize()
	{
		base.OnBeforeSerialize(false);
	}

	public void OnAfterDeserialize()
	{
		base.OnAfterDeserialize (false);
	}
}
