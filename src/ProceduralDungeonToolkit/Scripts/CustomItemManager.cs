using UnityEngine;

namespace ProceduralDungeonToolkit.Scripts
{
    /// <summary>
    /// Draws items from the generator's item list and puts picked up items into the inventory.
    /// </summary>
    public static class CustomItemManager
    {
        /// <summary>
        /// Draws from the customItems of the generator on "Map" with DungeonGenerator.rand, so every
        /// peer with the same seed draws the same items.
        /// </summary>
        public static CustomItem GetRandomItemFromCurrentList()
        {
            CustomItem[] items = GameObject.Find("Map").GetComponent<DungeonGenerator>().customItems;
            return items[DungeonGenerator.rand.Next(items.Length)];
        }

        /// <summary>
        /// Adds the item to the player's inventory by its type; other types add nothing.
        /// </summary>
        public static void PerformItemPickup(GameObject player, CustomItem item)
        {
            PlayerInventory inventory = player.GetComponent<PlayerInventory>();
            switch (item.type)
            {
                case "Key":
                    inventory.keys++;
                    break;
                case "Gold Key":
                    inventory.goldKeys++;
                    break;
                case "Coin":
                    inventory.coins++;
                    break;
                case "Oil":
                    inventory.oil = 100;
                    break;
                case "Oil Tank":
                    inventory.oiltanks++;
                    break;
                case "Ingot":
                    inventory.ingots++;
                    break;
                case "Big Ingot":
                    inventory.bigingot = true;
                    break;
            }
        }
    }
}
