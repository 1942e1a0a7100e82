// Stand-in for the Unity engine's object model (UnityEngine): objects, game objects, components,
// transforms, Resources and the player loop that runs one frame. It holds state only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal static readonly List<Object> Live = [];
    private bool _destroyed;

    public Object() => Live.Add(this);

    public virtual string name { get; set; }

    /// <summary>Destroys at once; a destroyed object compares equal to null.</summary>
    public static void Destroy(Object obj)
    {
        // Unity defers the actual destruction until after the current Update loop; here OnDestroy
        // runs and the object reads as null before Destroy returns.
        if (obj) obj.OnDestroyed();
    }

    /// <summary>
    /// Does nothing here; Unity keeps the object alive across scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }

    internal virtual void OnDestroyed()
    {
        _destroyed = true;
        Live.Remove(this);
    }

    public static implicit operator bool(Object obj) => obj is not null && !obj._destroyed;

    public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => other is Object obj ? this == obj : other is null && !this;

    public override int GetHashCode() => base.GetHashCode();
}

public sealed class GameObject : Object
{
    private readonly List<Component> _components = [];

    public GameObject(string name)
    {
        this.name = name;
        // Every object gets a RectTransform in this stub, where Unity's constructor gives a plain
        // Transform.
        transform = AddComponent<RectTransform>();
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
    public int layer { get; set; }

    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component
    {
        var component = (T)Activator.CreateInstance(typeof(T), true);
        component.gameObject = this;
        _components.Add(component);
        // Awake runs even on an inactive object here; Unity waits until the object first becomes
        // active.
        Engine.Call(component, "Awake");
        return component;
    }

    public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

    internal void Remove(Component component) => _components.Remove(component);

    internal override void OnDestroyed()
    {
        base.OnDestroyed();
        foreach (var child in transform.children.ToList()) child.gameObject.OnDestroyed();
        foreach (var component in _components.ToList()) component.OnDestroyed();
        transform.SetParent(null);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

    public bool TryGetComponent<T>(out T component) where T : Component => (component = GetComponent<T>()) != null;

    /// <summary>This object first, then its children depth first.</summary>
    public T GetComponentInChildren<T>() where T : Component =>
        GetComponent<T>() ?? transform.children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);

    internal override void OnDestroyed()
    {
        base.OnDestroyed();
        gameObject.Remove(this);
        Engine.Call(this, "OnDestroy");
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = [];

    public Transform parent { get; private set; }
    public Vector3 position { get; set; }

    /// <summary>
    /// worldPositionStays is ignored and position never changes, unlike Unity, which keeps or
    /// resets the world position as asked.
    /// </summary>
    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; }
    public Vector2 anchorMax { get; set; }
    public Vector2 pivot { get; set; }
    public Vector2 sizeDelta { get; set; }
    public Vector2 anchoredPosition { get; set; }
}

public class MonoBehaviour : Component
{
    internal bool started;
}

public static class Resources
{
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
}

/// <summary>
/// The player loop: each RunFrame calls Start once before a behaviour's first Update, then Update on
/// every behaviour whose object is active with all its parents, then LateUpdate on the same.
/// </summary>
public static class Engine
{
    public static void RunFrame()
    {
        foreach (var step in new[] { "Update", "LateUpdate" })
        {
            foreach (var behaviour in Object.Live.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour || !behaviour.gameObject.activeInHierarchy) continue;
                if (step == "Update" && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
                Call(behaviour, step);
            }
        }
    }

    internal static void Call(object target, string method) => target.GetType()
        .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
        ?.Invoke(target, null);
}
