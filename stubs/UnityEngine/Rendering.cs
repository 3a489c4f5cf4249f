// Stand-in for UnityEngine's rendering types (Unity is absent): Renderer, MeshRenderer, TrailRenderer, Material,
// MaterialPropertyBlock, Shader, Texture, Texture2D, Sprite, Light, ParticleSystem and Camera. Nothing is drawn: each
// keeps the values set on it. Camera does the real projection maths; Texture2D reads PNG/JPEG sizes and writes a blank PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
	public class Shader : Object
	{
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; name = ""; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			mainTexture = source.mainTexture;
			m_Values = new Dictionary<string, object>(source.m_Values);
		}
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public void SetColor(string propertyName, Color value) { m_Values[propertyName] = value; }
		public void SetFloat(string propertyName, float value) { m_Values[propertyName] = value; }
		public Color GetColor(string propertyName) { object v; return m_Values.TryGetValue(propertyName, out v) ? (Color)v : default(Color); }
		public float GetFloat(string propertyName) { object v; return m_Values.TryGetValue(propertyName, out v) ? (float)v : 0f; }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public void SetColor(string name, Color value) { m_Values[name] = value; }
		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public void SetTexture(string name, Texture value) { m_Values[name] = value; }
		public Color GetColor(string name) { object v; return m_Values.TryGetValue(name, out v) ? (Color)v : default(Color); }
		public float GetFloat(string name) { object v; return m_Values.TryGetValue(name, out v) ? (float)v : 0f; }
	}

	public class Renderer : Component
	{
		// A copy (Instantiate) makes its own material instance and has no property block, as in Unity.
		[NonSerialized] Material m_Instance;
		[NonSerialized] MaterialPropertyBlock m_Block;

		public bool enabled { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;

		// A renderer from a scene has a material; a blank one stands in until the start sets others.
		public Material[] sharedMaterials { get; set; } = { new Material((Shader)null) { name = "Default-Material" } };
		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { sharedMaterials = new[] { value }; m_Instance = null; }
		}
		// As in Unity, the first read makes this renderer its own copy of the shared material.
		public Material material
		{
			get
			{
				if (m_Instance == null && sharedMaterial != null)
				{
					m_Instance = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
					sharedMaterials[0] = m_Instance;
				}
				return m_Instance;
			}
			set { sharedMaterial = value; m_Instance = value; }
		}
		public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_Values.Clear();
			if (m_Block != null)
			{
				foreach (KeyValuePair<string, object> kv in m_Block.m_Values)
				{
					dest.m_Values[kv.Key] = kv.Value;
				}
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; name = ""; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { this.format = format; }
		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

		// Reads the image's size from its PNG or JPEG header; like Unity, a failed load leaves an 8x8 texture.
		public bool LoadImage(byte[] data)
		{
			int w = 0, h = 0;
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				w = BigEndian(data, 16, 4);
				h = BigEndian(data, 20, 4);
			}
			else if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(data, i + 2, 2))
				{
					byte m = data[i + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						h = BigEndian(data, i + 5, 2);
						w = BigEndian(data, i + 7, 2);
						break;
					}
				}
			}
			bool ok = w > 0 && h > 0;
			width = ok ? w : 8;
			height = ok ? h : 8;
			return ok;
		}

		static int BigEndian(byte[] d, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; ++i)
			{
				v = (v << 8) | d[at + i];
			}
			return v;
		}

		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }

		// Nothing is drawn, so the picture is blank: a valid PNG of this size, every pixel black.
		public byte[] EncodeToPNG()
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = 2;
			Chunk(png, "IHDR", header);
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
			{
				z.Write(new byte[(width * 3 + 1) * height], 0, (width * 3 + 1) * height);
			}
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] buf = new byte[data.Length + 12];
			WriteBigEndian(buf, 0, (uint)data.Length);
			for (int i = 0; i < 4; ++i)
			{
				buf[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, buf, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; ++i)
			{
				crc ^= buf[i];
				for (int k = 0; k < 8; ++k)
				{
					crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
				}
			}
			WriteBigEndian(buf, data.Length + 8, ~crc);
			s.Write(buf, 0, buf.Length);
		}

		static void WriteBigEndian(byte[] d, int at, uint v)
		{
			d[at] = (byte)(v >> 24);
			d[at + 1] = (byte)(v >> 16);
			d[at + 2] = (byte)(v >> 8);
			d[at + 3] = (byte)v;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
		}
	}

	public class Light : Behaviour
	{
	}

	public class ParticleSystem : Component
	{
		public float duration { get; set; } = 5f;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	// Projects with a pinhole camera at the transform, looking along its forward axis; the screen is Screen.width x height.
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;

		// The first enabled camera tagged "MainCamera", as in Unity.
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera"))
					{
						return c;
					}
				}
				return null;
			}
		}

		float Scale() { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float half = Screen.height * 0.5f;
			float depth = local.z != 0 ? local.z : 1e-5f;
			return new Vector3(Screen.width * 0.5f + local.x / (depth * Scale()) * half, half + local.y / (depth * Scale()) * half, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float half = Screen.height * 0.5f;
			Vector3 local = new Vector3((position.x - Screen.width * 0.5f) / half * Scale() * position.z, (position.y - half) / half * Scale() * position.z, position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
			return new Ray(transform.position, far - transform.position);
		}
	}
}
