// Stand-in for the Unity engine: the player's frame loop. It runs the scripts' life cycle (Awake,
// OnEnable/OnDisable, Start, Update, OnGUI, OnDestroy, OnApplicationQuit, InvokeRepeating),
// paces frames at Application.targetFrameRate in real time, sends OnMouse* messages from ray casts
// and takes keyboard and mouse input as typed lines (see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Player
	{
		internal class RepeatingInvoke
		{
			public MonoBehaviour target;
			public string method;
			public float next, rate;
		}

		class Scheduled
		{
			public int frame;
			public float time;
			public Action action;
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<RepeatingInvoke> invokes = new List<RepeatingInvoke>();
		internal static Camera mainCamera;
		static bool running;
		static int frame;
		static List<Scheduled> scheduled = new List<Scheduled>();
		static ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		static int busyUntilFrame;
		static float busyUntilTime;
		static GameObject hoverObject, pressedObject;
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Registers a placeholder that Resources.Load returns; a GameObject becomes a prefab outside the scene.</summary>
		public static void RegisterResource(string name, Object asset)
		{
			asset.name = name;
			GameObject prefab = asset as GameObject;
			if (prefab != null) prefab.isAsset = true;
			Resources.assets[name] = asset;
		}

		/// <summary>Runs the frame loop until Application.Quit, reading typed lines from input.</summary>
		public static void Run(TextReader input, bool editor)
		{
			Application.isEditor = editor;
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null) lines.Enqueue(line);
			});
			reader.IsBackground = true;
			reader.Start();

			running = true;
			foreach (MonoBehaviour mb in behaviours.ToList())
				if (mb.gameObject.activeInHierarchy) Wake(mb);

			Stopwatch clock = Stopwatch.StartNew();
			double last = 0;
			while (true)
			{
				double now = clock.Elapsed.TotalSeconds;
				// A long frame is cut to 0.25 seconds, while Unity's default maximumDeltaTime is
				// one third of a second.
				Time.deltaTime = (float)Math.Min(now - last, 0.25);
				Time.time += Time.deltaTime;
				last = now;
				frame++;
				mainCamera = null;

				Input.BeginFrame();
				TypedInput();
				Frame();
				if (Application.quitRequested) break;

				// When no rate is set, frames are paced at 60 a second; Unity instead leaves an
				// unset rate to the platform.
				int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				double wait = frame == 0 ? 0 : (last + 1.0 / rate) - clock.Elapsed.TotalSeconds;
				if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
			}

			foreach (MonoBehaviour mb in Live()) Call(mb, "OnApplicationQuit");
			foreach (MonoBehaviour mb in Live()) { Disable(mb); Call(mb, "OnDestroy"); }
			running = false;
		}

		static List<MonoBehaviour> Live() { return behaviours.Where(b => Object.Alive(b) && b.awoken).ToList(); }

		static void Frame()
		{
			List<MonoBehaviour> active = behaviours.Where(b => Object.Alive(b) && b.awoken && b.enabled && b.gameObject.activeInHierarchy).ToList();
			foreach (MonoBehaviour mb in active)
				if (!mb.started) { mb.started = true; Call(mb, "Start"); }

			MouseMessages();

			// Only Update is sent each frame; Unity also calls FixedUpdate and LateUpdate, which
			// are never called here.
			foreach (MonoBehaviour mb in active)
				if (Runs(mb)) Call(mb, "Update");

			// A call is made for each interval that passed in the frame, three at most; a slower
			// frame drops the rest rather than falling further behind.
			foreach (RepeatingInvoke inv in invokes.ToList())
			{
				for (int n = 0; n < 3 && inv.next <= Time.time && Object.Alive(inv.target); n++)
				{
					Call(inv.target, inv.method);
					inv.next += inv.rate;
				}
				if (inv.next <= Time.time) inv.next = Time.time + inv.rate;
			}

			Event e = new Event { mousePosition = GUI.GuiMouse };
			KeyCode key = Input.KeyDownThisFrame();
			if (Input.GetMouseButtonDown(0)) { e.type = EventType.MouseDown; GUI.downPosition = GUI.GuiMouse; }
			else if (Input.GetMouseButtonUp(0)) e.type = EventType.MouseUp;
			else if (key != KeyCode.None) { e.type = EventType.KeyDown; e.keyCode = key; }
			Event.current = e;
			GUI.BeginPass();
			// OnGUI runs once a frame with a single event; Unity calls it at least twice a frame,
			// first a Layout pass and then one for each event.
			foreach (MonoBehaviour mb in behaviours.ToList())
			{
				if (!Runs(mb)) continue;
				GUI.contentColor = Color.white;
				Call(mb, "OnGUI");
			}
			GUI.pressIndex = -1;
			GUI.typeIndex = -1;

			foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
			destroyQueue.Clear();
		}

		static bool Runs(MonoBehaviour mb) { return Object.Alive(mb) && mb.awoken && mb.started && mb.enabled && mb.gameObject.activeInHierarchy; }

		/// <summary>OnMouseEnter/Over/Exit for the object under the pointer, Down/Drag/Up for the one pressed.</summary>
		static void MouseMessages()
		{
			Camera cam = Camera.main;
			GameObject hit = null;
			RaycastHit info;
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out info)) hit = info.collider.gameObject;
			if (hoverObject != hit)
			{
				if (hoverObject != null) Send(hoverObject, "OnMouseExit");
				if (hit != null) Send(hit, "OnMouseEnter");
				hoverObject = hit;
			}
			if (hit != null) Send(hit, "OnMouseOver");
			if (Input.GetMouseButtonDown(0) && hit != null) { pressedObject = hit; Send(hit, "OnMouseDown"); }
			else if (Input.GetMouseButton(0) && pressedObject != null) Send(pressedObject, "OnMouseDrag");
			else if (Input.GetMouseButtonUp(0) && pressedObject != null) { Send(pressedObject, "OnMouseUp"); pressedObject = null; }
		}

		static void Send(GameObject o, string message)
		{
			foreach (MonoBehaviour mb in o.GetComponents<MonoBehaviour>())
				if (Runs(mb)) Call(mb, message);
		}

		/// <summary>Calls a method found by name, private ones and those of base classes included; an exception is printed and the loop goes on.</summary>
		static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m;
			Type type = mb.GetType();
			if (!methods.TryGetValue((type, name), out m))
			{
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[(type, name)] = m;
			}
			if (m == null) return;
			try { m.Invoke(mb, null); }
			catch (TargetInvocationException ex)
			{
				Exception inner = ex.InnerException ?? ex;
				Console.Out.WriteLine("Exception in " + type.Name + "." + name + ": " + inner.GetType().Name + ": " + inner.Message);
				Console.Out.WriteLine(inner.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
			}
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (mb.enabled && Object.Alive(mb) && !mb.onEnableCalled && mb.gameObject.activeInHierarchy) { mb.onEnableCalled = true; Call(mb, "OnEnable"); }
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb.onEnableCalled) { mb.onEnableCalled = false; Call(mb, "OnDisable"); }
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			behaviours.Add(mb);
			if (running && mb.gameObject.activeInHierarchy) Wake(mb);
		}

		internal static void ActiveChanged(GameObject o, bool wasActive)
		{
			if (!running || wasActive == o.activeInHierarchy) return;
			foreach (MonoBehaviour mb in behaviours.Where(b => Object.Alive(b) && Below(b.gameObject, o)).ToList())
			{
				if (o.activeInHierarchy) Wake(mb);
				else Disable(mb);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (!running || mb == null || !mb.gameObject.activeInHierarchy) return;
			if (mb.enabled) Wake(mb);
			else Disable(mb);
		}

		static bool Below(GameObject child, GameObject root)
		{
			for (Transform t = child.transform; t != null; t = t.parent)
				if (t.gameObject == root) return true;
			return false;
		}

		internal static void DestroyNow(Object o)
		{
			if (!Object.Alive(o)) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToList()) DestroyNow(c);
				go.transform.parent = null;
				objects.Remove(go);
			}
			MonoBehaviour mb = o as MonoBehaviour;
			if (mb != null && mb.awoken) { Disable(mb); Call(mb, "OnDestroy"); }
			Component comp = o as Component;
			if (comp != null) comp.gameObject.components.Remove(comp);
			o.destroyed = true;
		}

		/// <summary>Applies typed lines from this frame on; see README for the commands.</summary>
		static void TypedInput()
		{
			foreach (Scheduled s in scheduled.Where(s => frame >= s.frame && Time.time >= s.time).ToList())
			{
				scheduled.Remove(s);
				s.action();
			}
			string line;
			while (frame >= busyUntilFrame && Time.time >= busyUntilTime && lines.TryDequeue(out line))
			{
				if (line.Trim().Length == 0) continue;
				Console.Out.WriteLine("> " + line);
				try { Apply(line.Trim()); }
				catch (Exception ex) { Console.Out.WriteLine("Bad input line: " + ex.Message); }
			}
		}

		static void Later(int frames, float seconds, Action action)
		{
			scheduled.Add(new Scheduled { frame = frame + frames, time = Time.time + seconds, action = action });
		}

		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static void Apply(string line)
		{
			string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			switch (w[0])
			{
				case "wait":
					busyUntilTime = Time.time + F(w[1]);
					break;
				case "key":
				case "hold":
					{
						KeyCode k = Input.FromName(w[1]);
						Input.keys.Add(k);
						Later(1, w[0] == "hold" ? F(w[2]) : 0, () => Input.keys.Remove(k));
						busyUntilFrame = frame + 1;
					}
					break;
				case "mouse":
					Input.pointer = new Vector3(F(w[1]), F(w[2]), 0);
					break;
				case "click":
				case "rclick":
					{
						int b = w[0] == "click" ? 0 : 1;
						Input.pointer = new Vector3(F(w[1]), F(w[2]), 0);
						Input.buttons[b] = true;
						Later(1, 0, () => Input.buttons[b] = false);
						busyUntilFrame = frame + 2;
					}
					break;
				case "drag":
				case "rdrag":
					{
						int b = w[0] == "drag" ? 0 : 1;
						Vector3 from = new Vector3(F(w[1]), F(w[2]), 0), to = new Vector3(F(w[3]), F(w[4]), 0);
						const int steps = 10;
						Input.pointer = from;
						Input.buttons[b] = true;
						for (int i = 1; i <= steps; i++)
						{
							Vector3 p = from + (to - from) * (i / (float)steps);
							Later(i, 0, () => Input.pointer = p);
						}
						Later(steps + 1, 0, () => Input.buttons[b] = false);
						busyUntilFrame = frame + steps + 2;
					}
					break;
				case "scroll":
					Input.scroll = F(w[1]);
					Later(1, 0, () => Input.scroll = 0);
					busyUntilFrame = frame + 1;
					break;
				case "press":
					GUI.pressIndex = int.Parse(w[1]);
					busyUntilFrame = frame + 1;
					break;
				case "type":
					GUI.typeIndex = int.Parse(w[1]);
					string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
					GUI.typeText = parts.Length > 2 ? parts[2] : string.Empty;
					busyUntilFrame = frame + 1;
					break;
				case "screen":
					PrintScreen();
					break;
				case "quit":
					Application.Quit();
					break;
				default:
					Console.Out.WriteLine("Unknown input: " + w[0]);
					break;
			}
		}

		/// <summary>Prints the last frame: background colour, clips playing, text meshes, the plot's lines, then the numbered GUI controls.</summary>
		static void PrintScreen()
		{
			Camera cam = Camera.main;
			Console.Out.WriteLine("--- screen ---");
			Console.Out.WriteLine("background " + (cam != null ? cam.backgroundColor.ToString() : "none"));
			foreach (AudioSource a in objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<AudioSource>()).Where(a => a.isPlaying))
				Console.Out.WriteLine("playing " + (a.clip != null ? a.clip.name : "none"));
			foreach (TextMesh t in objects.Where(o => o.activeInHierarchy && !o.isAsset).SelectMany(o => o.GetComponents<TextMesh>()).Where(t => !string.IsNullOrEmpty(t.text)))
			{
				string at = cam != null ? ((Vector2)cam.WorldToScreenPoint(t.transform.position)).ToString() : string.Empty;
				Console.Out.WriteLine("text \"" + t.text + "\" at " + at);
			}
			foreach (LineRenderer l in objects.Where(o => o.activeInHierarchy && !o.isAsset && o.name.StartsWith("LineRenderer")).SelectMany(o => o.GetComponents<LineRenderer>()).Where(l => l.positionCount > 0))
				Console.Out.WriteLine("line \"" + l.gameObject.name + "\" " + l.positionCount + " points");
			Console.Out.Write(GUI.Listing());
			Console.Out.WriteLine("--- end screen ---");
		}
	}
}
