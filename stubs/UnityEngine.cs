// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking, UnityEngine.SceneManagement), written
// for this project from the mod's calls; it is not Unity. Objects, components, the transform tree, cloning and
// one fixed-update loop, and nothing else: no rendering, physics or networking.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextID;
		readonly int id = ++nextID;
		internal bool destroyed;
		public virtual string name { get; set; }

		public int GetInstanceID() => id;
		public override string ToString() => name + " (" + GetType().Name + ")";
		public static implicit operator bool(Object o) => o != null && !o.destroyed;

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			// Unlike Unity, which also accepts a component and clones that component's whole game
			// object, this stub casts the original to GameObject, so any other kind of object
			// throws. The rotation argument is ignored.
			GameObject clone = GameObject.Clone((GameObject)(Object)original, true);
			clone.transform.position = position;
			return (T)(Object)clone;
		}

		static readonly List<Object> pending = new List<Object>();

		// As in Unity, Destroy takes the object away at the end of the frame; until then it is whole.
		public static void Destroy(Object obj) => pending.Add(obj);

		internal static void DestroyPending()
		{
			foreach (Object obj in pending) DestroyImmediate(obj);
			pending.Clear();
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj is Component c)
			{
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else if (obj is GameObject go)
			{
				go.transform.parent?.children.Remove(go.transform);
				go.DestroyTree();
			}
			else if (obj != null) obj.destroyed = true;
		}

		// Not called by the mod: lets the host's driver (tests, example) look at the scene, as Unity's does.
		public static T[] FindObjectsOfType<T>() where T : Component => GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool persistent;
		public readonly Transform transform;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			transform = new Transform { gameObject = this };
			scene.Add(this);
		}

		public void SetActive(bool value) => activeSelf = value;
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			// Unity calls Awake on a new behaviour inside AddComponent; this stub never calls
			// Awake, neither here nor in the loop.
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Tree()));

		internal void DestroyTree()
		{
			foreach (GameObject g in Tree().ToList())
			{
				g.destroyed = true;
				scene.Remove(g);
				foreach (Component c in g.components) c.destroyed = true;
			}
		}

		// Takes the object and its children out of the scene, as a prefab is.
		internal GameObject MakePrefab()
		{
			foreach (GameObject g in Tree()) scene.Remove(g);
			return this;
		}

		// Copies the tree with its components; a reference to the original's own objects points at the copy's.
		internal static GameObject Clone(GameObject original, bool inScene)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(original, null, map);
			foreach (Component c in map.Values.OfType<Component>())
			{
				for (Type t = c.GetType(); t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object copy)) f.SetValue(c, copy);
					}
				}
			}
			return inScene ? root : root.MakePrefab();
		}

		static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(original.name) { activeSelf = original.activeSelf };
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localScale = original.transform.localScale;
			copy.transform.SetParentLocal(parent);
			foreach (Component c in original.components)
			{
				Component cc = c.Copy();
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in original.transform.children) CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		/// <summary>
		/// Unity's GetComponentInChildren skips inactive objects by default; this stub also
		/// searches inactive ones.
		/// </summary>
		public T GetComponentInChildren<T>() => gameObject.Tree().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

		internal virtual Component Copy()
		{
			Component c = (Component)MemberwiseClone();
			c.destroyed = false;
			return c;
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);

		public Vector3 position
		{
			// Unlike Unity, world position here is only the sum of local positions up the tree; a
			// parent's scale and rotation are not applied.
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		// Setting the parent keeps the world position, as Unity does.
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 world = position;
				SetParentLocal(value);
				position = world;
			}
		}

		internal void SetParentLocal(Transform value)
		{
			parentTransform?.children.Remove(this);
			parentTransform = value;
			value?.children.Add(this);
		}

		/// <summary>
		/// Unity's Find also takes a slash-separated path to deeper descendants; this stub matches
		/// only a direct child's exact name.
		/// </summary>
		public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		internal override Component Copy()
		{
			MonoBehaviour m = (MonoBehaviour)base.Copy();
			m.started = false;
			return m;
		}
	}

	// The game loop: one step calls Start once on each new behaviour, then FixedUpdate on every live, active one.
	public static class Loop
	{
		public static void Step(int steps = 1)
		{
			for (int i = 0; i < steps; i++)
			{
				List<MonoBehaviour> live = Live();
				foreach (MonoBehaviour m in live.Where(m => !m.started))
				{
					m.started = true;
					Call(m, "Start");
				}
				foreach (MonoBehaviour m in Live()) Call(m, "FixedUpdate");
				Object.DestroyPending();
			}
		}

		// A new stage: every object that is not kept across loads leaves the scene.
		public static void Clear()
		{
			foreach (GameObject g in GameObject.scene.Where(g => !g.persistent && g.transform.parent == null).ToList()) Object.DestroyImmediate(g);
		}

		static List<MonoBehaviour> Live() => Object.FindObjectsOfType<MonoBehaviour>().Where(m => m).ToList();

		static void Call(MonoBehaviour m, string method)
		{
			for (Type t = m.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (info != null)
				{
					if (m) info.Invoke(m, null);
					return;
				}
			}
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public class Material : Object
	{
		readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		public void SetVector(string property, Vector4 value) => vectors[property] = value;
	}

	public class Sprite : Object
	{
	}

	public class MeshRenderer : Component
	{
		public Material material = new Material();
	}

	// Reads the placeholder bundle: one asset path per line; "<prefab path>/<child>" gives that prefab a child.
	// Every asset is blank; a path the bundle lacks loads as null.
	public class AssetBundle : Object
	{
		readonly List<string> paths = new List<string>();
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static AssetBundle LoadFromStream(Stream stream)
		{
			AssetBundle bundle = new AssetBundle();
			using (StreamReader reader = new StreamReader(stream))
			{
				for (string line; (line = reader.ReadLine()) != null;)
				{
					if (line.Trim().Length > 0) bundle.paths.Add(line.Trim());
				}
			}
			return bundle;
		}

		public Object LoadAsset(string path, Type type)
		{
			if (!paths.Contains(path)) return null;
			if (!loaded.TryGetValue(path, out Object asset))
			{
				if (type == typeof(GameObject))
				{
					GameObject prefab = new GameObject(Path.GetFileNameWithoutExtension(path));
					foreach (string child in paths.Where(p => p.StartsWith(path + "/"))) new GameObject(child.Substring(path.Length + 1)).transform.SetParentLocal(prefab.transform);
					asset = prefab.MakePrefab();
				}
				else asset = (Object)Activator.CreateInstance(type);
				asset.name = Path.GetFileNameWithoutExtension(path);
				loaded[path] = asset;
			}
			return asset;
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		// "@prefix:path" goes to the mod's registered providers; any other path is the game's own asset.
		public static T Load<T>(string path) where T : Object
		{
			if (path.StartsWith("@")) return R2API.ResourcesAPI.Load(path, typeof(T)) as T;
			if (!cache.TryGetValue(path, out Object asset)) cache[path] = asset = RoR2.GameAssets.Create(path);
			return asset as T;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public static class Time
	{
		/// <summary>
		/// Fixed at 1/60 second and read-only here; in Unity it can be set and defaults to 0.02.
		/// </summary>
		public static float fixedDeltaTime => 1f / 60f;
	}

	public static class Mathf
	{
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
	}

	public static class Random
	{
		internal static readonly System.Random rng = new System.Random();
		public static float value => (float)rng.NextDouble();
		/// <summary>
		/// Unity's float Range can return max itself; here max is never reached, because NextDouble
		/// stays below 1.
		/// </summary>
		public static float Range(float min, float max) => min + (max - min) * value;

		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				float length = (float)Math.Sqrt(v.sqrMagnitude);
				return length < 1e-4f ? new Vector3(0f, 1f, 0f) : new Vector3(v.x / length, v.y / length, v.z / length);
			}
		}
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
		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public float sqrMagnitude => x * x + y * y + z * z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object obj) => obj is Vector3 v && v == this;
		public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
		public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
	}

	public struct Vector4
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
		public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
		// No rotation is simulated: every rotation stands as the identity.
		public static Quaternion Euler(Vector3 euler) => identity;
	}

	public struct Color32
	{
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		internal static Scene active;
		public static Scene GetActiveScene() => active;
	}
}

namespace UnityEngine.Networking
{
	public static class NetworkServer
	{
		public static bool active;
		public static readonly List<GameObject> spawned = new List<GameObject>();
		/// <summary>
		/// The stub only records the object; unlike Unity, nothing is sent to clients.
		/// </summary>
		public static void Spawn(GameObject obj) => spawned.Add(obj);
	}

	// A game object travels as its instance ID and is found again among the scene's objects.
	public class NetworkWriter
	{
		internal readonly MemoryStream stream = new MemoryStream();
		public void Write(GameObject value) => new BinaryWriter(stream).Write(value ? value.GetInstanceID() : 0);
	}

	public class NetworkReader
	{
		readonly BinaryReader reader;
		public NetworkReader(byte[] data) => reader = new BinaryReader(new MemoryStream(data));

		public GameObject ReadGameObject()
		{
			int id = reader.ReadInt32();
			return GameObject.scene.FirstOrDefault(g => g.GetInstanceID() == id);
		}
	}
}
