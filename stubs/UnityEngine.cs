// Stand-in for the Unity engine core: objects, components with their messages, a frame loop, time,
// colours and textures. No renderer: a texture only keeps its pixels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // Destroyed objects compare equal to null, as the engine's objects do.
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.destroyed = true;
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() { }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Engine.Scene.Add(this);
        }

        // Adds the component, then runs its Awake.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            component.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal IEnumerable<Component> Components => components.ToList();

        internal void Remove(Component component) => components.Remove(component);

        internal override void OnDestroyed()
        {
            foreach (Component component in Components) Destroy(component);
            Engine.Scene.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // The engine calls its messages by name, whatever their access.
        internal void SendMessage(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);

        internal override void OnDestroyed()
        {
            gameObject.Remove(this);
            SendMessage("OnDestroy");
        }
    }

    public class MonoBehaviour : Component { }

    // The stand-in's own loop, in place of the engine's player loop.
    public static class Engine
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();

        // Each frame moves the time on, then calls Update on every live component.
        public static void RunFrames(int count, float secondsPerFrame = 0.1f)
        {
            for (int frame = 0; frame < count; frame++)
            {
                Time.unscaledTime += secondsPerFrame;
                foreach (Component component in Scene.ToList().SelectMany(o => o.Components)) component.SendMessage("Update");
            }
        }

        // Destroys every object in the scene.
        public static void Reset()
        {
            foreach (GameObject obj in Scene.ToList()) Object.Destroy(obj);
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public readonly record struct Color(float r, float g, float b, float a)
    {
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public sealed class Font : Object { }

    public sealed class Texture2D : Object
    {
        private readonly Color[] pixels;
        private Color[] applied;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);

        // Uploads the pixels; only applied pixels reach the screen.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => applied = (Color[])pixels.Clone();

        // The pixel as the screen shows it, from the last Apply.
        public Color GetPixel(int x, int y) => applied[y * width + x];
    }

    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum HideFlags { None, HideAndDontSave }
}
