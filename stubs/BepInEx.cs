// Stand-in for BepInEx: the plug-in base class, its attributes, and the loader's part that starts
// each plug-in of an assembly.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx;

public abstract class BaseUnityPlugin : MonoBehaviour { }

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string guid, string name, string version) { }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency : Attribute
{
    public BepInDependency(string guid, string minimumVersion) { }
}

public static class Chainloader
{
    public static void Load(Assembly assembly)
    {
        var manager = new GameObject("BepInEx_Manager");
        foreach (var type in assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin))))
            manager.AddComponent(type);
    }
}
