// Stand-in for the Unity engine: cameras, meshes, renderers, text meshes, textures, audio and
// physics. Data is kept and projections and ray casts are computed; nothing is drawn or played.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextureFormat { ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0 }

	public class Shader : Object
	{
		/// <summary>A blank placeholder for any name.</summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		/// <summary>
		/// The shader argument is ignored and no shader is kept; in Unity the new material uses the
		/// given shader.
		/// </summary>
		public Material(Shader shader) { }
		public Material(Material source) { color = source.color; name = source.name; }
	}

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		/// <summary>
		/// These three do nothing and the constructors above keep no size, so no pixel data exists
		/// here; in Unity they write, read back and upload texture pixels.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
	}

	public class Font : Object { }

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Mesh : Object
	{
		Vector3[] meshVertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Color[] colors = new Color[0];
		public Vector2[] uv = new Vector2[0];
		/// <summary>Returns a copy, as the engine does.</summary>
		public Vector3[] vertices { get { return (Vector3[])meshVertices.Clone(); } set { meshVertices = (Vector3[])value.Clone(); } }
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }
	}

	public class MeshFilter : Component
	{
		Mesh meshInstance;
		public Mesh mesh
		{
			get { if (meshInstance == null) meshInstance = new Mesh(); return meshInstance; }
			set { meshInstance = value; }
		}
	}

	public class Renderer : Component
	{
		Material[] rendererMaterials = { new Material((Shader)null) };
		public Material material { get { return rendererMaterials[0]; } set { rendererMaterials = new[] { value }; } }
		public Material[] materials { get { return rendererMaterials; } set { rendererMaterials = value; } }

		internal override Component CloneFor(GameObject owner)
		{
			Renderer copy = (Renderer)base.CloneFor(owner);
			copy.rendererMaterials = rendererMaterials.Select(m => m == null ? null : new Material(m)).ToArray();
			return copy;
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];
		public float startWidth, endWidth;
		public Color startColor, endColor;
		public int positionCount { get { return positions.Length; } set { Array.Resize(ref positions, value); } }
		/// <summary>An index out of range is ignored.</summary>
		public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < positions.Length) positions[index] = position; }
	}

	public class TextMesh : Component
	{
		public string text = string.Empty;
		public Font font;
		public float characterSize = 1;
		public int fontSize;
		public TextAnchor anchor;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public bool orthographic;
		public float orthographicSize = 5;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture;
		/// <summary>
		/// Always Screen.height, whatever targetTexture is set to; in Unity it follows the camera's
		/// render target.
		/// </summary>
		public int pixelHeight { get { return Screen.height; } }

		/// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				if (Player.mainCamera == null || !Player.mainCamera.enabled || !Player.mainCamera.gameObject.activeInHierarchy)
					Player.mainCamera = Player.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
				return Player.mainCamera;
			}
		}

		/// <summary>
		/// Does nothing here, while Unity's Render draws the camera's view into its target.
		/// </summary>
		public void Render() { }

		/// <summary>Screen units per world unit at distance one (perspective) or at any depth (orthographic).</summary>
		float Scale(float depth)
		{
			float half = Screen.height * 0.5f;
			if (orthographic) return half / orthographicSize;
			return half / ((float)Math.Tan(fieldOfView * Math.PI / 360.0) * depth);
		}

		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			Transform t = transform;
			Vector3 d = world - t.position;
			float depth = Vector3.Dot(d, t.forward);
			float scale = Scale(depth);
			return new Vector3(Screen.width * 0.5f + Vector3.Dot(d, t.right) * scale, Screen.height * 0.5f + Vector3.Dot(d, t.up) * scale, depth);
		}

		public Vector3 ScreenToWorldPoint(Vector3 screen)
		{
			Transform t = transform;
			float scale = Scale(screen.z);
			if (float.IsInfinity(scale)) return t.position;
			return t.position + t.right * ((screen.x - Screen.width * 0.5f) / scale) + t.up * ((screen.y - Screen.height * 0.5f) / scale) + t.forward * screen.z;
		}

		public Ray ScreenPointToRay(Vector3 screen)
		{
			if (orthographic)
				return new Ray(ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0)), transform.forward);
			return new Ray(transform.position, ScreenToWorldPoint(new Vector3(screen.x, screen.y, 1)) - transform.position);
		}
	}

	public class Collider : Component
	{
		internal virtual bool Raycast(Ray ray, out float distance) { distance = 0; return false; }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		/// <summary>Tests every triangle of sharedMesh, offset by the object's position.</summary>
		internal override bool Raycast(Ray ray, out float distance)
		{
			distance = float.MaxValue;
			if (sharedMesh == null) return false;
			Vector3[] v = sharedMesh.vertices;
			int[] tri = sharedMesh.triangles;
			// Only the position is applied, so a rotated or scaled object is tested as if
			// unrotated and unscaled; Unity's mesh colliders use the full transform.
			Vector3 offset = transform.position;
			for (int i = 0; i + 2 < tri.Length; i += 3)
			{
				float d;
				if (RayTriangle(ray, v[tri[i]] + offset, v[tri[i + 1]] + offset, v[tri[i + 2]] + offset, out d) && d < distance)
					distance = d;
			}
			return distance < float.MaxValue;
		}

		static bool RayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
		{
			distance = 0;
			Vector3 e1 = b - a, e2 = c - a;
			Vector3 p = Vector3.Cross(ray.direction, e2);
			float det = Vector3.Dot(e1, p);
			if (Math.Abs(det) < 1e-8f) return false;
			Vector3 s = ray.origin - a;
			float u = Vector3.Dot(s, p) / det;
			if (u < 0 || u > 1) return false;
			Vector3 q = Vector3.Cross(s, e1);
			float w = Vector3.Dot(ray.direction, q) / det;
			if (w < 0 || u + w > 1) return false;
			distance = Vector3.Dot(e2, q) / det;
			return distance >= 0;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		internal override bool Raycast(Ray ray, out float distance)
		{
			Vector3 s = transform.localScale;
			float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			Vector3 oc = ray.origin - transform.position;
			float b = Vector3.Dot(oc, ray.direction);
			float disc = b * b - (Vector3.Dot(oc, oc) - r * r);
			distance = disc < 0 ? 0 : -b - (float)Math.Sqrt(disc);
			return disc >= 0 && distance >= 0;
		}
	}

	/// <summary>
	/// With no override, the base Raycast reports no hit, so a capsule is never hit here, unlike in
	/// Unity.
	/// </summary>
	public class CapsuleCollider : Collider { }

	public static class Physics
	{
		/// <summary>The nearest hit among the active colliders of the scene.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit)
		{
			hit = new RaycastHit();
			float best = float.MaxValue;
			foreach (GameObject o in Player.objects.Where(o => !o.isAsset && o.activeInHierarchy).ToList())
			{
				foreach (Collider c in o.GetComponents<Collider>())
				{
					float d;
					if (c.Raycast(ray, out d) && d < best)
					{
						best = d;
						hit.collider = c;
						hit.point = ray.GetPoint(d);
					}
				}
			}
			return hit.collider != null;
		}
	}
}
