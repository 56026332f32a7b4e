// A stand-in for the Unity engine: objects, components, the scene and its frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public sealed class DisallowMultipleComponent : Attribute { }

    public sealed class HideInInspector : Attribute { }

    public class Object
    {
        /// <summary>
        /// Equality here is reference identity only, while Unity's == also counts a destroyed
        /// object as equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) { return ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !ReferenceEquals(a, b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            scene.Add(this);
        }

        public string name { get; }
        public Transform transform { get; private set; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform replacement)
            {
                components.Remove(transform);
                transform = replacement;
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        internal static IEnumerable<T> All<T>() { return scene.SelectMany(g => g.components.OfType<T>()); }

        internal void Send(string message)
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Call(message, false);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T GetComponentInParent<T>()
        {
            for (GameObject g = gameObject; g != null; g = g.transform.parent?.gameObject)
            {
                T component = g.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
    }

    public sealed class RectTransform : Transform
    {
        public Rect rect;
        public Vector2 anchoredPosition;
        public Vector3 lossyScale = new Vector3(1, 1, 1);

        internal Rect ScreenRect()
        {
            return new Rect(position.x + rect.x * lossyScale.x, position.y + rect.y * lossyScale.y,
                rect.width * lossyScale.x, rect.height * lossyScale.y);
        }
    }

    public class Renderer : Component
    {
        private bool visible;

        // Set by the host; a change tells the behaviours, as the camera starting or stopping to see it.
        public bool isVisible
        {
            get { return visible; }
            // Unity's Renderer.isVisible has no setter and changes only as cameras see the object;
            // here the host sets it, and setting the value it already has sends nothing.
            set
            {
                if (value == visible) return;
                visible = value;
                gameObject.Send(value ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }
    }

    public class MonoBehaviour : Component
    {
        private sealed class Pending
        {
            internal string Name;
            internal float Due, Rate;
        }

        private readonly List<Pending> invokes = new List<Pending>();
        internal bool started;

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new Pending { Name = methodName, Due = Time.time + time, Rate = repeatRate });
        }

        public void CancelInvoke() { invokes.Clear(); }

        internal void RunInvokes()
        {
            foreach (Pending pending in invokes.ToList())
            {
                if (invokes.Contains(pending) && pending.Due <= Time.time)
                {
                    pending.Due += pending.Rate;
                    Call(pending.Name, true);
                }
            }
        }

        // Finds the method by its name, as Unity does; an invoked name that no method has is an error.
        internal void Call(string methodName, bool required)
        {
            // Only methods with no parameters and a void result can be called, since the delegate
            // is an Action; a Start or Update returning IEnumerator, which Unity runs as a
            // coroutine, throws here when the delegate is made.
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null && required) throw new MissingMethodException(GetType().Name, methodName);
            ((Action)method?.CreateDelegate(typeof(Action), this))?.Invoke();
        }
    }

    // The host's controls: what Unity's player loop and devices do for a real game.
    public static class Host
    {
        public static void Reset()
        {
            GameObject.scene.Clear();
            Time.time = 0;
            Input.mousePosition = default;
            Input.EndFrame();
        }

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> behaviours = GameObject.All<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start", false);
                }
                behaviour.Call("Update", false);
            }
            foreach (MonoBehaviour behaviour in behaviours) behaviour.RunInvokes();
            Input.EndFrame();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public static class Input
    {
        private static int down = -1, up = -1;

        public static Vector3 mousePosition { get; set; }

        // The host presses or releases a button for the next frame.
        public static void Press(int button) { down = button; }
        public static void Release(int button) { up = button; }

        /// <summary>
        /// Only one button can read as down and one as up in a frame, the last passed to Press or
        /// Release, while Unity tracks every button separately.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return down == button; }
        public static bool GetMouseButtonUp(int button) { return up == button; }

        internal static void EndFrame() { down = up = -1; }
    }
}
