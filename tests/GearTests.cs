/*
 * Checks the registered gear, the reactor's pricing, checkout charging and the web shooter's pull
 * against one shared scene that the static constructor builds once. Every test reads and changes
 * the same singletons, run stats, PhotonNetwork flags and frame counter. For that reason parallel
 * runs are disabled, and each test puts back what it alters. Spawn clones a registered prefab,
 * Roll adds one frame so that Start prices the clone, and Part finds a named child transform.
 */
using System.Linq;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HeroGear.Tests;

/// <summary>
/// Runs the plug-in as the loader and the game start it: one level, one plug-in load, one run manager.
/// </summary>
public sealed class GearTests
{
    /// <summary>
    /// By-ref accessors to private fields: Price reads a clone's rolled price, and
    /// ShopMultiplier(x) = 2f writes the shop's multiplier in place.
    /// </summary>
    private static readonly AccessTools.FieldRef<ItemAttributes, int> Price = AccessTools.FieldRefAccess<ItemAttributes, int>("value");
    private static readonly AccessTools.FieldRef<ShopManager, float> ShopMultiplier = AccessTools.FieldRefAccess<ShopManager, float>("itemValueMultiplier");

    static GearTests()
    {
        GameData.Load();
        Chainloader.Load(typeof(HeroGearPlugin).Assembly);
        new GameObject("Run Manager").AddComponent<RunManager>();
    }

    private static StatsManager Stats => StatsManager.instance;
    private static int Charge
    {
        get => Stats.runStats["chargingStationChargeTotal"];
        set => Stats.runStats["chargingStationChargeTotal"] = value;
    }

    private static Item Entry(string name) => Stats.itemDictionary[name];

    /// <summary>
    /// Instantiate wakes the clone, but Start only runs in the next PlayerLoop.Run, so the price
    /// stays 0 until a frame passes.
    /// </summary>
    private static ItemAttributes Spawn(string name) => Object.Instantiate(Entry(name).prefab.Prefab).GetComponent<ItemAttributes>();

    /// <summary>
    /// Single throws when the name is missing or repeated, so each lookup also checks that the part
    /// is unique.
    /// </summary>
    private static Transform Part(GameObject item, string name) => item.GetComponentsInChildren<Transform>(true).Single(part => part.name == name);

    [Fact]
    public void RegistersShieldWebShooterAndReactorOnce()
    {
        var shield = Entry("Item Rubber Duck");
        Assert.Equal(("Captain America Shield", "Throw it to ricochet off walls and hit whatever gets in its way.", "HeroGear/Shield"),
            (shield.itemName, shield.description, shield.prefab.Id));
        var model = Part(shield.prefab.Prefab, "Shield model");
        var parts = model.GetComponentsInChildren<MeshRenderer>(true);
        Assert.All(parts, part => Assert.True(part.enabled));
        // Every MeshRenderer under the prefab outside the shield model must be turned off.
        Assert.All(shield.prefab.Prefab.GetComponentsInChildren<MeshRenderer>(true).Except(parts), template => Assert.False(template.enabled));
        Assert.True(Vector3.Distance(new Vector3(0.624f, 0.584f, 0.624f), model.localScale) < 1e-4f);

        var whip = Entry("Item Melee Whip");
        Assert.Equal(("Web Shooter", SemiFunc.itemType.Gun, "HeroGear/WebShooter"), (whip.itemName, whip.itemType, whip.prefab.Id));
        Assert.DoesNotContain(whip.prefab.Prefab.GetComponentsInChildren<MonoBehaviour>(true), part => part is ItemMeleeWhip or ItemMeleeWhipRing or ItemMelee or ItemBattery);
        Assert.Empty(whip.prefab.Prefab.GetComponent<PhotonView>().ObservedComponents);

        var crystal = Entry("Item Power Crystal");
        var reactor = Entry(GearContent.ReactorId);
        // The reactor holds its own Value with 2.5 times the crystal's range: 1000 to 1500 gives
        // 2500 to 3750.
        Assert.NotSame(crystal.value, reactor.value);
        Assert.Equal(("Power Crystal", "Arc Reactor", 1, false), (crystal.itemName, reactor.itemName, reactor.maxAmountInShop, reactor.physicalItem));
        Assert.Equal((crystal.value.valueMin * 2.5f, crystal.value.valueMax * 2.5f), (reactor.value.valueMin, reactor.value.valueMax));

        var entries = Stats.itemDictionary.Count;
        // A second RunManager's Awake must leave the entry count unchanged.
        new GameObject("Second Run Manager").AddComponent<RunManager>();
        Assert.Equal(entries, Stats.itemDictionary.Count);
    }

    [Fact]
    public void PricesReactorFromCrystalsAndLeavesOtherRollsToTheShop()
    {
        var crystal = Entry("Item Power Crystal");
        var crystalValue = crystal.value;
        var range = (crystalValue.valueMin, crystalValue.valueMax);
        var bought = Stats.GetItemPurchased(crystal);
        // Two crystals already bought and a shop multiplier of 2 set up the expected prices below.
        Stats.SetItemPurchase(crystal, 2);
        ShopMultiplier(ShopManager.instance) = 2f;
        crystalValue.valueMin = crystalValue.valueMax = 0f;
        try
        {
            // A raw 0 is raised to one crystal; with two bought it costs Ceil(3 x 2.5).
            Assert.Equal(8, Price(Roll(GearContent.ReactorId)));
            // A raw 1500 x 2 makes three crystals, Ceil(5 x 2.5) with the two bought.
            crystalValue.valueMin = crystalValue.valueMax = 1500f;
            Assert.Equal(13, Price(Roll(GearContent.ReactorId)));
            // The duck's 1000 to 3000, doubled by the shop, in thousands.
            Assert.InRange(Price(Roll("Item Rubber Duck")), 2, 6);

            // In a room without being master client, GetValue returns before rolling, so the price
            // stays at its default 0.
            PhotonNetwork.InRoom = true;
            Assert.Equal(0, Price(Roll(GearContent.ReactorId)));
            PhotonNetwork.IsMasterClient = true;
            var reactor = Roll(GearContent.ReactorId);
            var sent = PhotonView.Sent.Last();
            // As master in a room, the roll is made and sent to the other clients through
            // GetValueRPC. With the 1500 range still set, the price is 13.
            Assert.Equal((reactor.GetComponent<PhotonView>(), "GetValueRPC", RpcTarget.Others, 13), (sent.View, sent.Method, sent.Target, (int)sent.Parameters.Single()));
        }
        finally
        {
            (crystalValue.valueMin, crystalValue.valueMax) = range;
            Stats.SetItemPurchase(crystal, bought);
            ShopMultiplier(ShopManager.instance) = 1f;
            PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = false;
        }
    }

    private static ItemAttributes Roll(string name)
    {
        var attributes = Spawn(name);
        PlayerLoop.Run(1);
        return attributes;
    }

    [Fact]
    public void CheckoutChargesTheTruckOncePerReactor()
    {
        var crystal = Entry("Item Power Crystal");
        var duck = Entry("Item Rubber Duck");
        var (crystals, ducks) = (Stats.GetItemPurchased(crystal), Stats.GetItemPurchased(duck));
        var extraction = new GameObject("Extraction Point").AddComponent<ExtractionPoint>();
        // The charge total is shared run state, so this test starts it fresh.
        Charge = 0;

        ShopManager.instance.shoppingList.Add(Spawn(GearContent.ReactorId));
        extraction.DestroyAllPhysObjectsInShoppingList();
        // The reactor's own count is back at 0, so a later checkout cannot pay it again.
        Assert.Equal((crystals + 4, 68, 0), (Stats.GetItemPurchased(crystal), Charge, Stats.GetItemPurchased(Entry(GearContent.ReactorId))));

        // Starting from 60, one more reactor would add 68 to reach 128, yet the total is expected
        // to stop at 100; checking out only the first item must count purchases as well.
        Charge = 60;
        ShopManager.instance.shoppingList.Add(Spawn(GearContent.ReactorId));
        extraction.DestroyTheFirstPhysObjectsInShopList();
        Assert.Equal((crystals + 8, 100), (Stats.GetItemPurchased(crystal), Charge));

        ShopManager.instance.shoppingList.Add(Spawn("Item Rubber Duck"));
        extraction.DestroyAllPhysObjectsInShoppingList();
        // A duck checkout counts only the duck; crystals and charge stay as they were.
        Assert.Equal((crystals + 8, 100, ducks + 1), (Stats.GetItemPurchased(crystal), Charge, Stats.GetItemPurchased(duck)));
    }

    [Fact]
    public void WebShooterReelsInTheWebbedTargetUntilReleased()
    {
        var shooter = Spawn("Item Melee Whip").gameObject;
        // Moved away from the origin, where other tests leave spawned items that Raycast would
        // also test.
        shooter.transform.position = new Vector3(50f, 0f, 0f);
        var muzzle = Part(shooter, "Web muzzle");
        var holder = new GameObject("Player").AddComponent<PhysGrabber>();
        var grab = shooter.GetComponent<PhysGrabObject>();
        grab.grabbedLocal = true;
        grab.playerGrabbing.Add(holder);
        // A spawned shield has all that a crate has: PhysGrabObject, Rigidbody, BoxCollider and PhotonView.
        var crate = Spawn("Item Rubber Duck").gameObject;
        var body = crate.GetComponent<Rigidbody>();

        // A shot past the crate webs nothing.
        crate.transform.position = muzzle.position + new Vector3(0f, 5f, 0f);
        SemiFunc.Press(InputKey.Interact);
        PlayerLoop.Run(10);
        Assert.Equal(Vector3.zero, body.velocity);

        // Each call puts the crate at rest 5 units along the muzzle, shoots, runs ten frames and
        // measures how much closer the crate came. It then presses again and runs one frame to let
        // go.
        float Reel(float strength)
        {
            holder.grabStrength = strength;
            body.velocity = Vector3.zero;
            crate.transform.position = muzzle.position + muzzle.forward * 5f;
            SemiFunc.Press(InputKey.Interact);
            PlayerLoop.Run(10);
            var reeled = 5f - Vector3.Distance(crate.transform.position, muzzle.position);
            SemiFunc.Press(InputKey.Interact);
            PlayerLoop.Run(1);
            return reeled;
        }

        var weak = Reel(1f);
        // Doubling the holder's grabStrength must reel the crate at least 0.1 farther, but never
        // more than the full 5.
        Assert.InRange(Reel(2f), weak + 0.1f, 5f);
        Assert.True(weak > 0.1f);
        // After the last release the velocity must stay exactly the same for ten frames, so the
        // web pulls no more.
        var released = body.velocity;
        PlayerLoop.Run(10);
        Assert.Equal(released, body.velocity);
    }
}
