// Stand-in for REPOLib's registries of network prefabs and shop items.
using System.Collections.Generic;
using UnityEngine;

namespace REPOLib.Modules;

public static class NetworkPrefabs
{
    private static readonly Dictionary<string, PrefabRef> prefabs = new();

    public static PrefabRef RegisterNetworkPrefab(string prefabId, GameObject prefab)
    {
        if (string.IsNullOrEmpty(prefabId) || prefabs.ContainsKey(prefabId)) return null;
        return prefabs[prefabId] = new PrefabRef(prefabId, prefab);
    }
}

public static class Items
{
    public static PrefabRef RegisterItem(ItemAttributes itemAttributes)
    {
        var item = itemAttributes.item;
        var items = StatsManager.instance.itemDictionary;
        if (!item || items.ContainsKey(item.name)) return null;
        item.prefab = NetworkPrefabs.RegisterNetworkPrefab("Items/" + item.name, itemAttributes.gameObject);
        if (item.prefab != null) items.Add(item.name, item);
        return item.prefab;
    }
}
