// A stand-in for Unity, not Unity: objects, components, messages, frames, scenes and input, run by the host part (Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class SerializeField : Attribute { }

	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
	}

	public class Object
	{
		string objectName;
		[NonSerialized] internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value; }

		public static implicit operator bool(Object o) => o != null && !o.destroyed;

		public static void DontDestroyOnLoad(Object o) => ((GameObject)o).kept = true;

		/// <summary>
		/// Destruction happens at once here, and only a GameObject is destroyed, while a component
		/// passed in is ignored; Unity defers destruction to the end of the frame and can also
		/// destroy a single component.
		/// </summary>
		public static void Destroy(Object o)
		{
			GameObject g = o as GameObject;
			if (!g) return;
			g.transform.SetParent(null);
			List<GameObject> tree = Engine.Tree(g).ToList();
			foreach (GameObject x in tree)
			{
				x.destroyed = true;
				Engine.objects.Remove(x);
				x.components.ForEach(c => c.destroyed = true);
			}
			foreach (string message in new[] { "OnDisable", "OnDestroy" })
				foreach (MonoBehaviour b in tree.SelectMany(x => x.components.OfType<MonoBehaviour>()))
					Engine.Send(b, message);
		}

		// A copy of the whole tree, its components' fields copied, references inside the tree pointing at their copies.
		public static T Instantiate<T>(T original) where T : Object
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = Clone(original as GameObject ?? ((Component)(Object)original).gameObject, null, map);
			// Every field not marked [NonSerialized] is copied, private ones included, unlike
			// Unity, which copies only serialized fields (public ones or those with
			// [SerializeField]).
			foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component))
				for (Type t = pair.Key.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
						if (!f.IsDefined(typeof(NonSerializedAttribute))) f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
			foreach (MonoBehaviour b in Engine.Tree(copy).SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList())
				Engine.Send(b, "Awake");
			return (T)map[original];
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T copy = Instantiate(original);
			Transform t = (copy as GameObject ?? ((Component)(Object)copy).gameObject).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}

		static GameObject Clone(GameObject g, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject c = new GameObject(g.name) { tag = g.tag, layer = g.layer, activeSelf = g.activeSelf };
			map[g] = c;
			foreach (Component k in g.components) map[k] = c.AddComponent(k.GetType());
			c.transform.SetParent(parent);
			foreach (Transform child in g.transform.children) Clone(child.gameObject, c.transform, map);
			return c;
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o && map.ContainsKey(o)) return map[o];
			if (!(v is Object[] a)) return v;
			Object[] n = (Object[])Array.CreateInstance(a.GetType().GetElementType(), a.Length);
			for (int i = 0; i < a.Length; i++) n[i] = (Object)Remap(a[i], map);
			return n;
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool kept;
		/// <summary>
		/// Any string is accepted as a tag here; Unity throws when the tag is not defined.
		/// </summary>
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf { get; internal set; } = true;
		public Transform transform => (Transform)components[0];
		internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			components.Add(new Transform { gameObject = this });
			Engine.objects.Add(this);
			foreach (Type t in types) AddComponent(t);
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			if (c is Transform) components[0] = c;
			else components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public void SetActive(bool value) => activeSelf = value;
		/// <summary>
		/// Only an exact name matches here; Unity also reads a name containing slashes as a path.
		/// </summary>
		public static GameObject Find(string name) => Engine.Live().FirstOrDefault(g => g.name == name);
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(g => g.tag == tag).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		// What the text renderer shows of this component, or null.
		internal virtual string Show() => null;
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		[field: NonSerialized] public Transform parent { get; private set; }
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		public Transform root => parent == null ? this : parent.root;
		public Vector3 forward => rotation * new Vector3(0, 0, 1);

		public void SetParent(Transform p)
		{
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
		}

		public Transform FindChild(string n) => children.FirstOrDefault(c => c.name == n);

		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
			set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
		}
	}

	public class RectTransform : Transform { }

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool started;

		public void StartCoroutine(IEnumerator routine) => Engine.Step(new Engine.Timer { owner = this, routine = routine });
		public void Invoke(string method, float time) => Engine.timers.Add(new Engine.Timer { owner = this, method = method, due = Engine.now + time });
	}

	public sealed class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Sprite : Object { }

	// The host: the world of scene objects, the frames, the scenes and the text renderer.
	public static class Engine
	{
		internal class Timer
		{
			public MonoBehaviour owner;
			public IEnumerator routine;
			public string method;
			public double due;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Timer> timers = new List<Timer>();
		internal static double now;
		static List<string> sceneNames = new List<string>();
		static List<Action> sceneBuilders = new List<Action>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		public static string scene { get; private set; }
		public static bool quit { get; internal set; }

		public static void AddScene(string name, Action build)
		{
			sceneNames.Add(name);
			sceneBuilders.Add(build);
		}

		// Makes a tree a prefab: an asset outside the scene.
		public static void Asset(GameObject g) => Tree(g).ToList().ForEach(x => objects.Remove(x));

		internal static IEnumerable<GameObject> Tree(GameObject g) => new[] { g }.Concat(g.transform.children.SelectMany(c => Tree(c.gameObject)));
		internal static IEnumerable<GameObject> Live() => objects.Where(g => g.activeInHierarchy);

		internal static void Send(MonoBehaviour b, string message, params object[] args)
		{
			if (!methods.TryGetValue((b.GetType(), message), out MethodInfo m))
			{
				for (Type t = b.GetType(); m == null && t != null; t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				methods[(b.GetType(), message)] = m;
			}
			try { m?.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " (" + b.GetType().Name + "." + message + ")"); }
		}

		static void Each(Action<MonoBehaviour> action)
		{
			foreach (MonoBehaviour b in Live().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
				if (b && b.enabled && b.gameObject.activeInHierarchy) action(b);
		}

		internal static void Step(Timer t)
		{
			try
			{
				if (!t.routine.MoveNext()) return;
			}
			catch (Exception e) { Debug.LogError(e.GetType().Name + ": " + e.Message); return; }
			// A yield of null, or of anything but WaitForSeconds, is due at once, so a coroutine
			// started in Start or Update resumes in the timer pass of that same frame; Unity
			// resumes it only after the next frame's Updates.
			t.due = now + ((t.routine.Current as WaitForSeconds)?.seconds ?? 0);
			timers.Add(t);
		}

		// One frame of Time.deltaTime: Start where due, FixedUpdate, Update, then the coroutines and Invokes that are due.
		public static void Frame()
		{
			// Time moves by a fixed 0.02 a frame whatever the wall clock does, and FixedUpdate
			// runs exactly once a frame; in Unity deltaTime varies and FixedUpdate may run zero or
			// several times a frame.
			now += Time.deltaTime;
			Each(b =>
			{
				if (!b.started) Send(b, "Start");
				b.started = true;
			});
			Each(b => Send(b, "FixedUpdate"));
			Each(b => Send(b, "Update"));
			foreach (Timer t in timers.Where(t => t.due <= now + 1e-4).ToList())
			{
				timers.Remove(t);
				if (!t.owner) continue;
				if (t.method != null) Send(t.owner, t.method);
				else Step(t);
			}
			Input.EndFrame();
		}

		internal static void Load(string name)
		{
			int index = sceneNames.IndexOf(name);
			if (index < 0)
			{
				Debug.LogError("No scene " + name);
				return;
			}
			foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.kept).ToList()) Object.Destroy(g);
			int count = objects.Count;
			scene = name;
			sceneBuilders[index]();
			foreach (MonoBehaviour b in objects.Skip(count).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
				if (b) Send(b, "Awake");
			Each(b => Send(b, "OnLevelWasLoaded", index));
		}

		// The screen as text: the scene, the cursor, and every active object as an indented tree.
		public static string Render()
		{
			StringBuilder s = new StringBuilder("scene " + scene + ", cursor " + (Cursor.visible ? "visible" : "hidden") + ", " + Cursor.lockState + "\n");
			foreach (GameObject g in Live().Where(g => g.transform.parent == null)) Draw(g, "", s);
			return s.ToString();
		}

		static void Draw(GameObject g, string indent, StringBuilder s)
		{
			s.Append(indent + g.name + (indent == "" ? " " + g.transform.position : ""));
			foreach (Component c in g.components.Where(c => !(c is Behaviour b) || b.enabled))
				if (c.Show() != null) s.Append(" " + c.Show());
			s.Append('\n');
			foreach (Transform t in g.transform.children.Where(t => t.gameObject.activeSelf)) Draw(t.gameObject, indent + "  ", s);
		}
	}

	public static class Application
	{
		public static void LoadLevel(string name) => Engine.Load(name);
		public static void Quit() => Engine.quit = true;
	}

	public static class Time
	{
		public const float deltaTime = 0.02f;
		public const float fixedDeltaTime = 0.02f;
	}

	public enum KeyCode { K, P, Tab }

	public static class Input
	{
		static Dictionary<string, float> held = new Dictionary<string, float>();
		static Dictionary<string, float> last = new Dictionary<string, float>();

		// The host part: a value held for a key, button or axis name until set to 0.
		public static void Set(string name, float value)
		{
			if (value == 0) held.Remove(name);
			else held[name] = value;
		}

		internal static void EndFrame() => last = new Dictionary<string, float>(held);
		public static float GetAxisRaw(string name) => held.TryGetValue(name, out float v) ? v : 0;
		public static bool GetButton(string name) => GetAxisRaw(name) != 0;
		public static bool GetKey(KeyCode key) => GetButton(key.ToString());
		public static bool GetKeyDown(KeyCode key) => GetKey(key) && !last.ContainsKey(key.ToString());
		public static bool GetMouseButton(int button) => GetButton("Mouse" + button);
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor
	{
		public static bool visible = true;
		public static CursorLockMode lockState;
	}

	public static class Debug
	{
		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
	}
}
