// Stand-in for Unity's asset types (Texture, Texture2D, RenderTexture, Sprite, Material, Shader, TextAsset, AudioClip): blank placeholders that keep what is set.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public int depth { get; set; }
		/// <summary>
		/// Allocates nothing and always returns true in this stub, where Unity creates the texture
		/// on the graphics device.
		/// </summary>
		public bool Create() { return true; }
	}

	public sealed class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect;
		Vector2 m_Pivot;
		float m_PixelsPerUnit = 100f;
		Vector4 m_Border;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, Vector4.zero); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, Vector4 border)
		{
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit;
			s.m_Border = border;
			if ((object)texture != null) s.name = texture.name;
			return s;
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }
		public Vector4 border { get { return m_Border; } }
		public Bounds bounds
		{
			get
			{
				Vector2 size = m_Rect.size / m_PixelsPerUnit;
				Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
				return new Bounds(center, size);
			}
		}
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Gives a new shader for any name in this stub, where Unity returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
	}

	// Keeps the property values set on it; every property exists.
	public class Material : Object
	{
		readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; name = (object)shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<string, object> kv in source.m_Props) m_Props[kv.Key] = kv.Value;
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex_Offset", Vector2.zero); } set { m_Props["_MainTex_Offset"] = value; } }
		public Vector2 mainTextureScale { get { return Get("_MainTex_Scale", Vector2.one); } set { m_Props["_MainTex_Scale"] = value; } }

		T Get<T>(string n, T def) { object v; return m_Props.TryGetValue(n, out v) && v is T ? (T)v : def; }
		/// <summary>
		/// Unity answers false for a name that the material's shader does not have.
		/// </summary>
		public bool HasProperty(string n) { return true; }
		public void SetFloat(string n, float value) { m_Props[n] = value; }
		public void SetColor(string n, Color value) { m_Props[n] = value; }
		public Color GetColor(string n) { return Get(n, Color.white); }
		public void SetVector(string n, Vector4 value) { m_Props[n] = value; }
		public void SetMatrix(string n, Matrix4x4 value) { m_Props[n] = value; }
	}

	public class TextAsset : Object
	{
		byte[] m_Bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }

		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }
		public override string ToString() { return text; }
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}
}
