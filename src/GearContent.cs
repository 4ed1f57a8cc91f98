/*
 * Makes three shop items by cloning game prefabs loaded from Resources, hiding their original
 * meshes and attaching meshes that GearModels builds in code, then registering them through
 * REPOLib. The shield and web shooter are registered as network prefabs, and the Arc Reactor is
 * registered as an item built from a copy of the power crystal's Item asset. ReactorPricing
 * intercepts ItemAttributes.GetValue for the reactor and prices it from the crystal's value range.
 * ReactorCheckout wraps two ExtractionPoint methods and compares the reactor purchase count before
 * and after each call. It turns the difference into crystal purchases and truck charge, then
 * resets the count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

namespace HeroGear;

/// <summary>
/// Builds the bespoke models and registers the replacement shop items.
/// </summary>
internal static class GearContent
{
    /// <summary>
    /// Used both as the cloned GameObject's name and as the copied Item asset's name, and
    /// ReactorPricing matches on item.name, so a change here affects both.
    /// </summary>
    internal const string ReactorId = "Item Arc Reactor";
    /// <summary>
    /// Applied twice: to the copied value range in Register and to the rounded crystal price in
    /// ReactorPricing.
    /// </summary>
    internal const float PriceMultiplier = 2.5f;
    /// <summary>
    /// One reactor counts as this many crystals, both in the purchase stats and in the added truck
    /// charge.
    /// </summary>
    internal const int EnergyMultiplier = 4;

    /// <summary>
    /// Holds the power crystal's own Item, captured before the clone's item reference is swapped;
    /// pricing and checkout read its value and purchase count.
    /// </summary>
    internal static Item Crystal { get; private set; }
    /// <summary>
    /// Assigned only after every registration step has succeeded, so it also serves as the
    /// completion flag checked at the top of Register.
    /// </summary>
    internal static Item Reactor { get; private set; }

    internal static void Register()
    {
        // A call that threw earlier leaves Reactor unset, so the next call runs every step again.
        if (Reactor) return;

        // Load throws instead of returning null, so a missing template stops registration before
        // any clone is made.
        var shieldTemplate = Load("Items/Item Rubber Duck");
        var whipTemplate = Load("Items/Item Melee Whip");
        var crystalTemplate = Load("Items/Item Power Crystal");

        // Clone activates each clone itself, but parenting the clones under this inactive holder
        // keeps them out of the scene. DontDestroyOnLoad keeps them alive across scene loads while
        // they serve as prefabs.
        var holder = new GameObject("Hero Gear prefab templates");
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        // The templates are passed so GearModels can borrow their shaders when the named shaders
        // cannot be found.
        var models = new GearModels(shieldTemplate, crystalTemplate);
        var shield = Clone(shieldTemplate, holder.transform, "Item Captain America Shield");
        models.Shield(shield.transform);

        var whip = Clone(whipTemplate, holder.transform, "Item Web Shooter");
        ReplaceWhip(whip.gameObject, models);
        var crystal = Clone(crystalTemplate, holder.transform, ReactorId);

        // Instantiate makes a separate Item copy for the reactor, so later edits leave the
        // crystal's shop entry untouched.
        Crystal = crystal.item;
        crystal.item = UnityEngine.Object.Instantiate(Crystal);
        crystal.item.name = ReactorId;
        // The copied Item would still point to the crystal's value asset, so that asset is copied
        // too before scaling; otherwise the crystal's own range would be multiplied.
        crystal.item.value = UnityEngine.Object.Instantiate(Crystal.value);
        crystal.item.value.valueMin *= PriceMultiplier;
        crystal.item.value.valueMax *= PriceMultiplier;
        // The item is not physical, so ReactorCheckout has to apply the purchase instead of a
        // delivered object.
        crystal.item.maxAmountInShop = 1;
        crystal.item.maxPurchase = false;
        crystal.item.physicalItem = false;
        crystal.item.itemSecretShopType = SemiFunc.itemSecretShopType.None;
        crystal.item.disabled = false;
        crystal.item.status = Item.Status.Enabled;
        SetText(
            crystal.item,
            "Arc Reactor",
            "Adds four Power Crystals' worth of energy to the truck charger when purchased.");
        models.Reactor(crystal.transform);

        ReplaceItem(
            shield,
            "HeroGear/Shield",
            "Captain America Shield",
            "Throw it to ricochet off walls and hit whatever gets in its way.");
        ReplaceItem(
            whip,
            "HeroGear/WebShooter",
            "Web Shooter",
            "Hold to aim. Press Interact to web a target, then press it again to release. Uses your Strength upgrades.");
        whip.item.itemType = SemiFunc.itemType.Gun;

        // A null result throws, which leaves Reactor unset.
        if (Items.RegisterItem(crystal) is null)
            throw new InvalidOperationException("REPOLib could not register the Arc Reactor.");
        Reactor = crystal.item;
    }

    private static GameObject Load(string path)
    {
        var template = Resources.Load<GameObject>(path);
        if (!template) throw new InvalidOperationException($"Missing R.E.P.O. item template at {path}.");
        return template;
    }

    /// <summary>
    /// Instantiates with worldPositionStays false under the holder. Only mesh and skinned mesh
    /// renderers are hidden; other renderers and all colliders stay as they were. The icon is
    /// cleared.
    /// </summary>
    private static ItemAttributes Clone(GameObject source, Transform parent, string name)
    {
        var clone = UnityEngine.Object.Instantiate(source, parent, false);
        clone.name = name;
        clone.SetActive(true);

        foreach (var renderer in clone.GetComponentsInChildren<Renderer>(true))
        {
            if (renderer is MeshRenderer or SkinnedMeshRenderer) renderer.enabled = false;
        }

        var attributes = clone.GetComponent<ItemAttributes>();
        attributes.icon = null;
        return attributes;
    }

    /// <summary>
    /// Turns the whip template into the web shooter. The whip and its crack collider are switched
    /// off first. The whip components and battery are then taken off the PhotonView and destroyed,
    /// and a WebShooter is added and aimed at the new model's muzzle.
    /// </summary>
    private static void ReplaceWhip(GameObject template, GearModels models)
    {
        var view = template.GetComponent<PhotonView>();
        var melee = template.GetComponent<ItemMeleeWhip>();
        if (melee.whip) melee.whip.enabled = false;
        if (melee.crackHurtCollider) melee.crackHurtCollider.gameObject.SetActive(false);

        RemoveObserved(view, template.GetComponent<ItemMeleeWhipRing>());
        RemoveObserved(view, melee);
        RemoveObserved(view, template.GetComponent<ItemMelee>());
        RemoveObserved(view, template.GetComponent<ItemBattery>());

        var pivot = models.WebShooter(template.transform);
        template.AddComponent<WebShooter>().Configure(pivot, models.WebMaterial);
    }

    /// <summary>
    /// Absent components are skipped. The component is taken out of ObservedComponents before it is
    /// destroyed, so the view no longer lists a dead component.
    /// </summary>
    private static void RemoveObserved(PhotonView view, MonoBehaviour component)
    {
        if (!component) return;

        view.ObservedComponents?.Remove(component);
        // DestroyImmediate removes the component at once, before the template is registered as a
        // network prefab a few steps later.
        UnityEngine.Object.DestroyImmediate(component);
    }

    /// <summary>
    /// A null result from REPOLib throws. On success the item's prefab points to the registered
    /// object.
    /// </summary>
    private static void ReplaceItem(ItemAttributes attributes, string resourceId, string name, string description)
    {
        attributes.item.prefab = NetworkPrefabs.RegisterNetworkPrefab(resourceId, attributes.gameObject)
            ?? throw new InvalidOperationException($"REPOLib could not register the {name} prefab.");

        SetText(attributes.item, name, description);
    }

    /// <summary>
    /// Sets plain strings and nulls the localized-name field, leaving itemName as the only name on
    /// the item.
    /// </summary>
    private static void SetText(Item item, string name, string description)
    {
        item.itemName = name;
        item.itemNameLocalized = null;
        item.description = description;
    }
}

/// <summary>
/// Prices the Arc Reactor from the power-crystal value with its minimum preserved,
/// then applies the reactor price multiplier.
/// </summary>
[HarmonyPatch(typeof(ItemAttributes), "GetValue")]
internal static class ReactorPricing
{
    /// <summary>
    /// Reads ShopManager's private itemValueMultiplier through a Harmony field reference.
    /// </summary>
    private static readonly AccessTools.FieldRef<ShopManager, float> ShopMultiplier =
        AccessTools.FieldRefAccess<ShopManager, float>("itemValueMultiplier");

    /// <summary>
    /// Returns true for every other item so the original GetValue runs. For the reactor it always
    /// returns false, skipping the original. Clients that are not the host set nothing here; the
    /// host sends them the value through GetValueRPC.
    /// </summary>
    private static bool Prefix(ItemAttributes __instance, ref int ___value)
    {
        if (!__instance.item || __instance.item.name != GearContent.ReactorId) return true;
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return false;

        var shop = ShopManager.instance;
        var value = GearContent.Crystal.value;
        // Example: raw 2300 becomes 2.3, rounded up to 3 crystal units; raw 400 is lifted to 1000,
        // giving 1. If CrystalValueGet then returned 5, the price would be ceil(5 × 2.5) = 13.
        var raw = UnityEngine.Random.Range(value.valueMin, value.valueMax) * ShopMultiplier(shop);
        var crystal = shop.CrystalValueGet(Mathf.Ceil(Mathf.Max(1000f, raw) / 1000f));
        ___value = Mathf.CeilToInt(crystal * GearContent.PriceMultiplier);

        var view = __instance.GetComponent<PhotonView>();
        // The RPC is sent only in multiplayer and only when the view has a nonzero ViewID.
        if (SemiFunc.IsMultiplayer() && view && view.ViewID != 0)
            view.RPC("GetValueRPC", RpcTarget.Others, ___value);
        return false;
    }
}

/// <summary>
/// Runs after either supported shop destroyer. The reactor is not a physical item, so it must
/// be added to the same shopping-list contribution that finalizes every physical purchase.
/// </summary>
[HarmonyPatch]
internal static class ReactorCheckout
{
    /// <summary>
    /// Run stat that holds the truck charger's percentage.
    /// </summary>
    private const string ChargeKey = "chargingStationChargeTotal";
    private const int EnergyPerCrystal = 17;
    private const int MaxEnergy = 100;

    /// <summary>
    /// Patches both shop destroyers with the same prefix and postfix.
    /// </summary>
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(ExtractionPoint), "DestroyTheFirstPhysObjectsInShopList");
        yield return AccessTools.Method(typeof(ExtractionPoint), "DestroyAllPhysObjectsInShoppingList");
    }

    /// <summary>
    /// Harmony passes this snapshot of the reactor count to Postfix through __state.
    /// </summary>
    private static void Prefix(out int __state) => __state = ReactorCount();

    private static void Postfix(int __state)
    {
        // The difference is the number of reactors this call finalized; zero or less leaves
        // everything unchanged.
        var added = ReactorCount() - __state;
        if (added <= 0) return;

        var stats = StatsManager.instance;
        var crystalPurchased = stats.GetItemPurchased(GearContent.Crystal);
        // Example: a crystal count of 2 and one added reactor becomes 2 + 1 × 4 = 6.
        stats.SetItemPurchase(GearContent.Crystal, crystalPurchased + added * GearContent.EnergyMultiplier);

        // One reactor adds 1 * 17 * 4 = 68; a charge of 60 is capped at 100 rather than reaching
        // 128.
        var percentEnergy = added * EnergyPerCrystal * GearContent.EnergyMultiplier;
        stats.runStats[ChargeKey] = Math.Min(MaxEnergy, stats.runStats[ChargeKey] + percentEnergy);

        // Resetting to zero means the next Prefix snapshot starts from zero, so each reactor is
        // counted once.
        stats.SetItemPurchase(GearContent.Reactor, 0);
    }

    /// <summary>
    /// Returns 0 when the reactor is not registered or no StatsManager exists, which makes Postfix
    /// do nothing.
    /// </summary>
    private static int ReactorCount() => GearContent.Reactor && StatsManager.instance
        ? StatsManager.instance.GetItemPurchased(GearContent.Reactor)
        : 0;
}

/// <summary>
/// Contains every bespoke mesh used by the mod. Parts are independent mesh objects.
/// </summary>
internal sealed class GearModels
{
    /// <summary>
    /// Shared by every Metal material.
    /// </summary>
    private readonly Shader shader;
    private readonly Material steel;
    private readonly Material dark;
    private readonly Material red;
    private readonly Material navy;
    private readonly Material copper;
    private readonly Material blueCore;
    private readonly Material whiteCore;
    /// <summary>
    /// Built-in cube mesh reused by every Block.
    /// </summary>
    private readonly Mesh box;

    internal Material WebMaterial { get; }

    internal GearModels(GameObject shield, GameObject crystal)
    {
        shader = Shader.Find("Standard") ?? shield.GetComponentsInChildren<MeshRenderer>(true)
            .First(renderer => renderer.sharedMaterial).sharedMaterial.shader;
        steel = Metal(new Color32(193, 208, 219, 255), 0.72f);
        dark = Metal(new Color32(30, 35, 45, 255), 0.62f);
        red = Metal(new Color32(174, 28, 39, 255), 0.6f);
        navy = Metal(new Color32(21, 54, 95, 255), 0.52f);
        copper = Metal(new Color32(145, 90, 52, 255), 0.7f);
        blueCore = Metal(new Color32(48, 190, 255, 255), 0.2f, 2f);
        whiteCore = Metal(new Color32(204, 246, 255, 255), 0.16f, 1.8f);

        var webShader = Shader.Find("Sprites/Default")
            ?? crystal.GetComponentInChildren<MeshRenderer>(true).sharedMaterial.shader;
        WebMaterial = new Material(webShader) { color = new Color(0.91f, 0.97f, 1f, 1f) };

        // Only the temporary GameObject is destroyed; the cube's shared mesh reference is kept.
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.SetActive(false);
        box = cube.GetComponent<MeshFilter>().sharedMesh;
        UnityEngine.Object.Destroy(cube);
    }

    /// <summary>
    /// Each part is a lathed profile of (radius, depth) rings along Z. Adjacent rings share edge
    /// points, so the surfaces meet. For example, the outer red ring ends at (0.397, 0.059), where
    /// the silver ring begins.
    /// </summary>
    internal void Shield(Transform template)
    {
        var modelRoot = ModelRoot(template, "Shield", new Vector3(0.78f, 0.73f, 0.78f));

        Part(modelRoot, "Forged rim and back", Radial(64,
            (0f, 0.001f),
            (0.46f, 0.001f),
            (0.50f, -0.010f),
            (0.50f, -0.085f),
            (0.45f, -0.130f),
            (0f, -0.150f)),
            steel);

        Part(modelRoot, "Outer red ring", Radial(64,
            (0.397f, 0.059f), (0.469f, 0.021f), (0.482f, 0.002f)), red);
        Part(modelRoot, "Brushed silver ring", Radial(64,
            (0.322f, 0.094f), (0.397f, 0.059f)), steel);
        Part(modelRoot, "Inner red ring", Radial(64,
            (0.247f, 0.119f), (0.322f, 0.094f)), red);
        Part(modelRoot, "Blue center", Radial(64,
            (0f, 0.145f), (0.247f, 0.119f)), navy);
        // Ten sides with every odd vertex pulled in to 43% radius give a five-pointed star.
        Part(modelRoot, "Raised star", Radial(10,
            new[] { (0f, 0.163f), (0.178f, 0.145f), (0.178f, 0.125f) }, star: true), steel);

        Part(modelRoot, "Rear plate", Radial(24,
            (0f, -0.139f), (0.34f, -0.139f), (0.34f, -0.161f), (0f, -0.161f)), dark);
        Block(modelRoot, "Grip", new(-0.160f, 0f, -0.210f), new(0.082f, 0.34f, 0.14f), dark);
        Block(modelRoot, "Forearm strap", new(0.170f, 0f, -0.198f), new(0.068f, 0.39f, 0.12f), dark);
    }

    /// <summary>
    /// Returns the empty muzzle transform at the front, which ReplaceWhip passes to
    /// WebShooter.Configure as the pivot.
    /// </summary>
    internal Transform WebShooter(Transform template)
    {
        var modelRoot = ModelRoot(template, "Web Shooter", new Vector3(0.45f, 0.45f, 0.78f));

        Block(modelRoot, "Wrist cuff", new(0f, -0.080f, -0.140f), new(0.790f, 0.600f, 0.500f), dark);
        Block(modelRoot, "Rear collar", new(0f, -0.090f, -0.370f), new(0.900f, 0.680f, 0.100f), steel);

        Block(modelRoot, "Top housing", new(0f, 0.160f, -0.080f), new(0.660f, 0.270f, 0.670f), red);
        Block(modelRoot, "Front plate", new(0f, 0.120f, 0.290f), new(0.710f, 0.360f, 0.120f), steel);
        Part(modelRoot, "Emitter", Radial(16,
            (0f, 0.100f), (0.087f, 0.100f), (0.140f, 0.050f), (0.140f, 0f), (0f, 0f)),
            dark, new(0f, 0.120f, 0.320f));
        Part(modelRoot, "Emitter light", Radial(16,
            (0f, 0.103f), (0.054f, 0.103f)),
            whiteCore, new(0f, 0.120f, 0.320f));

        // The cartridge and indicator are placed once on each side, mirrored across X.
        foreach (var side in new[] { -0.284f, 0.284f })
        {
            Block(modelRoot, "Cartridge", new(side, 0.067f, 0.068f), new(0.115f, 0.200f, 0.460f), dark);
            Block(modelRoot, "Charge indicator", new(side, 0.177f, 0.040f), new(0.045f, 0.032f, 0.280f), blueCore);
        }

        var muzzle = new GameObject("Web muzzle").transform;
        muzzle.SetParent(modelRoot, false);
        muzzle.localPosition = new(0f, 0.120f, 0.450f);
        return muzzle;
    }

    internal void Reactor(Transform template)
    {
        var modelRoot = ModelRoot(template, "Arc Reactor", new Vector3(0.65f, 0.65f, 0.65f));
        Part(modelRoot, "Machined casing", Radial(32,
            (0f, 0.110f), (0.340f, 0.110f), (0.450f, 0.080f), (0.490f, 0.018f),
            (0.490f, -0.170f), (0.400f, -0.230f), (0f, -0.230f)), dark);
        Part(modelRoot, "Polished face", Radial(32,
            (0.310f, 0.119f), (0.390f, 0.116f), (0.440f, 0.080f)), steel);
        Part(modelRoot, "Containment ring", Radial(48,
            (0.190f, 0.124f), (0.280f, 0.124f), (0.310f, 0.110f)), blueCore);
        // Three sides make the core a triangular prism rather than a disc.
        Part(modelRoot, "Central core", Radial(3,
            (0f, 0.145f), (0.161f, 0.145f), (0.169f, 0.112f)), whiteCore);
        // The 180° turn about Y makes the rear ring face backward.
        Part(modelRoot, "Rear ring", Radial(32,
            (0.240f, 0.237f), (0.370f, 0.237f), (0.400f, 0.218f)), steel,
            rotation: Quaternion.Euler(0f, 180f, 0f));

        // Eight windings placed every 45° about Z, with the rotation applied to both position and
        // orientation. At index 2 (90°), (0, 0.385, 0.078) becomes (-0.385, 0, 0.078).
        for (var index = 0; index < 8; index++)
        {
            var rotation = Quaternion.Euler(0f, 0f, index * 45f);
            Block(modelRoot, "Copper winding", rotation * new Vector3(0f, 0.385f, 0.078f),
                new(0.087f, 0.115f, 0.105f), copper, rotation);
        }
    }

    /// <summary>
    /// Properties are set only when the shader has them, so a fallback shader still works. Emission
    /// is the color scaled by the factor; blueCore uses 2×.
    /// </summary>
    private Material Metal(Color color, float metallic, float emission = 0f)
    {
        var material = new Material(shader) { color = color };
        if (material.HasProperty("_Metallic")) material.SetFloat("_Metallic", metallic);
        if (material.HasProperty("_Glossiness")) material.SetFloat("_Glossiness", 0.42f);
        if (emission > 0 && material.HasProperty("_EmissionColor"))
        {
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", color * emission);
        }
        return material;
    }

    /// <summary>
    /// The unit cube is scaled after placement, so scale is the block's full size in the root's
    /// local units.
    /// </summary>
    private void Block(Transform root, string name, Vector3 position, Vector3 scale, Material material, Quaternion? rotation = null)
    {
        Part(root, name, box, material, position, rotation).localScale = scale;
    }

    /// <summary>
    /// The layer is copied from the root, so parts share the item's layer.
    /// </summary>
    private static Transform Part(Transform root, string name, Mesh mesh, Material material,
        Vector3 position = default, Quaternion? rotation = null)
    {
        var part = new GameObject(name) { layer = root.gameObject.layer };
        part.transform.SetParent(root, false);
        part.transform.SetLocalPositionAndRotation(position, rotation ?? Quaternion.identity);
        part.AddComponent<MeshFilter>().sharedMesh = mesh;
        part.AddComponent<MeshRenderer>().sharedMaterial = material;
        return part.transform;
    }

    private static Mesh Radial(int sides, params (float Radius, float Depth)[] profile) =>
        Radial(sides, profile, star: false);

    /// <summary>
    /// Vertices are stored ring by ring, with index ring × sides + i. The 0.25-turn offset puts the
    /// first vertex at +Y; with 4 sides the angles are 90°, 180°, 270° and 360°. Each pair of
    /// adjacent rings is joined by two triangles per side.
    /// </summary>
    private static Mesh Radial(int sides, (float Radius, float Depth)[] profile, bool star)
    {
        var vertices = new List<Vector3>(sides * profile.Length);
        var triangles = new List<int>();
        foreach (var ring in profile)
        {
            for (var i = 0; i < sides; i++)
            {
                var angle = ((i / (float)sides) + 0.25f) * Mathf.PI * 2f;
                var circleRadius = star && i % 2 == 1 ? ring.Radius * 0.43f : ring.Radius;
                vertices.Add(new(Mathf.Cos(angle) * circleRadius, Mathf.Sin(angle) * circleRadius, ring.Depth));
            }
        }

        for (var ring = 0; ring < profile.Length - 1; ring++)
        {
            for (var i = 0; i < sides; i++)
            {
                var next = (i + 1) % sides;
                var a = ring * sides + i;
                var b = ring * sides + next;
                var c = a + sides;
                var d = b + sides;

                // A triangle is emitted only when the ring it borrows two vertices from has a
                // nonzero radius. At a zero-radius ring, where those vertices collapse to one
                // point, each quad becomes a single fan triangle. A profile with one ring yields
                // no triangles.
                if (profile[ring + 1].Radius > 0) triangles.AddRange(new[] { a, c, d });
                if (profile[ring].Radius > 0) triangles.AddRange(new[] { a, d, b });
            }
        }

        var mesh = new Mesh { name = "Hero Gear radial profile" };
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Measures enabled, non-trigger box colliders in template space and fits the model root to
    /// them. The root is centered on the bounds only when the squared size exceeds 0.01. Scale is
    /// the per-axis maximum of the bounds and 80% of the fallback, or the fallback alone when there
    /// are no colliders. Example: bounds (0.3, 0.5, 0.2) against the shield's (0.624, 0.584, 0.624)
    /// gives (0.624, 0.584, 0.624).
    /// </summary>
    private static Transform ModelRoot(Transform template, string name, Vector3 fallback)
    {
        var bounds = default(Bounds);
        var foundCollider = false;
        foreach (var collider in template.GetComponentsInChildren<BoxCollider>(true))
        {
            if (collider.isTrigger || !collider.enabled) continue;
            // Maps collider space into template space, so nested colliders with their own
            // transforms are measured correctly.
            var toTemplate = template.worldToLocalMatrix * collider.transform.localToWorldMatrix;
            for (var corner = 0; corner < 8; corner++)
            {
                var signs = new Vector3(
                    (corner & 1) == 0 ? -1 : 1,
                    (corner & 2) == 0 ? -1 : 1,
                    (corner & 4) == 0 ? -1 : 1);
                var point = toTemplate.MultiplyPoint3x4(collider.center + Vector3.Scale(collider.size * 0.5f, signs));
                // The first corner seeds the bounds; starting from default would wrongly include
                // the origin.
                if (!foundCollider) bounds = new(point, Vector3.zero);
                else bounds.Encapsulate(point);
                foundCollider = true;
            }
        }

        var root = new GameObject(name + " model") { layer = template.gameObject.layer }.transform;
        root.SetParent(template, false);
        if (foundCollider && bounds.size.sqrMagnitude > 0.01f) root.localPosition = bounds.center;
        root.localScale = foundCollider ? Vector3.Max(bounds.size, fallback * 0.8f) : fallback;
        return root;
    }
}
