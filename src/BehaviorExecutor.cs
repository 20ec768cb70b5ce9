/*
 * Adds nothing to InternalBehaviorExecutor; it only registers it as a component.
 */
using UnityEngine;
using BBUnity;

#pragma warning disable 0219

[AddComponentMenu("Behavior Bricks/Behavior executor component")]
public class BehaviorExecutor : InternalBehaviorExecutor
{

}
