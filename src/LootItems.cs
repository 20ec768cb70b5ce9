/*
 * Holds the loot prefabs that ChestLoot picks from at random.
 */
using ProceduralDungeonToolkit.Prefabs.Standard.Scripts;
using UnityEngine;

public class LootItems : MonoBehaviour
{
    public GameObject[] lootItems;

}
