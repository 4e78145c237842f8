// Stand-in for the Unity engine, which can't be had here: what Plugin.cs and the example call, with
// Unity's names. Positions are world values; a child does not follow its parent's moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal static readonly List<GameObject> live = new List<GameObject>();

        // A destroyed object compares equal to null and is false, as in the engine.
        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// Inactive GameObjects and their components are returned too, unlike Unity, which leaves
        /// them out; a component destroyed by itself also stays listed.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => live.Concat<Object>(live.SelectMany(o => o.components)).OfType<T>().ToArray();

        /// <summary>
        /// Destruction is immediate here, where Unity waits for the end of the frame, and a
        /// GameObject's components and children are not destroyed with it, as they are in Unity.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gobject) live.Remove(gobject);
        }

        // Copies the object and its components, not its children.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // Only a GameObject original works; Unity also takes a component and returns the
            // copy's matching component, whereas this cast throws.
            var prefab = (GameObject)(Object)original;
            var copy = new GameObject(prefab.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.parent = parent;
            var map = new Dictionary<Object, Object> { [prefab] = copy, [prefab.transform] = copy.transform };
            foreach (Component c in prefab.components.Skip(1))
            {
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                clone.awake = false;
                copy.components.Add(clone);
                map[c] = clone;
            }
            // References to the original's parts point at the copy's, then the behaviours wake.
            foreach (Component c in copy.components.Skip(1))
            {
                foreach (FieldInfo f in c.GetType().GetFields())
                {
                    if (f.GetValue(c) is Object o && map.ContainsKey(o)) f.SetValue(c, map[o]);
                }
                c.Wake();
            }
            return (T)(Object)copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            live.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            c.Wake();
            return c;
        }

        // Behaviours added while the object is inactive wake when it is switched on.
        public void SetActive(bool value)
        {
            // Only Awake is sent here, without Unity's OnEnable and OnDisable, and a child of an
            // inactive object still counts as active.
            active = value;
            foreach (Component c in components.ToArray()) c.Wake();
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        // Calls the method of that name, public or not, on each behaviour of the object.
        public void SendMessage(string methodName)
        {
            // A method that no behaviour has is skipped silently; Unity's SendMessage logs an
            // error by default when nothing receives it.
            foreach (Component c in components.ToArray()) c.Call(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awake;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : Component
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform) found = found ?? child.GetComponentInChildren<T>();
            return found;
        }

        internal void Wake()
        {
            if (awake || !gameObject.active) return;
            awake = true;
            Call("Awake");
        }

        // As in the engine, an exception in a message is logged and the frame goes on.
        internal void Call(string methodName)
        {
            try
            {
                GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.Message);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Named after its type here, while Unity leaves a new instance unnamed.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 forward
        {
            get => rotation.direction;
            set => rotation = new Quaternion { direction = value.normalized };
        }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// A zero vector gives NaN here, while Unity returns zero for a vector too short to
        /// normalize.
        /// </summary>
        public Vector3 normalized => this * (1f / (float)Math.Sqrt(Dot(this, this)));
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b) => Dot(a - b, a - b) < 1e-9f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    // Holds only the direction that it turns the forward axis to.
    public struct Quaternion
    {
        internal Vector3 direction;
        public static readonly Quaternion identity = new Quaternion { direction = new Vector3(0f, 0f, 1f) };
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    public struct LayerMask
    {
        // The stand-in's own small table of layers.
        static readonly string[] names = { "Default", "Environment", "BigEnemies" };
        public int value;

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
    }

    public enum QueryTriggerInteraction { Ignore }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        // The nearest sphere ahead within maxDistance on a layer of the mask.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            foreach (SphereCollider sphere in Object.FindObjectsOfType<SphereCollider>().Where(s => (layerMask & (1 << s.gameObject.layer)) != 0))
            {
                Vector3 centre = sphere.transform.position;
                float b = Vector3.Dot(origin - centre, direction);
                float distance = -b - (float)Math.Sqrt(b * b - Vector3.Dot(origin - centre, origin - centre) + sphere.radius * sphere.radius);
                if (!(distance >= 0f && distance <= maxDistance)) continue;
                maxDistance = distance;
                hitInfo.point = origin + direction * distance;
                hitInfo.normal = (hitInfo.point - centre).normalized;
            }
            return hitInfo.normal != Vector3.zero;
        }
    }

    public class LineRenderer : Component
    {
        // Two points, as value fields so that a copy's are its own.
        Vector3 start, end;

        public void SetPosition(int index, Vector3 position)
        {
            // Any index other than 0 sets the end point, where Unity rejects an index outside
            // positionCount.
            if (index == 0) start = position;
            else end = position;
        }

        public Vector3 GetPosition(int index) => index == 0 ? start : end;
    }

    public class Animator : Component
    {
        public float speed = 1f;
    }

    // An asset bundle file here is its asset names, one a line, as the engine lists them.
    public class AssetBundle : Object
    {
        string[] assetNames;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            return new AssetBundle { name = Path.GetFileName(path), assetNames = File.ReadAllLines(path) };
        }

        public string[] GetAllAssetNames() => assetNames;

        // A listed name, whatever its case, gives a new blank asset of that name.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assetNames.Contains(name.ToLowerInvariant())) return null;
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileNameWithoutExtension(name);
            return asset;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Scene active;
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            // Unity loads the scene later and, in Single mode, destroys the old scene's objects;
            // here sceneLoaded fires at once and every object stays.
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public TObject Result;
        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        // The game's content catalog: the host puts its assets under their keys.
        public static readonly Dictionary<object, object> catalog = new Dictionary<object, object>();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            catalog.TryGetValue(key, out object asset);
            return new AsyncOperationHandle<TObject> { Result = (TObject)asset };
        }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Component
    {
        /// <summary>
        /// Starts at 0 here, where Unity's NavMeshAgent defaults to 3.5.
        /// </summary>
        public float speed;
    }
}
