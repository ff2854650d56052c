// A plain stand-in for the few UnityEngine members this project calls; Unity is the host that
// these machines lack. It is not an engine: nothing is rendered, gizmos are only counted, and the
// only physics is a ray that hits one flat terrain at y 0. The host (the example, or a test) plays
// Unity's part: it sets Time and Input, sends Awake, Start, Update, OnGUI, OnDrawGizmos and
// OnApplicationQuit with GameObject.SendMessage, and steps coroutines once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 down = new Vector3(0, -1, 0);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }

        public Vector3 normalized
        {
            get
            {
                float length = (float)Math.Sqrt(sqrMagnitude);
                return length > 0 ? this * (1 / length) : this;
            }
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Max(0, Math.Min(1, t));
            return a + (b - a) * t;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }

        public override string ToString() { return "(" + x.ToString("f2") + ", " + y.ToString("f2") + ", " + z.ToString("f2") + ")"; }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color red = new Color(1, 0, 0);
        public static Color green = new Color(0, 1, 0);
        public static Color blue = new Color(0, 0, 1);
        public static Color cyan = new Color(0, 1, 1);
        public static Color yellow = new Color(1, 0.92f, 0.016f);
        public static Color white = new Color(1, 1, 1);
    }

    public class Transform
    {
        public Vector3 position;
        public GameObject gameObject;
        private List<Transform> _children = new List<Transform>();

        public int childCount { get { return _children.Count; } }

        public Transform GetChild(int index) { return _children[index]; }

        public void SetParent(Transform parent) { parent._children.Add(this); }
    }

    public class GameObject
    {
        public int layer;
        public Transform transform = new Transform();
        private List<MonoBehaviour> _components = new List<MonoBehaviour>();

        public GameObject() { transform.gameObject = this; }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            component.transform = transform;
            _components.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the named method, public or not, on every component that has it, as Unity calls
        /// Start, Update and the rest.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour component in _components)
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(component, null);
                }
            }
        }
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour
    {
        public Transform transform;
        public GameObject gameObject;

        private class Routine
        {
            public IEnumerator routine;
            public float wait;

            public bool Next()
            {
                if (!routine.MoveNext())
                {
                    return false;
                }
                WaitForSeconds waitForSeconds = routine.Current as WaitForSeconds;
                wait = waitForSeconds != null ? waitForSeconds.seconds : 0;
                return true;
            }
        }

        private static List<Routine> _routines = new List<Routine>();

        /// <summary>
        /// Runs the coroutine to its first yield at once; StepCoroutines resumes it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Routine r = new Routine();
            r.routine = routine;
            if (r.Next())
            {
                _routines.Add(r);
            }
        }

        /// <summary>
        /// The host calls this once a frame: a coroutine waiting a frame goes on, one waiting
        /// seconds goes on once Time.deltaTime has added up to them.
        /// </summary>
        public static void StepCoroutines()
        {
            foreach (Routine r in _routines.ToArray())
            {
                r.wait -= Time.deltaTime;
                if (r.wait <= 0 && !r.Next())
                {
                    _routines.Remove(r);
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float realtimeSinceStartup;
    }

    public static class Application
    {
        public static string dataPath;
        public static int targetFrameRate;
    }

    public enum KeyCode
    {
        LeftArrow,
        RightArrow,
        UpArrow,
        DownArrow
    }

    /// <summary>
    /// The host sets what is held and clicked for the frame.
    /// </summary>
    public static class Input
    {
        public static List<KeyCode> heldKeys = new List<KeyCode>();
        public static bool mouseButtonDown;
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) { return heldKeys.Contains(key); }

        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseButtonDown; }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }

    /// <summary>
    /// A camera that looks straight down: screen x, y is world x, z.
    /// </summary>
    public class Camera
    {
        public static Camera main = new Camera();

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x, 100, position.y), Vector3.down);
        }
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName) { return layerName == "Terrain" ? 8 : -1; }
    }

    /// <summary>
    /// The scene's one collider: flat terrain at y 0 on layer "Terrain".
    /// </summary>
    public static class Physics
    {
        public static GameObject terrain = new GameObject { layer = LayerMask.NameToLayer("Terrain") };

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, -1);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            if (ray.direction.y >= 0 || ray.origin.y < 0 || (layerMask & (1 << terrain.layer)) == 0)
            {
                return false;
            }
            float distance = ray.origin.y / -ray.direction.y;
            if (distance > maxDistance)
            {
                return false;
            }
            hitInfo.point = ray.origin + ray.direction * distance;
            hitInfo.transform = terrain.transform;
            return true;
        }
    }

    /// <summary>
    /// Counts what is drawn.
    /// </summary>
    public static class Gizmos
    {
        public static Color color;
        public static int cubes;
        public static int lines;
        public static int icons;

        public static void DrawCube(Vector3 center, Vector3 size) { cubes++; }

        public static void DrawLine(Vector3 from, Vector3 to) { lines++; }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { icons++; }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
    }

    public static class Debug
    {
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public static class GUILayout
    {
        public static void Label(string text) { Console.WriteLine(text); }
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static float value { get { return (float)_random.NextDouble(); } }
    }
}
