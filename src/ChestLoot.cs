/*
 * Spawns one randomly chosen loot prefab at the chest's third child and activates it; Random.Range
 * with integer bounds excludes the maximum, so every index of lootItems can be picked.
 */
using UnityEngine;

public class ChestLoot : MonoBehaviour
{
    public LootItems items;

    GameObject chestLoot;
    public void spawnLoot()
    {
        chestLoot = items.lootItems[randomNumber(0, items.lootItems.Length)];

        print("RandNum: " + (randomNumber(0, items.lootItems.Length)));
        Vector3 pos = transform.GetChild(2).position;
        GameObject spawnedLoot = Instantiate(chestLoot, pos, Quaternion.identity);
        spawnedLoot.SetActive(true);
    }

    int randomNumber(int min, int max)
    {
        return Random.Range(min, max);
    }
}
