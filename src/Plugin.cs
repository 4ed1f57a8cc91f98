using BepInEx;
using HarmonyLib;

namespace HeroGear;

/// <summary>
/// Applies the mod's Harmony patches.
/// </summary>
[BepInPlugin(Id, "Hero Gear", "0.1.0")]
[BepInDependency("REPOLib", "4.5.0")]
public sealed class HeroGearPlugin : BaseUnityPlugin
{
    internal const string Id = "hero.gear.repo";

    /// <summary>
    /// PatchAll applies every HarmonyPatch class in this assembly.
    /// </summary>
    private void Awake() => new Harmony(Id).PatchAll();
}

/// <summary>
/// Runs before REPOLib's own patch on RunManager.Awake and registers the gear for the active run manager.
/// </summary>
[HarmonyPatch(typeof(RunManager), "Awake")]
[HarmonyBefore("REPOLib")]
internal static class RegisterOnBoot
{
    private static void Postfix(RunManager __instance)
    {
        // Only the live singleton registers the gear; any other RunManager instance that wakes is
        // ignored.
        if (RunManager.instance != __instance) return;

        GearContent.Register();
    }
}
