/*
 * Holds per-prefab settings that AreaSpawner3D reads when picking, sizing, placing and turning
 * each spawned copy.
 */
using UnityEngine;

public class SpawnableObjectParams : MonoBehaviour
{
    [Range(0, 1)]
    public float spawnChance;
    public BoxCollider boundingBox;
    public SOPAnchor anchorPoint;
    [Header("Bounding box must be large enough when used with AABB mode spawn areas.")]
    [Header("Increase this value to turn on random rotation along anchor point axis.")]
    [Range(0, 360)]
    public float randomRotationLimit;

}
