// Stands in for Behavior Bricks (BBUnity): the behaviour executor component and the brick asset
// base. A plain replacement written for this project, not the library's code. The executor holds
// the parameters it is given and runs no behaviour.
using System.Collections.Generic;
using UnityEngine;

namespace BBUnity
{
    public class InternalBehaviorExecutor : MonoBehaviour
    {
        private readonly Dictionary<string, object> behaviorParams = new Dictionary<string, object>();

        public void SetBehaviorParam(string paramName, object value)
        {
            behaviorParams[paramName] = value;
        }

        // Host-facing: the value a parameter was given, null when unset.
        public object GetBehaviorParam(string paramName)
        {
            object value;
            behaviorParams.TryGetValue(paramName, out value);
            return value;
        }
    }

    public class InternalBrickAsset : ScriptableObject
    {
        // Nothing of the asset is serialised here, so both callbacks have nothing to do.
        public void OnBeforeSerialize(bool isBrick)
        {
        }

        public void OnAfterDeserialize(bool isBrick)
        {
        }
    }
}
