// Stand-in for the Unity engine's object model: objects, game objects, components, transforms and
// behaviours, with the messages Unity sends them, and the frame loop that the host runs. A plain
// bookkeeping of objects so that the plug-in's code runs and its results can be read; not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;

    public virtual string name { get; set; }
    public HideFlags hideFlags;

    public static implicit operator bool(Object target) => target is not null && !target.destroyed;

    /// <summary>
    /// Carried out at the end of the frame, as in Unity.
    /// </summary>
    public static void Destroy(Object target) => Engine.PendingDestroys.Add(target);

    public static void DestroyImmediate(Object target) => target.DestroyNow();

    /// <summary>
    /// No level is ever unloaded here, so every object already outlives the level it was made in.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
    }

    internal virtual void DestroyNow() => destroyed = true;
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
        Engine.Objects.Add(this);
    }

    public Transform transform { get; }
    public int layer;
    public string tag = "Untagged";

    /// <summary>
    /// Sends Awake before it returns, as Unity does for an active object.
    /// </summary>
    public T AddComponent<T>() where T : Component
    {
        T component = (T)Activator.CreateInstance(typeof(T), true);
        component.gameObject = this;
        components.Add(component);
        Engine.Send(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        GameObject primitive = new GameObject(type.ToString());
        primitive.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
        primitive.AddComponent<MeshRenderer>();
        primitive.AddComponent<BoxCollider>();
        return primitive;
    }

    internal override void DestroyNow()
    {
        if (destroyed) return;
        foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
        foreach (Component component in components.ToArray()) component.DestroyNow();
        transform.SetParent(null, false);
        Engine.Objects.Remove(this);
        base.DestroyNow();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    /// <summary>
    /// Fills the list with this object's components of that type and its descendants'. Every object
    /// here is active, so includeInactive changes nothing.
    /// </summary>
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
    {
        result.Clear();
        Collect(transform, result);
    }

    private static void Collect<T>(Transform from, List<T> result)
    {
        result.AddRange(from.gameObject.components.OfType<T>());
        foreach (Transform child in from.children) Collect(child, result);
    }

    internal override void DestroyNow()
    {
        if (destroyed) return;
        base.DestroyNow();
        gameObject.components.Remove(this);
        if (this is MonoBehaviour) Engine.Send(this, "OnDestroy");
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool started;
}

public sealed class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    internal Transform()
    {
    }

    public Transform parent { get; private set; }

    public Vector3 position => parent ? parent.TransformPoint(localPosition) : localPosition;
    public Quaternion rotation => parent ? parent.rotation * localRotation : localRotation;
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays) SetPositionAndRotation(worldPosition, worldRotation);
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
    {
        localPosition = parent ? parent.InverseTransformPoint(position) : position;
        localRotation = parent ? Quaternion.Inverse(parent.rotation) * rotation : rotation;
    }

    /// <summary>
    /// Follows a path of child names separated by '/'.
    /// </summary>
    public Transform Find(string path)
    {
        Transform found = this;
        foreach (string childName in path.Split('/'))
        {
            found = found.children.Find(child => child.name == childName);
            if (!found) return null;
        }
        return found;
    }

    public Vector3 TransformPoint(Vector3 point)
    {
        Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
        return parent ? parent.TransformPoint(inParent) : inParent;
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        Vector3 inParent = parent ? parent.InverseTransformPoint(point) : point;
        Vector3 scaled = Quaternion.Inverse(localRotation) * (inParent - localPosition);
        return new Vector3(scaled.x / localScale.x, scaled.y / localScale.y, scaled.z / localScale.z);
    }
}

public static class Time
{
    public static float unscaledTime { get; internal set; }
    public static int frameCount { get; internal set; }
}

/// <summary>
/// The frame loop, run by the host in place of the engine's own (not Unity API).
/// </summary>
public static class Engine
{
    public const int FramesPerSecond = 60;

    internal static readonly List<GameObject> Objects = new List<GameObject>();
    internal static readonly List<Object> PendingDestroys = new List<Object>();

    /// <summary>
    /// One frame: Start for behaviours that have not started, Update, a render by every enabled
    /// camera, then the destroys asked for during the frame.
    /// </summary>
    public static void Frame()
    {
        Time.frameCount++;
        Time.unscaledTime = (float)Time.frameCount / FramesPerSecond;

        foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
        {
            if (!behaviour || !behaviour.enabled || behaviour.started) continue;
            behaviour.started = true;
            Send(behaviour, "Start");
        }
        foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
        {
            if (behaviour && behaviour.enabled && behaviour.started) Send(behaviour, "Update");
        }
        foreach (Camera camera in Live<Camera>())
        {
            if (camera && camera.enabled) camera.Render();
        }

        while (PendingDestroys.Count > 0)
        {
            Object[] batch = PendingDestroys.ToArray();
            PendingDestroys.Clear();
            foreach (Object target in batch) target.DestroyNow();
        }
    }

    /// <summary>
    /// Unloads everything, so that the next level starts from an empty scene at frame 0.
    /// </summary>
    public static void Reset()
    {
        foreach (GameObject target in Objects.ToArray()) target.DestroyNow();
        PendingDestroys.Clear();
        Time.frameCount = 0;
        Time.unscaledTime = 0f;
        QualitySettings.shadows = ShadowQuality.All;
    }

    internal static List<T> Live<T>() => Objects.SelectMany(target => target.components).OfType<T>().ToList();

    /// <summary>
    /// Calls the instance method of that name without parameters, if the component has one, as Unity
    /// sends its messages.
    /// </summary>
    internal static void Send(Component target, string message)
    {
        MethodInfo method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}
