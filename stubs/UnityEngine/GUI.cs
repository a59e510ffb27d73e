// Stand-in for the Unity engine's immediate-mode GUI: each OnGUI pass records its controls in
// order (kind, text, rect where one is given). A control is clicked when a left click lands in its
// rect, or when the typed input presses it by number; text fields take typed text by number.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyleState
	{
		public Color textColor;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
		public TextAnchor alignment;
		/// <summary>8 pixels a character, 20 high.</summary>
		public Vector2 CalcSize(GUIContent content) { return new Vector2((content.text ?? string.Empty).Length * 8, 20); }
	}

	public class GUISkin
	{
		public GUIStyle window = new GUIStyle();
	}

	public class GUILayoutOption { }

	public class TextEditor
	{
		/// <summary>
		/// Does nothing in this stub; Unity's TextEditor.SelectAll selects the whole text of the
		/// editor.
		/// </summary>
		public void SelectAll() { }
	}

	public static class GUIUtility
	{
		public static int keyboardControl;
		/// <summary>
		/// Gives a new instance on every call here, so no state is kept; Unity returns the same
		/// object for the same control ID from one call to the next.
		/// </summary>
		public static object GetStateObject(Type type, int controlID) { return Activator.CreateInstance(type); }
	}

	public static class GUI
	{
		internal class Control
		{
			public string kind, text, texture;
			public Rect? rect;
			public Color color;
		}

		internal static List<Control> controls = new List<Control>();
		internal static List<Control> listing = new List<Control>();
		internal static int pressIndex = -1;
		internal static int typeIndex = -1;
		internal static string typeText;
		static int pressedId = -1, typedId = -1;
		internal static Vector2 downPosition;
		static Stack<Vector2> offsets = new Stack<Vector2>();

		/// <summary>
		/// Setting depth has no effect here, since OnGUI runs in the order the behaviours were
		/// added, while Unity uses depth to order the OnGUI scripts.
		/// </summary>
		public static int depth;
		public static Color contentColor = Color.white;
		public static GUISkin skin { get; } = new GUISkin();

		internal static void BeginPass()
		{
			controls = new List<Control>();
			pressedId = typedId = -1;
			offsets.Clear();
			offsets.Push(Vector2.zero);
		}

		internal static Vector2 GuiMouse { get { return new Vector2(Input.pointer.x, Screen.height - Input.pointer.y); } }

		internal static int Record(string kind, string text, Rect? rect, Texture texture = null)
		{
			if (rect.HasValue)
			{
				Vector2 o = offsets.Peek();
				rect = new Rect(rect.Value.x + o.x, rect.Value.y + o.y, rect.Value.width, rect.Value.height);
			}
			Control c = new Control { kind = kind, text = text ?? string.Empty, rect = rect, color = contentColor, texture = texture == null ? null : texture.name };
			controls.Add(c);
			int id = controls.Count - 1;
			if (Matches(c, pressIndex)) pressedId = id;
			if (Matches(c, typeIndex)) typedId = id;
			return id;
		}

		/// <summary>
		/// True for the control that stands where control n of the last listing stood: the same
		/// kind and text, as often seen before it, so controls that come and go ahead of it do not
		/// shift the number.
		/// </summary>
		static bool Matches(Control c, int n)
		{
			if (n < 0) return false;
			if (n >= listing.Count) return controls.Count - 1 == n;
			Control wanted = listing[n];
			if (c.kind != wanted.kind || c.text != wanted.text) return false;
			int before = listing.Take(n).Count(l => l.kind == c.kind && l.text == c.text);
			return controls.Count(l => l.kind == c.kind && l.text == c.text) == before + 1;
		}

		/// <summary>Pressed by number, or a left click (down and up) inside the rect.</summary>
		internal static bool Clicked(int id)
		{
			if (id == pressedId) return true;
			Rect? r = controls[id].rect;
			return r.HasValue && Input.GetMouseButtonUp(0) && r.Value.Contains(downPosition) && r.Value.Contains(GuiMouse);
		}

		internal static string Typed(int id, string text, int maxLength)
		{
			if (id != typedId) return text;
			string typed = typeText;
			return typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
		}

		public static bool Button(Rect position, string text) { return Clicked(Record("Button", text, position)); }
		public static bool Toggle(Rect position, bool value, string text) { return Toggle((Rect?)position, value, text); }
		internal static bool Toggle(Rect? position, bool value, string text) { return Clicked(Record("Toggle", text + (value ? " [x]" : " [ ]"), position)) ? !value : value; }
		public static void Box(Rect position, string text) { Record("Box", text, position); }
		/// <summary>
		/// The style is ignored here, and only the kind, text and rect are recorded; Unity draws
		/// the box with the given style.
		/// </summary>
		public static void Box(Rect position, string text, GUIStyle style) { Record("Box", text, position); }
		/// <summary>
		/// The style is ignored, as for Box.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) { Record("Label", text, position); }
		public static void DrawTexture(Rect position, Texture image) { Record("Texture", string.Empty, position, image); }
		public static string TextField(Rect position, string text, int maxLength) { return Typed(Record("TextField", text, position), text, maxLength); }
		/// <summary>
		/// Both calls do nothing in this stub, so names and keyboard focus are never set; Unity
		/// names the next control and moves keyboard focus to the named one.
		/// </summary>
		public static void SetNextControlName(string name) { }
		public static void FocusControl(string name) { }

		/// <summary>Each choice is a control of its own; a pressed choice becomes the selection.</summary>
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
		{
			int rows = (texts.Length + xCount - 1) / xCount;
			float w = position.width / xCount, h = position.height / Math.Max(1, rows);
			int result = selected;
			for (int i = 0; i < texts.Length; i++)
			{
				Rect r = new Rect(position.x + (i % xCount) * w, position.y + (i / xCount) * h, w, h);
				if (Clicked(Record("Choice", (i == selected ? "*" : "") + texts[i], r))) result = i;
			}
			return result;
		}

		/// <summary>
		/// The scroll position comes back unchanged, the flags are ignored and nothing is clipped
		/// to position; in Unity, user scrolling changes the returned position and the view is
		/// clipped.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			Vector2 o = offsets.Peek();
			offsets.Push(new Vector2(o.x + position.x - scrollPosition.x, o.y + position.y - scrollPosition.y));
			return scrollPosition;
		}

		public static void EndScrollView() { if (offsets.Count > 1) offsets.Pop(); }

		/// <summary>The recorded controls, numbered as press and type take them.</summary>
		internal static string Listing()
		{
			listing = controls;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < controls.Count; i++)
			{
				Control c = controls[i];
				sb.Append("[" + i + "] " + c.kind + " \"" + c.text + "\"");
				if (c.rect.HasValue) sb.Append(" " + c.rect.Value);
				if (c.color != Color.white) sb.Append(" colour=" + c.color);
				if (c.kind == "Texture") sb.Append(" texture=" + (c.texture ?? "none"));
				sb.AppendLine();
			}
			return sb.ToString();
		}
	}

	/// <summary>Layout controls are recorded without rects; they are pressed by number.</summary>
	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style) { GUI.Record("Window", text, screenRect); }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void Space(float pixels) { }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Record("Label", text, null); }
		public static void Box(string text, params GUILayoutOption[] options) { GUI.Record("Box", text, null); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(GUI.Record("Button", text, null)); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Toggle(null, value, text); }
		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.Typed(GUI.Record("TextField", text, null), text, int.MaxValue); }
	}
}
