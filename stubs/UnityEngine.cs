// Stand-in for the Unity engine: the members of UnityEngine and UnityEngine.SceneManagement that
// the plugin calls, and the host's part that the game does for it (making, parenting and
// destroying objects, loading a scene by name, letting time pass). It renders nothing, and
// objects belong to no scene: every object that is not destroyed is live.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();

        public string name { get; set; }

        protected Object()
        {
            live.Add(this);
        }

        // Destroys at once, not at the end of the frame; an object already destroyed is left alone.
        public static void Destroy(Object obj)
        {
            if (live.Remove(obj))
            {
                obj.OnDestroyed();
            }
        }

        internal virtual void OnDestroyed() { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly List<GameObject> children = new List<GameObject>();

        // The stand-in's own way to parent, where Unity goes through Transform.
        public GameObject parent { get; }
        private bool activeSelf = true;
        private bool activeInHierarchy => activeSelf && (parent == null || parent.activeInHierarchy);
        private string path => parent == null ? name : parent.path + "/" + name;

        public GameObject(string name, GameObject parent = null)
        {
            this.name = name;
            this.parent = parent;
            parent?.children.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.SendMessage("Awake");
            return component;
        }

        // Only active objects are found, by their names from a root object down, joined by '/'.
        public static GameObject Find(string name)
        {
            return live.OfType<GameObject>().FirstOrDefault(go => go.activeInHierarchy && go.path == name);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                found.AddRange(components.OfType<T>());
                foreach (GameObject child in children)
                {
                    found.AddRange(child.GetComponentsInChildren<T>(includeInactive));
                }
            }
            return found.ToArray();
        }

        internal override void OnDestroyed()
        {
            children.ToList().ForEach(Destroy);
            components.ToList().ForEach(Destroy);
            parent?.children.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
            SendMessage("OnDestroy");
        }

        // Calls a message method such as Awake by name, public or not, as Unity does.
        internal void SendMessage(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
        // Runs the routine up to its first yield at once; Time.Pass resumes it.
        public void StartCoroutine(IEnumerator routine) => Time.Resume(this, routine);

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            Time.Stop(this);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> waiting =
            new List<(MonoBehaviour owner, IEnumerator routine, float at)>();

        private static float time;

        // The stand-in's own: lets time pass, resuming each coroutine whose wait is over.
        public static void Pass(float seconds)
        {
            time += seconds;
            foreach (var due in waiting.Where(c => c.at <= time).ToList())
            {
                waiting.Remove(due);
                Resume(due.owner, due.routine);
            }
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                // Anything but WaitForSeconds waits for the next time that passes.
                float wait = (routine.Current as WaitForSeconds)?.seconds ?? 0f;
                waiting.Add((owner, routine, time + wait));
            }
        }

        internal static void Stop(MonoBehaviour owner) => waiting.RemoveAll(c => c.owner == owner);
    }

    public class Material
    {
        public Color color { get; set; }

        // A sprite material has its tint colour and nothing else that the plugin asks after.
        public bool HasProperty(string name) => name == "_Color";
    }

    public class SpriteRenderer : Component
    {
        public Color color { get; set; }

        // Each renderer has its own material, as reading material gives it in Unity.
        public Material material { get; } = new Material();
    }

    public class ParticleSystem : Component
    {
        private MinMaxGradient startColor;

        public MainModule main => new MainModule(this);

        // A copy that reads and writes the system's own settings.
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get => system.startColor;
                set => system.startColor = value;
            }
        }

        // Only the constant-colour mode.
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }
        }
    }

    public static class Resources
    {
        // Every live object of T, inactive ones and ones outside any scene too.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Raises sceneLoaded at once; the room is whatever the host has built.
        public static void LoadScene(string sceneName)
        {
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }
    }
}
