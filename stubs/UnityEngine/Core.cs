// Stand-in for the Unity engine: objects, components, the scene and the small static services
// (Debug, Time, Application, Screen, Resources, PlayerPrefs). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		string objectName = string.Empty;
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		/// <summary>A destroyed object compares equal to null, as in the engine.</summary>
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !Alive(a), bNull = !Alive(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Destroyed at the end of the frame.</summary>
		public static void Destroy(Object o) { if (Alive(o)) Player.destroyQueue.Add(o); }
		public static void DestroyImmediate(Object o) { Player.DestroyNow(o); }

		/// <summary>Copies a GameObject with its engine components; scripts are not copied.</summary>
		public static Object Instantiate(Object original)
		{
			GameObject source = original as GameObject;
			// Unity clones any Object, including a lone component, but this stub throws for
			// anything but a GameObject.
			if (source == null) throw new ArgumentException("Only GameObjects can be instantiated");
			GameObject copy = new GameObject(source.name + "(Clone)");
			copy.transform.CopyFrom(source.transform);
			foreach (Component c in source.components)
			{
				if (!(c is Transform) && !(c is MonoBehaviour) && Alive(c))
					copy.components.Add(c.CloneFor(copy));
			}
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		bool active = true;
		internal bool isAsset;
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			Player.objects.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			Player.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			// A text mesh brings its renderer, as the engine's RequireComponent does.
			if (c is TextMesh && GetComponent<Renderer>() == null) AddComponent<MeshRenderer>();
			Player.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => Alive(c) && type.IsInstanceOfType(c)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => Alive(c) && c.GetType().Name == type); }
		public T[] GetComponents<T>() { return components.Where(c => Alive(c) && c is T).Cast<T>().ToArray(); }

		/// <summary>Finds an active scene object by name.</summary>
		public static GameObject Find(string name)
		{
			return Player.objects.FirstOrDefault(o => o.name == name && !o.isAsset && o.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }

		internal virtual Component CloneFor(GameObject owner)
		{
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		public bool enabled
		{
			get { return isEnabled; }
			set { if (isEnabled != value) { isEnabled = value; Player.EnabledChanged(this); } }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnableCalled;

		/// <summary>Calls the named method after time seconds, then every repeatRate seconds.</summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Player.invokes.Add(new Player.RepeatingInvoke { target = this, method = methodName, next = Time.time + time, rate = repeatRate });
		}
	}

	public class Transform : Component
	{
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Vector3 forward { get; private set; } = new Vector3(0, 0, 1);
		public Vector3 up { get; private set; } = new Vector3(0, 1, 0);
		public Vector3 right { get; private set; } = new Vector3(1, 0, 0);

		/// <summary>World positions are kept, so a new parent does not move the child.</summary>
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
			}
		}

		/// <summary>
		/// Only direct children are searched, by exact name. Unity's Transform.Find also accepts a
		/// slash-separated path such as a/b, which this stub matches only if a child has that
		/// literal name.
		/// </summary>
		public Transform Find(string name) { return children.FirstOrDefault(c => Alive(c) && c.gameObject.name == name); }

		/// <summary>Turns forward toward the target, keeping world up where it can.</summary>
		public void LookAt(Vector3 target)
		{
			Vector3 f = (target - position).normalized;
			if (f.magnitude == 0) return;
			Vector3 r = Vector3.Cross(Vector3.up, f).normalized;
			if (r.magnitude == 0) r = new Vector3(1, 0, 0);
			forward = f;
			right = r;
			up = Vector3.Cross(f, r).normalized;
		}

		internal void CopyFrom(Transform t)
		{
			position = t.position; localScale = t.localScale;
			forward = t.forward; up = t.up; right = t.right;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(message == null ? "Null" : message.ToString()); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 × 720, where Unity reports the real screen or window size.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public static class Application
	{
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static bool isEditor { get; internal set; }
		public static string absoluteURL { get { return string.Empty; } }
		public static string dataPath { get { return Directory.GetCurrentDirectory() + "/Assets"; } }
		internal static bool quitRequested;
		public static void Quit() { quitRequested = true; }
	}

	/// <summary>Returns the placeholders that the start registered, else null.</summary>
	public static class Resources
	{
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public static Object Load(string path) { Object o; return assets.TryGetValue(path, out o) ? o : null; }
		public static Object Load(string path, Type type) { Object o = Load(path); return type.IsInstanceOfType(o) ? o : null; }
	}

	/// <summary>Kept in PlayerPrefs.txt in the working folder, one key=value a line, written on every change.</summary>
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FileName))
					{
						foreach (string line in File.ReadAllLines(FileName))
						{
							int eq = line.IndexOf('=');
							if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
						}
					}
				}
				return values;
			}
		}

		static void Save() { File.WriteAllLines(FileName, Values.Select(kv => kv.Key + "=" + kv.Value)); }
		static void Set(string key, string value) { Values[key] = value; Save(); }

		public static string GetString(string key, string defaultValue = "") { string s; return Values.TryGetValue(key, out s) ? s : defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { int i; return int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { float f; return float.TryParse(GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue; }
		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
	}
}
