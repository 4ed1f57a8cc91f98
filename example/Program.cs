/*
 * Runs the plug-in from a console: builds the level, loads HeroGear.dll and creates a RunManager,
 * in that order, then clones three registered items. A frame lets each clone's Start roll its
 * price. The third clone is then checked out through the shopping list, and Web holds the second
 * clone and shoots at a crate as frames run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using UnityEngine;

namespace HeroGear.Example;

/// <summary>
/// Plays the host's part: loads the level and the plug-in, then shops and webs as a player would.
/// </summary>
internal static class Program
{
    private static void Main()
    {
        // Must come first: it creates the StatsManager and ShopManager singletons and the item
        // entries that all later lookups read.
        GameData.Load();
        Chainloader.Load(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "HeroGear.dll")));
        // The plug-in registers its gear when the run manager wakes.
        new GameObject("Run Manager").AddComponent<RunManager>();

        var stats = StatsManager.instance;
        var price = typeof(ItemAttributes).GetField("value", BindingFlags.Instance | BindingFlags.NonPublic);
        var spawned = new[] { "Item Rubber Duck", "Item Melee Whip", "Item Arc Reactor" }
            .Select(name => UnityEngine.Object.Instantiate(stats.itemDictionary[name].prefab.Prefab).GetComponent<ItemAttributes>())
            .ToArray();
        // Each item rolls its price in its first frame.
        PlayerLoop.Run(1);
        // The stored price is in thousands, rounded up, hence the K: at multiplier 1 a roll of
        // 2400 stores 3.
        foreach (var attributes in spawned)
            Console.WriteLine($"{attributes.item.itemName}: {attributes.item.description} Price: ${price.GetValue(attributes)}K");

        var crystal = stats.itemDictionary["Item Power Crystal"];
        string Charger() => $"{stats.GetItemPurchased(crystal)} Power Crystals bought, charger at {stats.runStats["chargingStationChargeTotal"]}";
        Console.WriteLine($"Before checkout: {Charger()}");
        ShopManager.instance.shoppingList.Add(spawned[2]);
        // Checkout raises each listed item's purchase count by one, destroys the item and empties
        // the list; the ExtractionPoint itself keeps no state.
        new GameObject("Extraction Point").AddComponent<ExtractionPoint>().DestroyAllPhysObjectsInShoppingList();
        Console.WriteLine($"Bought the Arc Reactor: {Charger()}");

        Web(spawned[1].gameObject);
    }

    private static void Web(GameObject shooter)
    {
        var muzzle = shooter.GetComponentsInChildren<Transform>(true).First(part => part.name == "Web muzzle");
        var crate = new GameObject("Crate");
        var body = crate.AddComponent<Rigidbody>();
        crate.AddComponent<BoxCollider>();
        crate.AddComponent<PhotonView>();
        // Added after the Rigidbody, so that its Awake, which runs at once on an active object,
        // finds the body.
        crate.AddComponent<PhysGrabObject>();
        crate.transform.position = muzzle.position + muzzle.forward * 5f;

        var grab = shooter.GetComponent<PhysGrabObject>();
        grab.grabbedLocal = true;
        grab.playerGrabbing.Add(new GameObject("Player").AddComponent<PhysGrabber>());
        Console.WriteLine($"Web Shooter grabbed, crate {Distance(crate, muzzle)} m in front of the muzzle; Interact");
        // Interact reads as down only in the first frame of the next Run.
        SemiFunc.Press(InputKey.Interact);
        for (var step = 0; step < 5; step++)
        {
            PlayerLoop.Run(10);
            Console.WriteLine($"  crate {Distance(crate, muzzle)} m from the muzzle");
        }

        SemiFunc.Press(InputKey.Interact);
        // One frame lets the release take effect; any later change in velocity would mean the
        // crate is still pulled.
        PlayerLoop.Run(1);
        var released = body.velocity;
        PlayerLoop.Run(10);
        var web = shooter.GetComponentInChildren<LineRenderer>(true).enabled ? "still shown" : "gone";
        Console.WriteLine($"Interact again: web {web}, crate no longer pulled: {(body.velocity - released).magnitude} m/s gained in ten frames");
    }

    private static string Distance(GameObject crate, Transform muzzle) =>
        Vector3.Distance(crate.transform.position, muzzle.position).ToString("F2");
}
