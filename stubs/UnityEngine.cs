// Stand-in for the Unity engine, which cannot be had here: only the members that the plug-in, the
// example and the tests use, over a plain in-process scene and frame loop. Nothing renders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

public class Object
{
    internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    internal bool destroyed;

    public virtual string name { get; set; }

    public static implicit operator bool(Object target) => target is not null && !target.destroyed;

    /// <summary>
    /// Empty in this stub, unlike Unity, where it keeps the object alive when a new scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }

    /// <summary>
    /// Destroys at once in this stub, unlike Unity, which waits until the end of the current frame.
    /// </summary>
    public static void Destroy(Object target) => DestroyImmediate(target);

    public static void DestroyImmediate(Object target)
    {
        if (target is Component component) component.gameObject.components.Remove(component);
        if (target is GameObject gameObject)
        {
            (gameObject.transform.parent?.children ?? Transform.roots).Remove(gameObject.transform);
            foreach (var part in gameObject.GetComponentsInChildren<Component>(true)) part.destroyed = part.gameObject.destroyed = true;
        }
        target.destroyed = true;
    }

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

    public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
    {
        if (original is not GameObject source)
        {
            // The copy of a ScriptableObject here is shallow, so its lists and arrays stay shared
            // with the original; Unity serializes them into the copy anew.
            var asset = (T)original.MemberwiseClone();
            asset.name += "(Clone)";
            return asset;
        }

        var copies = new Dictionary<Object, Object>();
        var root = Copy(source, parent, copies);
        root.name += "(Clone)";
        // As in Unity, only public and [SerializeField] fields are copied, and references into the
        // copied hierarchy are pointed at the copies.
        foreach (var (from, to) in copies.Where(pair => pair.Key is Component))
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField))) field.SetValue(to, Remap(field.GetValue(from), copies));
                }
            }
        }
        root.Wake();
        return (T)(Object)root;
    }

    private static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
        copy.transform.SetParent(parent, false);
        copies[source] = copy;
        copies[source.transform] = copy.transform;
        foreach (var component in source.components.Skip(1))
            copies[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
        foreach (var child in source.transform.children) Copy(child.gameObject, copy.transform, copies);
        return copy;
    }

    private static object Remap(object value, Dictionary<Object, Object> copies)
    {
        if (value is Object original) return copies.GetValueOrDefault(original, original);
        // Arrays and non-generic lists come back as they are, so the clone shares them; Unity
        // copies serialized arrays and remaps the references inside them.
        if (value is not IList list || !value.GetType().IsGenericType) return value;
        var copy = (IList)Activator.CreateInstance(value.GetType());
        foreach (var item in list) copy.Add(Remap(item, copies));
        return copy;
    }
}

public enum PrimitiveType { Cube }

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    public int layer;

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        transform = (Transform)Attach(new Transform());
        transform.SetParent(null, false);
    }

    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        activeSelf = value;
        // Only Awake runs on activation here, while Unity also sends OnEnable and OnDisable.
        Wake();
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return [];
        return components.OfType<T>()
            .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
            .ToArray();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = Attach((Component)Activator.CreateInstance(type, true));
        if (activeInHierarchy) Awaken(component);
        return component;
    }

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var cube = new GameObject(type.ToString());
        cube.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Cube" };
        cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        cube.AddComponent<BoxCollider>();
        return cube;
    }

    internal Component Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    internal void Wake()
    {
        if (!activeInHierarchy) return;
        foreach (var component in components.ToArray()) Awaken(component);
        foreach (var child in transform.children.ToArray()) child.gameObject.Wake();
    }

    private static void Awaken(Component component)
    {
        if (component.awoken) return;
        component.awoken = true;
        Call(component, "Awake");
    }

    internal static void Call(Component target, string method) =>
        target.GetType().GetMethod(method, Members)?.Invoke(target, null);
}

public class Component : Object
{
    internal bool awoken, started;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();

    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour { }

public class ScriptableObject : Object { }

public sealed class Sprite : Object { }

public class Renderer : Component
{
    public bool enabled = true;
    public Material sharedMaterial;
}

public sealed class MeshRenderer : Renderer { }

public sealed class SkinnedMeshRenderer : Renderer { }

public sealed class LineRenderer : Renderer
{
    public Vector3[] positions = [];
    public float widthMultiplier = 1f;

    public int positionCount
    {
        get => positions.Length;
        set => Array.Resize(ref positions, value);
    }

    public void SetPosition(int index, Vector3 position) => positions[index] = position;
}

public sealed class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;
}

public sealed class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;
}

public enum ForceMode { Force }

public sealed class Rigidbody : Component
{
    public Vector3 velocity;
    public float mass = 1f;

    public void AddForce(Vector3 force, ForceMode mode) => velocity += force * (PlayerLoop.FixedStep / mass);
}

public sealed class Transform : Component
{
    internal static readonly List<Transform> roots = new();
    internal readonly List<Transform> children = new();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent { get; private set; }

    internal static IEnumerable<T> Live<T>() => roots.ToArray().SelectMany(root => root.GetComponentsInChildren<T>(false));

    public Matrix4x4 localToWorldMatrix
    {
        get
        {
            var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
            return parent ? parent.localToWorldMatrix * local : local;
        }
    }

    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

    public Vector3 position
    {
        get => localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
        set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
    }

    public Quaternion rotation => parent ? parent.rotation * localRotation : localRotation;
    public Vector3 forward => rotation * Vector3.forward;

    // Every caller keeps the local pose, so worldPositionStays is always false here.
    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        (parent?.children ?? roots).Remove(this);
        parent = newParent;
        (parent?.children ?? roots).Add(this);
    }

    public void SetLocalPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        localPosition = position;
        localRotation = rotation;
    }

    public Vector3 InverseTransformPoint(Vector3 point) => worldToLocalMatrix.MultiplyPoint3x4(point);
}

public struct RaycastHit
{
    public Collider collider;
    public float distance;
}

public static class Physics
{
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        direction = direction.normalized;
        foreach (var box in Transform.Live<BoxCollider>())
        {
            // Triggers and every collider that is not a box are never hit here, and layers are
            // ignored; Unity's raycasts hit triggers unless queriesHitTriggers is turned off.
            if (!box.enabled || box.isTrigger) continue;
            // In the box's own space the box is axis aligned, and a step along the ray is still one
            // world unit, so the slab test gives world distances.
            N.Vector3 start = box.transform.InverseTransformPoint(origin) - box.center;
            N.Vector3 step = box.transform.InverseTransformPoint(origin + direction) - box.center - (Vector3)start;
            N.Vector3 half = box.size * 0.5f;
            var (near, far) = ((-half - start) / step, (half - start) / step);
            var low = N.Vector3.Min(near, far);
            var high = N.Vector3.Max(near, far);
            var enter = MathF.Max(low.X, MathF.Max(low.Y, low.Z));
            var exit = MathF.Min(high.X, MathF.Min(high.Y, high.Z));
            // A box that holds the origin or lies behind it has enter below 0.
            if (enter < 0 || enter > exit || enter > maxDistance || hitInfo.collider && enter >= hitInfo.distance) continue;
            hitInfo = new RaycastHit { collider = box, distance = enter };
        }
        return hitInfo.collider;
    }
}

// Stand-in for the engine's player loop, which the host runs a frame at a time.
public static class PlayerLoop
{
    internal const float FixedStep = 0.02f;

    public static int frame { get; private set; }

    public static void Run(int frames)
    {
        for (var i = 0; i < frames; i++, frame++)
        {
            var live = Transform.Live<Component>().ToArray();
            var scripts = live.OfType<MonoBehaviour>().ToArray();
            foreach (var script in scripts.Where(script => script.enabled && !script.started))
            {
                script.started = true;
                GameObject.Call(script, "Start");
            }
            Call(scripts, "FixedUpdate");
            // Bodies move by their velocity alone, one fixed step per frame, with no gravity, drag
            // or collisions; a Unity Rigidbody falls by default, is stopped by colliders and may
            // take several fixed steps in one frame or none.
            foreach (var body in live.OfType<Rigidbody>().Where(body => body)) body.transform.position += body.velocity * FixedStep;
            Call(scripts, "Update");
        }
    }

    private static void Call(MonoBehaviour[] scripts, string method)
    {
        foreach (var script in scripts.Where(script => script && script.enabled && script.gameObject.activeInHierarchy)) GameObject.Call(script, method);
    }
}

// Nothing renders here, so no mesh data is kept.
public sealed class Mesh : Object
{
    public void SetVertices(List<Vector3> inVertices) { }

    public void SetTriangles(List<int> inTriangles, int submesh) { }

    public void RecalculateNormals() { }

    public void RecalculateBounds() { }
}

public sealed class Shader : Object
{
    internal string[] properties;

    public static Shader Find(string name) => name switch
    {
        "Standard" => new Shader { name = name, properties = ["_Color", "_Metallic", "_Glossiness", "_EmissionColor"] },
        "Sprites/Default" => new Shader { name = name, properties = ["_Color"] },
        _ => null,
    };
}

// Nothing renders here, so only the shader's property names are kept.
public sealed class Material(Shader shader) : Object
{
    public Shader shader = shader;
    /// <summary>
    /// A plain field that SetColor never touches, while Unity's color reads and writes the _Color
    /// property.
    /// </summary>
    public Color color;

    public bool HasProperty(string property) => shader.properties.Contains(property);

    public void SetFloat(string property, float value) { }

    public void SetColor(string property, Color value) { }

    public void EnableKeyword(string keyword) { }
}

public static class Resources
{
    internal static readonly Dictionary<string, Object> assets = new();

    public static T Load<T>(string path) where T : Object => assets.GetValueOrDefault(path) as T;
}

public static class Random
{
    private static readonly System.Random random = new();

    /// <summary>
    /// The maximum is never returned here, because NextDouble stays below 1, though Unity's float
    /// Range can return it.
    /// </summary>
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
}

public static class Mathf
{
    public const float PI = MathF.PI;

    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Max(float a, float b) => MathF.Max(a, b);
    public static float Ceil(float f) => MathF.Ceiling(f);
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public static Vector3 zero => default;
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 forward => new(0f, 0f, 1f);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(sqrMagnitude);
    /// <summary>
    /// A zero vector gives NaN components here; Unity returns the zero vector for one too short to
    /// normalize.
    /// </summary>
    public Vector3 normalized => this / magnitude;

    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Min(Vector3 a, Vector3 b) => N.Vector3.Min(a, b);
    public static Vector3 Max(Vector3 a, Vector3 b) => N.Vector3.Max(a, b);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
    public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
    public static Vector3 operator *(Vector3 a, float d) => (N.Vector3)a * d;
    public static Vector3 operator /(Vector3 a, float d) => (N.Vector3)a / d;
    public static implicit operator N.Vector3(Vector3 v) => new(v.x, v.y, v.z);
    public static implicit operator Vector3(N.Vector3 v) => new(v.X, v.Y, v.Z);
}

public struct Quaternion
{
    internal N.Quaternion value;

    public static Quaternion identity => new() { value = N.Quaternion.Identity };

    // Yaw, pitch, roll applies Z first, then X, then Y: Unity's order.
    public static Quaternion Euler(float x, float y, float z) =>
        new() { value = N.Quaternion.CreateFromYawPitchRoll(y * Mathf.PI / 180f, x * Mathf.PI / 180f, z * Mathf.PI / 180f) };

    public static Quaternion operator *(Quaternion a, Quaternion b) => new() { value = a.value * b.value };
    public static Vector3 operator *(Quaternion rotation, Vector3 point) => N.Vector3.Transform(point, rotation.value);
}

// Held as System.Numerics' row-vector matrix, the transpose of Unity's, so products swap order.
public struct Matrix4x4
{
    internal N.Matrix4x4 value;

    public Matrix4x4 inverse
    {
        get
        {
            N.Matrix4x4.Invert(value, out var inverted);
            return new Matrix4x4 { value = inverted };
        }
    }

    public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => new()
    {
        value = N.Matrix4x4.CreateScale(scale) * N.Matrix4x4.CreateFromQuaternion(rotation.value) * N.Matrix4x4.CreateTranslation(position),
    };

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new() { value = b.value * a.value };

    public Vector3 MultiplyPoint3x4(Vector3 point) => N.Vector3.Transform(point, value);
}

public struct Bounds(Vector3 center, Vector3 size)
{
    public Vector3 center = center, size = size;

    public void Encapsulate(Vector3 point)
    {
        var min = Vector3.Min(center - size * 0.5f, point);
        var max = Vector3.Max(center + size * 0.5f, point);
        center = (min + max) * 0.5f;
        size = max - min;
    }
}

public struct Color(float r, float g, float b, float a)
{
    public float r = r, g = g, b = b, a = a;

    public static Color operator *(Color c, float d) => new(c.r * d, c.g * d, c.b * d, c.a * d);
}

public struct Color32(byte r, byte g, byte b, byte a)
{
    public byte r = r, g = g, b = b, a = a;

    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}
