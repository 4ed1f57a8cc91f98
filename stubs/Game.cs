// Stand-in for the game's own classes that the plug-in, the example and the tests use, with the
// shop, purchase and pricing rules that the plug-in builds on.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public sealed class PrefabRef(string id, GameObject prefab)
{
    public string Id => id;
    public GameObject Prefab => prefab;
}

public sealed class Value : ScriptableObject
{
    public float valueMin, valueMax;
}

public sealed class Item : ScriptableObject
{
    public enum Status { Enabled }

    public string itemName, itemNameLocalized, description;
    public Value value;
    public int maxAmountInShop;
    public bool maxPurchase, physicalItem = true, disabled;
    public Status status;
    public SemiFunc.itemType itemType;
    public SemiFunc.itemSecretShopType itemSecretShopType;
    public PrefabRef prefab;
}

public static class SemiFunc
{
    public enum itemType { Melee, Gun }

    public enum itemSecretShopType { None }

    private static readonly Dictionary<InputKey, int> presses = new();

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;

    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;

    // The host presses a key, and it reads as down during the next frame only.
    public static void Press(InputKey key) => presses[key] = PlayerLoop.frame;

    public static bool InputDown(InputKey key) => presses.TryGetValue(key, out var frame) && frame == PlayerLoop.frame;
}

public enum InputKey { Interact }

public sealed class RunManager : MonoBehaviour
{
    public static RunManager instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (!instance) instance = this;
    }
}

public sealed class ItemAttributes : MonoBehaviour
{
    public Item item;
    public Sprite icon;
    private int value;

    private void Start() => GetValue();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GetValue()
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        var roll = Random.Range(item.value.valueMin, item.value.valueMax) * ShopManager.instance.itemValueMultiplier;
        value = Mathf.CeilToInt(roll / 1000f);
        if (SemiFunc.IsMultiplayer()) GetComponent<PhotonView>().RPC("GetValueRPC", RpcTarget.Others, value);
    }

    [PunRPC]
    private void GetValueRPC(int newValue) => value = newValue;
}

public sealed class ItemMeleeWhip : MonoBehaviour
{
    public Behaviour whip;
    public Collider crackHurtCollider;
}

public sealed class ItemMeleeWhipRing : MonoBehaviour { }

public sealed class ItemMelee : MonoBehaviour { }

public sealed class ItemBattery : MonoBehaviour { }

public sealed class PhysGrabObject : MonoBehaviour
{
    public bool grabbedLocal;
    public List<PhysGrabber> playerGrabbing = new();
    public Rigidbody rb;

    private void Awake() => rb = GetComponent<Rigidbody>();
}

public sealed class PhysGrabber : MonoBehaviour
{
    public float grabStrength = 1f;
}

public sealed class ShopManager : MonoBehaviour
{
    public static ShopManager instance;
    internal float itemValueMultiplier = 1f;
    public List<ItemAttributes> shoppingList = new();

    private void Awake() => instance = this;

    public float CrystalValueGet(float value) => value + StatsManager.instance.itemsPurchased.GetValueOrDefault("Item Power Crystal");
}

public sealed class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new();
    public Dictionary<string, int> itemsPurchased = new();
    public Dictionary<string, int> runStats = new() { ["chargingStationChargeTotal"] = 0 };

    private void Awake() => instance = this;

    public int GetItemPurchased(Item item) => itemsPurchased.GetValueOrDefault(item.name);

    public void SetItemPurchase(Item item, int value) => itemsPurchased[item.name] = value;
}

public sealed class ExtractionPoint : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DestroyAllPhysObjectsInShoppingList()
    {
        foreach (var attributes in ShopManager.instance.shoppingList) Buy(attributes);
        ShopManager.instance.shoppingList.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DestroyTheFirstPhysObjectsInShopList()
    {
        var list = ShopManager.instance.shoppingList;
        if (list.Count == 0) return;
        Buy(list[0]);
        list.RemoveAt(0);
    }

    private static void Buy(ItemAttributes attributes)
    {
        var stats = StatsManager.instance;
        stats.SetItemPurchase(attributes.item, stats.GetItemPurchased(attributes.item) + 1);
        Destroy(attributes.gameObject);
    }
}
