// Stand-in for the game loading its level: the stats and shop managers, and the three item
// templates under Resources that the plug-in clones.
using Photon.Pun;
using UnityEngine;

public static class GameData
{
    public static void Load()
    {
        new GameObject("Stats Manager").AddComponent<StatsManager>();
        new GameObject("Shop Manager").AddComponent<ShopManager>();
        // Templates sit under an inactive holder, as assets outside the scene do, so none of their
        // scripts run.
        var assets = new GameObject("Resources");
        assets.SetActive(false);
        Template(assets, "Rubber Duck", 1000f, 3000f, new Vector3(0.3f, 0.5f, 0.1f));
        Template(assets, "Power Crystal", 1000f, 1500f, new Vector3(0.3f, 0.3f, 0.3f));

        var whip = Template(assets, "Melee Whip", 8000f, 12000f, new Vector3(0.2f, 0.2f, 0.8f));
        var melee = whip.AddComponent<ItemMeleeWhip>();
        melee.whip = Child(whip, "Whip").AddComponent<Behaviour>();
        melee.crackHurtCollider = Child(whip, "Crack hurt collider").AddComponent<BoxCollider>();
        melee.crackHurtCollider.isTrigger = true;
        whip.GetComponent<PhotonView>().ObservedComponents.AddRange(
            [melee, whip.AddComponent<ItemMeleeWhipRing>(), whip.AddComponent<ItemMelee>(), whip.AddComponent<ItemBattery>()]);
    }

    private static GameObject Template(GameObject assets, string itemName, float valueMin, float valueMax, Vector3 size)
    {
        var name = "Item " + itemName;
        var item = new Item { name = name, itemName = itemName, value = new Value { name = name, valueMin = valueMin, valueMax = valueMax } };
        var template = Child(assets, name);
        template.AddComponent<ItemAttributes>().item = item;
        template.AddComponent<PhotonView>();
        template.AddComponent<PhysGrabObject>();
        template.AddComponent<Rigidbody>();
        template.AddComponent<BoxCollider>().size = size;

        var model = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Object.DestroyImmediate(model.GetComponent<BoxCollider>());
        model.transform.SetParent(template.transform, false);

        Resources.assets["Items/" + name] = template;
        StatsManager.instance.itemDictionary[name] = item;
        return template;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
