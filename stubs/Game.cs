// Stand-in for the game's own classes that the plugin reads and patches: items, batteries, the shotgun and the player.
using System;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public GameObject spawnPrefab;
    public int minValue;
    public int maxValue;
}

public class TerminalNode : ScriptableObject
{
}

public class Battery
{
    public float charge;
}

public class GrabbableObject : MonoBehaviour
{
    public Item itemProperties;
    public Battery insertedBattery;
    public PlayerControllerB playerHeldBy;
}

public class ShotgunItem : GrabbableObject
{
    public int ammoSlotToUse = -1;

    /// <summary>
    /// Points ammoSlotToUse at the first slot holding a shotgun shell; false when there is none.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ReloadedGun()
    {
        ammoSlotToUse = Array.FindIndex(playerHeldBy.ItemSlots, slot => slot != null && slot.itemProperties.itemName == "Shotgun shell");
        return ammoSlotToUse != -1;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance = new GameNetworkManager();
    public PlayerControllerB localPlayerController;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DestroyItemInSlot(int itemSlot)
        {
            ItemSlots[itemSlot] = null;
        }
    }
}
