/*
 * Returns the available interactable closest to origin, or the default value if the list is empty
 * or no element qualifies.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Utility
{
    public static T GetNearestInteractable<T>(Vector3 origin, List<T> collection) where T : Interactable
    {
        T result = default(T);

        float minSqrDistance = float.MaxValue;

        float sqrDistance = 0f;

        foreach(T element in collection)
        {
            if(element && element.GetAvailability())
            {
                // Squared distances give the same ordering as distances without taking a square
                // root; on a tie the earlier element is kept.
                sqrDistance = (element.gameObject.transform.position - origin).sqrMagnitude;

                if(sqrDistance < minSqrDistance)
                {
                    minSqrDistance = sqrDistance;
                    result = element;
                }
            }
        }

        return result;
    }
}
