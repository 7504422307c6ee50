// The host's part: loads the plugin as BepInEx does, prints what it registered, then reloads a shotgun
// in a networked session with Ammo Tins whose charges are the command-line arguments.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using LethalCompanyAmmoTin;
using LethalLib.Modules;
using Unity.Netcode;

ModAmmoTinMain plugin = new ModAmmoTinMain();
// Awake is non-public, so it is called through reflection as the loader does; it fills the
// registries that the three loops print.
typeof(ModAmmoTinMain).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
foreach (var prefab in NetworkPrefabs.prefabs)
{
    Console.WriteLine("Network prefab: " + prefab.name);
}
foreach (var shop in Items.shopItems)
{
    Console.WriteLine($"Shop item: {shop.item.itemName} at {shop.price}, node {shop.itemInfo.name}");
}
foreach (var scrap in Items.scrapItems)
{
    Console.WriteLine($"Scrap: {scrap.level}, rarity {scrap.rarity}, value {scrap.item.minValue}-{scrap.item.maxValue}");
}

PlayerControllerB player = new PlayerControllerB();
// A local player and a live network manager make this a networked session, where the plugin's
// patch holds back DestroyItemInSlot after a tin reload.
GameNetworkManager.Instance.localPlayerController = player;
NetworkManager.Singleton = new NetworkManager();
ShotgunItem shotgun = new ShotgunItem { playerHeldBy = player };
Item tin = ModAmmoTinMain.AmmoTinAssets.LoadAsset<Item>("Assets/Prefab/AmmoTin.asset");
// Each argument fills one slot with an Ammo Tin of that charge, parsed with the invariant culture.
player.ItemSlots = args.Select(charge => new GrabbableObject { itemProperties = tin, insertedBattery = new Battery { charge = float.Parse(charge, CultureInfo.InvariantCulture) } }).ToArray();
bool reloaded = shotgun.ReloadedGun();
if (reloaded)
{
    // With default config and the argument 1, the tin drops to 0.875 and ammoSlotToUse is 100,
    // which the patch keeps this call from using as an index.
    player.DestroyItemInSlot(shotgun.ammoSlotToUse);
}
Console.WriteLine($"Reloaded: {reloaded}, ammoSlotToUse: {shotgun.ammoSlotToUse}");
for (int i = 0; i < player.ItemSlots.Length; i++)
{
    Console.WriteLine($"Slot {i}: Ammo Tin charge {player.ItemSlots[i].insertedBattery.charge}");
}
