/*
 * Loads the plugin through its non-public Awake against the stubbed game, then checks what it
 * registers and how its Harmony patches change shotgun reloads and slot destruction. The
 * constructor runs before every test and clears this plugin's patches and the registries, so each
 * test starts bare. Load writes the config file before it builds the plugin, because the base
 * constructor reads that file. A tin is a grabbable object whose battery charge is its remaining
 * ammo.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GameNetcodeStuff;
using HarmonyLib;
using LethalCompanyAmmoTin;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// Harmony's patches and the registries' lists are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AmmoTinTests
{
    private const string ConfigPath = "BepInEx/config/" + ModAmmoTinMain.GUID + ".cfg";
    private readonly PlayerControllerB _Player = new PlayerControllerB();
    private readonly ShotgunItem _Shotgun = new ShotgunItem();

    public AmmoTinTests()
    {
        // Awake patches on every Load, so without this, leftover patches would reach later tests,
        // such as the failed load that expects none.
        new Harmony(ModAmmoTinMain.GUID).UnpatchAll(ModAmmoTinMain.GUID);
        NetworkPrefabs.prefabs.Clear();
        Items.scrapItems.Clear();
        Items.shopItems.Clear();
        _Shotgun.playerHeldBy = _Player;
        GameNetworkManager.Instance.localPlayerController = _Player;
        NetworkManager.Singleton = new NetworkManager();
    }

    private static ModAmmoTinMain Load(string config = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, config);
        ModAmmoTinMain plugin = new ModAmmoTinMain();
        typeof(ModAmmoTinMain).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
        return plugin;
    }

    private static GrabbableObject Tin(float charge)
    {
        return new GrabbableObject { itemProperties = new Item { itemName = "Ammo Tin" }, insertedBattery = new Battery { charge = charge } };
    }

    [Fact]
    public void LoadRegistersBothPrefabsAndPatches()
    {
        ModAmmoTinMain plugin = Load();
        // The shop prefab comes before the scrap prefab.
        Assert.Equal(new[] { "AmmoTin", "AmmoTinScrap" }, NetworkPrefabs.prefabs.Select(prefab => prefab.name));
        Assert.True(Harmony.HasAnyPatches(ModAmmoTinMain.GUID));
        Assert.Equal(HideFlags.HideAndDontSave, plugin.gameObject.hideFlags);
    }

    [Fact]
    public void LoadWithoutBundleLogsAndRegistersNothing()
    {
        string bundle = Path.Combine(Path.GetDirectoryName(typeof(ModAmmoTinMain).Assembly.Location), "ammotin");
        // Moving the bundle aside makes loading fail; the finally block restores the console and
        // the bundle even if Load throws.
        File.Move(bundle, bundle + ".away");
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Load();
        }
        finally
        {
            Console.SetOut(console);
            File.Move(bundle + ".away", bundle);
        }
        Assert.Contains("Failed to load custom assets.", log.ToString());
        Assert.Empty(NetworkPrefabs.prefabs);
        Assert.Empty(Items.shopItems);
        Assert.False(Harmony.HasAnyPatches(ModAmmoTinMain.GUID));
    }

    [Theory]
    [InlineData("", 600)]
    [InlineData("[1-Shop]\nAmmo Tin Price = 450", 450)]
    [InlineData("[1-Shop]\nAmmo Tin In Shop = false", -1)]
    public void ShopItemFollowsConfig(string config, int price)
    {
        Load(config);
        // A price of -1 marks a disabled shop entry: none is expected, and Assert.All passes over
        // the empty list; empty config gives 600.
        Assert.Equal(price < 0 ? 0 : 1, Items.shopItems.Count);
        Assert.All(Items.shopItems, shop => Assert.Equal(("Ammo Tin", "WI", price), (shop.item.itemName, shop.itemInfo.name, shop.price)));
        Assert.Empty(Items.scrapItems);
    }

    [Fact]
    public void ScrapTakesValuesAndPerMoonRarity()
    {
        Load("[2-Scrap]\nAllow Ammo Tin to be Scrap = true\nAmmo Tin Default Rarity = 7\nAmmo Tin Min = 10\nAmmo Tin Max = 20\n"
            + "[3-Moon Rarity]\nAmmo Tin Vow Rarity = 0\nAmmo Tin Rend Rarity = 40\nAmmo Tin Modded Moons Rarity = -3");
        // Twelve level types minus Vow, dropped by rarity 0, leave 11; Modded at -3 stays
        // registered, but with the default rarity 7.
        Assert.Equal(11, Items.scrapItems.Count);
        Assert.DoesNotContain(Items.scrapItems, scrap => scrap.level == Levels.LevelTypes.VowLevel);
        Assert.All(Items.scrapItems, scrap => Assert.Equal((10, 20), (scrap.item.minValue, scrap.item.maxValue)));
        Assert.Equal(40, Items.scrapItems.Single(scrap => scrap.level == Levels.LevelTypes.RendLevel).rarity);
        Assert.All(Items.scrapItems.Where(scrap => scrap.level != Levels.LevelTypes.RendLevel), scrap => Assert.Equal(7, scrap.rarity));
    }

    [Fact]
    public void ReloadDrainsTinAndSkipsNetworkedDestroy()
    {
        Load();
        _Player.ItemSlots = new[] { Tin(1f) };
        Assert.True(_Shotgun.ReloadedGun());
        // The patched reload sets slot 100, beyond the one-slot array, and in a networked session
        // the destroy is skipped instead of throwing; one reload costs 1 - 0.875 = 0.125.
        _Player.DestroyItemInSlot(_Shotgun.ammoSlotToUse);
        Assert.Equal(100, _Shotgun.ammoSlotToUse);
        Assert.Equal(0.875f, _Player.ItemSlots[0].insertedBattery.charge);
    }

    [Fact]
    public void ReloadPassesOverLowTinsAndPrefersShells()
    {
        Load("[0-Reloads]\nTotal Shotgun Reloads from Full Ammo Tin = 4");
        _Player.ItemSlots = new[] { null, Tin(0.2f), Tin(0.5f), Tin(1f) };
        // Four reloads make each cost 0.25: the null slot and the 0.2 tin are passed over, the 0.5
        // tin drops to 0.25 and the full tin is untouched.
        Assert.True(_Shotgun.ReloadedGun());
        Assert.Equal(new[] { 0.2f, 0.25f, 1f }, _Player.ItemSlots.Skip(1).Select(tin => tin.insertedBattery.charge));

        _Player.ItemSlots = new[] { Tin(0.2f) };
        // A lone tin below one reload's cost gives no reload.
        Assert.False(_Shotgun.ReloadedGun());

        GrabbableObject shell = new GrabbableObject { itemProperties = new Item { itemName = "Shotgun shell" } };
        _Player.ItemSlots = new[] { Tin(1f), shell };
        // A shell wins over a full tin in an earlier slot: the stock search picks slot 1 and the
        // tin keeps its charge.
        Assert.True(_Shotgun.ReloadedGun());
        Assert.Equal(1, _Shotgun.ammoSlotToUse);
        Assert.Equal(1f, _Player.ItemSlots[0].insertedBattery.charge);
    }

    [Theory]
    [InlineData("no local player")]
    [InlineData("no network manager")]
    [InlineData("shutdown in progress")]
    public void DestroyRunsOriginalOutsideNetworkedSession(string session)
    {
        Load();
        GameNetworkManager.Instance.localPlayerController = session == "no local player" ? null : _Player;
        NetworkManager.Singleton = session == "no network manager" ? null : new NetworkManager { ShutdownInProgress = session == "shutdown in progress" };
        // In each case the session is not networked, so the stock method runs and slot 100 throws.
        Assert.Throws<IndexOutOfRangeException>(() => _Player.DestroyItemInSlot(100));
    }

    [Fact]
    public void DestroyOfRealSlotGoesThrough()
    {
        Load();
        _Player.ItemSlots = new[] { Tin(1f) };
        // Slot 0 is destroyed even in a networked session, so only the slot number set by a tin
        // reload is held back.
        _Player.DestroyItemInSlot(0);
        Assert.Null(_Player.ItemSlots[0]);
    }
}
