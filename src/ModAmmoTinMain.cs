/*
 * Loads a plugin that adds an Ammo Tin item and lets it refill a shotgun. On start it loads an
 * asset bundle from beside its own dll, registers two item prefabs for networking, and uses config
 * values to list one as scrap per moon and the other as a shop item. It then sets how much charge
 * each reload drains from a tin and applies two Harmony patches. The first patch turns a failed
 * shotgun reload into a success by taking charge from a held tin and pointing the gun at the
 * marker slot 100. The second stops the game's destroy-item call for that slot, so no real item is
 * removed.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Configuration;
using UnityEngine;
using HarmonyLib;
using GameNetcodeStuff;
using Unity;
using Unity.Netcode;
using LethalLib.Modules;


namespace LethalCompanyAmmoTin
{
    [BepInPlugin(GUID, ModName, Version)]
    public class ModAmmoTinMain : BaseUnityPlugin
    {
        public const string Version = "1.0.0.0";
        /// <summary>
        /// Also compared with each held item's itemName to recognise a tin, so it must match the
        /// name set in the item asset.
        /// </summary>
        public const string ModName = "Ammo Tin";
        /// <summary>
        /// Also used as the Harmony id, so the patches applied in Awake are grouped under this
        /// plugin's id.
        /// </summary>
        public const string GUID = "gardano.lethalcompany.ammotin";

        /// <summary>
        /// Assigned at the start of Awake, so it is null before the plugin loads.
        /// </summary>
        public static ManualLogSource Log;

        public static AssetBundle AmmoTinAssets;
        /// <summary>
        /// Both reload statics start with these defaults and are overwritten from config in Awake:
        /// 8 reloads gives a cost of 0.125 of a full charge.
        /// </summary>
        public static int maxShotgunReloads = 8;
        public static float shotgunDrainCost = 1f / maxShotgunReloads;

        /// <summary>
        /// Created when the plugin object is built, so it exists before Awake calls PatchAll.
        /// </summary>
        private Harmony _Harmony = new Harmony(GUID);

        void Awake()
        {
            Log = Logger;
            //Get the executing path of the mod dll and grab the ammotin bundle in the same directory.
            string sAssemblyLocation = Assembly.GetExecutingAssembly().Location;
            // Looks for a file named "ammotin" in the same folder as the plugin dll.
            AmmoTinAssets = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(sAssemblyLocation), "ammotin"));
            // A missing bundle ends Awake here, so no items are registered, no config is read and
            // no patches are applied.
            if (AmmoTinAssets == null)
            {
                Log.LogError("Failed to load custom assets.");
                return;
            }
            // Two separate items: AmmoTin is only offered in the shop and AmmoTinScrap is only
            // registered as scrap.
            Item AmmoTin = AmmoTinAssets.LoadAsset<Item>("Assets/Prefab/AmmoTin.asset");
            Item AmmoTinScrap = AmmoTinAssets.LoadAsset<Item>("Assets/Prefab/AmmoTinScrap.asset");
            //Register item netoworkPrefabs
            NetworkPrefabs.RegisterNetworkPrefab(AmmoTin.spawnPrefab);
            // Both prefabs are registered whatever the shop and scrap settings are.
            NetworkPrefabs.RegisterNetworkPrefab(AmmoTinScrap.spawnPrefab);

            //Do the confguration stuff
            bool IsScrap = Config.Bind("2-Scrap", "Allow Ammo Tin to be Scrap", false, "Setting this to true will add it to scrap lists for all moons.").Value;
            // The default weight and the min and max values only take effect when IsScrap is true.
            int SpawnWeight = Config.Bind("2-Scrap","Ammo Tin Default Rarity", 5, "What Weighted Value does this have.").Value;
            int MinValue = Config.Bind("2-Scrap", "Ammo Tin Min", 65, "Min Scrap value.").Value;
            int MaxValue = Config.Bind("2-Scrap", "Ammo Tin Max", 215, "Max Scrap value.").Value;
            
            // Per-moon weights: any negative value falls back to SpawnWeight, and 0 means the item
            // is not registered for that moon.
            int SpawnWeightExperimentation = Config.Bind("3-Moon Rarity","Ammo Tin Experimentation Rarity", -1,"What Weighted Value does this have for Moon Experimentation If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightAssurance = Config.Bind("3-Moon Rarity","Ammo Tin Assurance Rarity", -1,"What Weighted Value does this have for Moon Assurance If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightVow = Config.Bind("3-Moon Rarity","Ammo Tin Vow Rarity", -1,"What Weighted Value does this have for Moon Vow If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightOffense = Config.Bind("3-Moon Rarity","Ammo Tin Offense Rarity", -1,"What Weighted Value does this have for Moon Offense If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightMarch = Config.Bind("3-Moon Rarity","Ammo Tin March Rarity", -1,"What Weighted Value does this have for Moon March If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightAdamance = Config.Bind("3-Moon Rarity","Ammo Tin Adamance Rarity", -1,"What Weighted Value does this have for Moon Adamance If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightRend = Config.Bind("3-Moon Rarity","Ammo Tin Rend Rarity", -1,"What Weighted Value does this have for Moon Rend If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightDine = Config.Bind("3-Moon Rarity", "Ammo Tin Dine Rarity", -1, "What Weighted Value does this have for Moon Dine If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightTitan = Config.Bind("3-Moon Rarity","Ammo Tin Titan Rarity", -1,"What Weighted Value does this have for Moon Titan If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightEmbrion = Config.Bind("3-Moon Rarity","Ammo Tin Embrion Rarity", -1,"What Weighted Value does this have for Moon Embrion If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightArtifice = Config.Bind("3-Moon Rarity","Ammo Tin Artifice Rarity",-1,"What Weighted Value does this have for Moon Artifice If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;
            int SpawnWeightOther = Config.Bind("3-Moon Rarity","Ammo Tin Modded Moons Rarity",-1,"What Weighted Value does this have for Modded Moons If set to -1 defualt is used, if set to 0 it won't spawn here.").Value;

            if (IsScrap == true)
            {

                // Only the scrap item gets these values; the shop item keeps the values from its
                // asset.
                AmmoTinScrap.minValue = MinValue;
                AmmoTinScrap.maxValue = MaxValue;

                // Example: a value of -1 with a default of 5 registers weight 5, a value of 20
                // registers 20, and 0 skips this moon.
                if (SpawnWeightExperimentation != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightExperimentation < 0) ? SpawnWeight : SpawnWeightExperimentation, Levels.LevelTypes.ExperimentationLevel);
                if (SpawnWeightAssurance != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightAssurance < 0) ? SpawnWeight : SpawnWeightAssurance, Levels.LevelTypes.AssuranceLevel);
                if (SpawnWeightVow != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightVow < 0) ? SpawnWeight : SpawnWeightVow, Levels.LevelTypes.VowLevel);
                if (SpawnWeightOffense != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightOffense < 0) ? SpawnWeight : SpawnWeightOffense, Levels.LevelTypes.OffenseLevel);
                if (SpawnWeightMarch != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightMarch < 0) ? SpawnWeight : SpawnWeightMarch, Levels.LevelTypes.MarchLevel);
                if (SpawnWeightAdamance != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightAdamance < 0) ? SpawnWeight : SpawnWeightAdamance, Levels.LevelTypes.AdamanceLevel);
                if (SpawnWeightRend != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightRend < 0) ? SpawnWeight : SpawnWeightRend, Levels.LevelTypes.RendLevel);
                if (SpawnWeightDine != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightDine < 0) ? SpawnWeight : SpawnWeightDine, Levels.LevelTypes.DineLevel);
                if (SpawnWeightTitan != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightTitan < 0) ? SpawnWeight : SpawnWeightTitan, Levels.LevelTypes.TitanLevel);
                if (SpawnWeightEmbrion != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightEmbrion < 0) ? SpawnWeight : SpawnWeightEmbrion, Levels.LevelTypes.EmbrionLevel);
                if (SpawnWeightArtifice != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightArtifice < 0) ? SpawnWeight : SpawnWeightArtifice, Levels.LevelTypes.ArtificeLevel);
                // Modded covers moons outside the named list and follows the same -1 and 0 rules.
                if (SpawnWeightOther != 0) Items.RegisterScrap(AmmoTinScrap, (SpawnWeightOther < 0) ? SpawnWeight : SpawnWeightOther, Levels.LevelTypes.Modded);
            }

            bool ShowInShop = Config.Bind("1-Shop", "Ammo Tin In Shop", true, "Is it possible to buy the Ammo Tin from the shop.").Value;
            int Price = Config.Bind("1-Shop","Ammo Tin Price", 600, "Price of the Ammo Tin in the shop.").Value;
           
            if (ShowInShop)
            {
                // The terminal node is loaded only when the shop item is enabled.
                TerminalNode node = AmmoTinAssets.LoadAsset<TerminalNode>("Assets/Terminal/WI.asset");
                // Registered with the configured price, which defaults to 600.
                Items.RegisterShopItem(AmmoTin, null, null, node, Price);
            }
            //Load in defaults config
            maxShotgunReloads = Config.Bind("0-Reloads", "Total Shotgun Reloads from Full Ammo Tin", 8, "If an Ammo Tin is full, this is the possible amount of reloads you can get.").Value;
            // Each reload drains this share of a full charge, for example 8 gives 0.125 and 4
            // gives 0.25.
            shotgunDrainCost = 1f/maxShotgunReloads;


            //Apply Harmony Patches:
            _Harmony.PatchAll();

            //Prevent the mod from being deleted
            this.gameObject.hideFlags = HideFlags.HideAndDontSave;
        }

        /// <summary>
        /// The original method returns false when the gun found no shell, and that false result is
        /// the only case this postfix changes.
        /// </summary>
        [HarmonyPatch(typeof(ShotgunItem), "ReloadedGun")]
        static class ShotgunItemReloadedGunPatches
        {
            //This Patch runs after ShotgunItem.ReloadedGun()

            static void Postfix(ShotgunItem __instance, ref bool __result)
            {
                //If there are no bullets in the shotgun, check for Ammo Tins
                if (!__result)
                {
                    // Slots are scanned in order, so charge is taken from the lowest-index tin
                    // that has enough.
                    for (int i = 0; i < __instance.playerHeldBy.ItemSlots.Length; i++)
                    {
                        if (__instance.playerHeldBy.ItemSlots[i] != null)
                        {
                            // Items are matched by display name, so any item whose name equals
                            // ModName is treated as a tin.
                            if (__instance.playerHeldBy.ItemSlots[i].itemProperties.itemName == ModName)
                            {
                                // A tin with too little charge is skipped and the scan moves on.
                                // With a cost of 0.125, a tin holding 0.1 is skipped.
                                if (__instance.playerHeldBy.ItemSlots[i].insertedBattery.charge >= shotgunDrainCost)
                                {
                                    // A full tin at 1.0 drops to 0.875, and after eight reloads it
                                    // reaches 0 and fails the check above.
                                    __instance.playerHeldBy.ItemSlots[i].insertedBattery.charge -= shotgunDrainCost;
                                    __result = true;
                                    //Temporarily Set the Ammo Slot to use to 100
                                    __instance.ammoSlotToUse = 100;
                                    // Returning here means one reload drains only one tin.
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The prefix returns false to skip the original method and true to let it run.
        /// </summary>
        [HarmonyPatch(typeof(PlayerControllerB), "DestroyItemInSlot")]
        static class PlayerControllerBDestroyItemInSlotPatches
        {
            //This Patch runs before PlayerControllerB.DestroyItemInSlot() which is a Networking method
            //If we attempt to destroy the fake ammo slot 100, skip the networked destroy

            static bool Prefix(PlayerControllerB __instance,ref int itemSlot)
            {
                if (itemSlot == 100)
                {
                    // When there is no local player, no network manager, or a shutdown is in
                    // progress, the original method runs even for slot 100.
                    if (GameNetworkManager.Instance.localPlayerController == null || NetworkManager.Singleton == null || NetworkManager.Singleton.ShutdownInProgress)
                    {
                        return true;
                    }
                    else
                    {
                        // In every other case the original method is skipped for slot 100, so no
                        // item is removed and no networked destroy is sent.
                        return false;
                    }
                }
                // Every other slot number passes through unchanged.
                return true;
            }
        }
    }
}
