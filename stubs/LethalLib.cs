// Stand-in for the LethalLib modding library: registries that keep each registration in a list.
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        public static List<GameObject> prefabs = new List<GameObject>();

        public static void RegisterNetworkPrefab(GameObject prefab)
        {
            prefabs.Add(prefab);
        }
    }

    public static class Levels
    {
        public enum LevelTypes
        {
            ExperimentationLevel, AssuranceLevel, VowLevel, OffenseLevel, MarchLevel, AdamanceLevel,
            RendLevel, DineLevel, TitanLevel, EmbrionLevel, ArtificeLevel, Modded
        }
    }

    public static class Items
    {
        public static List<(Item item, int rarity, Levels.LevelTypes level)> scrapItems = new List<(Item, int, Levels.LevelTypes)>();
        public static List<(Item item, TerminalNode itemInfo, int price)> shopItems = new List<(Item, TerminalNode, int)>();

        public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes level)
        {
            scrapItems.Add((spawnableItem, rarity, level));
        }

        /// <summary>
        /// The two buy nodes are dropped and only the item, info node and price are kept, whereas
        /// LethalLib stores all of them.
        /// </summary>
        public static void RegisterShopItem(Item shopItem, TerminalNode buyNode1, TerminalNode buyNode2, TerminalNode itemInfo, int price)
        {
            shopItems.Add((shopItem, itemInfo, price));
        }
    }
}
