// Stand-in for the Unity engine, not the engine: only the members this project calls, written from its callers.
// Host is what the player calls in place of Unity's player loop, its keyboard and its scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode { Return, LeftControl, RightControl }

    public static class Host
    {
        // The folder the assets and Resources/ are loaded from
        public static string dataPath;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        // The key goes down in the next frame and up after it
        public static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        // One frame: Start of the new behaviours, then one step of each coroutine; false when none is left
        public static bool Step()
        {
            Time.frameCount++;
            Input.down = pressed;
            pressed = new HashSet<KeyCode>();
            List<MonoBehaviour> starting = toStart;
            toStart = new List<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in starting)
            {
                Call(behaviour, "Start");
            }
            foreach (Coroutine routine in routines.ToArray())
            {
                if (routine.startFrame < Time.frameCount && routines.Contains(routine))
                {
                    routine.Next();
                }
            }
            return routines.Count > 0 || toStart.Count > 0;
        }

        // The asset at path under the data folder, null when there is none
        public static T Load<T>(string path) where T : Object, new()
        {
            string file = Path.Combine(dataPath, path);
            if (!File.Exists(file))
            {
                Debug.LogError("Asset not found: " + path);
                return null;
            }
            T asset = new T();
            asset.name = Path.GetFileNameWithoutExtension(file);
            TextAsset textAsset = asset as TextAsset;
            if (textAsset != null)
            {
                textAsset.text = File.ReadAllText(file);
            }
            return asset;
        }

        // Calls the method by name, private ones too, as Unity does; null when there is none
        internal static object Call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method == null ? null : method.Invoke(behaviour, null);
        }
    }

    public class Object
    {
        public string name;

        // Destroys the object at once and stops its coroutines
        public static void Destroy(GameObject obj)
        {
            Host.objects.Remove(obj);
            Host.toStart.RemoveAll(behaviour => behaviour.gameObject == obj);
            Host.routines.RemoveAll(routine => routine.owner.gameObject == obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject obj in Host.objects)
            {
                found.AddRange(obj.components.FindAll(component => component is T).ConvertAll(component => (T)component));
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        // Awake runs at once, Start before the component's first frame
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                Host.Call(behaviour, "Awake");
                Host.toStart.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)components.Find(component => component is T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    // No parents here: position and localPosition are one
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position { get { return localPosition; } set { localPosition = value; } }
    }

    public class MonoBehaviour : Component
    {
        // Runs at once up to the first yield, then one step a frame
        public Coroutine StartCoroutine(IEnumerator body)
        {
            Coroutine routine = new Coroutine { owner = this, body = body, startFrame = Time.frameCount };
            Host.routines.Add(routine);
            routine.Next();
            return routine;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            IEnumerator body = Host.Call(this, methodName) as IEnumerator;
            if (body == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started");
                return null;
            }
            return StartCoroutine(body);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator body;
        internal int startFrame;

        // A WaitUntil holds the step until its condition holds; an exception ends the coroutine
        internal void Next()
        {
            WaitUntil wait = body.Current as WaitUntil;
            if (wait != null && !wait.predicate())
            {
                return;
            }
            bool goesOn = false;
            try
            {
                goesOn = body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
            if (!goesOn)
            {
                Host.routines.Remove(this);
            }
        }
    }

    public sealed class WaitUntil
    {
        internal Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class TextAsset : Object
    {
        public string text;
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    // Stands in for the speaker: prints what it plays
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public int priority = 128;
        public bool loop;
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine("play " + (clip == null ? "nothing" : clip.name) + " on " + gameObject.name + ", volume " + volume + ", pitch " + pitch + (loop ? ", looping" : ""));
        }
    }

    // Stands in for the animation: prints the state it plays and keeps its name
    public class Animator : Component
    {
        public string playingState;

        public void Play(string stateName)
        {
            playingState = stateName;
            Console.WriteLine("animate " + gameObject.name + ": " + stateName);
        }
    }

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

        public static Color white { get { return new Color(1, 1, 1, 1); } }

        public static Color operator +(Color x, Color y) { return new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a); }

        public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }

        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 p, Vector3 q) { return new Vector3(p.x + q.x, p.y + q.y, p.z + q.z); }

        public static Vector3 operator -(Vector3 p, Vector3 q) { return new Vector3(p.x - q.x, p.y - q.y, p.z - q.z); }

        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        // A key the host pressed is held in the frame it goes down
        public static bool GetKey(KeyCode key) { return down.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
    }

    public static class Debug
    {
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    // Files under the data folder's Resources/, named without their extension
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new()
        {
            string folder = Path.GetDirectoryName(Path.Combine(Host.dataPath, "Resources", path));
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*") : new string[0];
            return Host.Load<T>(files.Length > 0 ? Path.GetRelativePath(Host.dataPath, files[0]) : Path.Combine("Resources", path));
        }
    }
}
