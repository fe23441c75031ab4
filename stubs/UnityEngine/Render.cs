// Stand-in for Unity's rendering types (Renderer, SpriteRenderer, TrailRenderer, ParticleSystem, Material, Sprite,
// Texture, Texture2D, RenderTexture, TextAsset), written from the calls in src/. Nothing is drawn: these hold values;
// Renderer.isVisible tests the bounds against Camera.main, and Texture2D.EncodeToPNG writes a real PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TransparencySortMode { Default = 0, Orthographic = 2 }

	public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		/// <summary>
		/// A plain stored reference, null unless set; Unity's getter instead hands back a
		/// per-renderer copy of the shared material.
		/// </summary>
		public Material material { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }

		// World-space box; a plain renderer is a point at its transform.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// True when some part of the bounds is in front of Camera.main and inside its viewport.
		public bool isVisible
		{
			get {
				Camera cam = Camera.main;
				if (!enabled || !gameObject.activeInHierarchy || cam == null) return false;
				Bounds b = bounds;
				Vector3 lo = b.min, hi = b.max;
				float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
				bool front = false;
				for (int i = 0; i < 8; i++) {
					Vector3 p = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
					Vector3 v = cam.WorldToViewportPoint(p);
					if (v.z <= 0f) continue;
					front = true;
					x0 = Mathf.Min(x0, v.x); x1 = Mathf.Max(x1, v.x);
					y0 = Mathf.Min(y0, v.y); y1 = Mathf.Max(y1, v.y);
				}
				return front && x0 <= 1f && x1 >= 0f && y0 <= 1f && y1 >= 0f;
			}
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		public override Bounds bounds
		{
			get {
				if (sprite == null) return base.bounds;
				Bounds local = sprite.bounds;
				Vector3 lo = local.min, hi = local.max;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 4; i++) {
					Vector3 p = transform.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, local.center.z));
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
				Bounds b = new Bounds();
				b.SetMinMax(min, max);
				return b;
			}
		}
	}

	public sealed class TrailRenderer : Renderer
	{
	}

	public class Material : Object
	{
	}

	public sealed class Sprite : Object
	{
		// Local bounds around the pivot (centre), in world units.
		public Bounds bounds { get; private set; }

		// Host-side maker for placeholder art: a blank sprite of the given size in world units.
		public static Sprite Blank(string name, float width, float height)
		{
			Sprite s = new Sprite { bounds = new Bounds(Vector3.zero, new Vector3(width, height, 0f)) };
			s.name = name;
			return s;
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }

		public string text { get; private set; }
	}

	public class Texture : Object
	{
		protected int w, h;

		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public sealed class RenderTexture : Texture
	{
		/// <summary>
		/// depth is ignored and no pixel storage is made; in Unity it sets the depth buffer's bit
		/// count.
		/// </summary>
		public RenderTexture(int width, int height, int depth) { w = width; h = height; }

		public static RenderTexture active { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		readonly byte[] rgba;

		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
			rgba = new byte[width * height * 4];
		}

		// Nothing is rendered, so the read area becomes opaque black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = Math.Max(destY, 0); y < Math.Min(destY + (int)source.height, h); y++)
				for (int x = Math.Max(destX, 0); x < Math.Min(destX + (int)source.width, w); x++) {
					int i = (y * w + x) * 4;
					rgba[i] = rgba[i + 1] = rgba[i + 2] = 0;
					rgba[i + 3] = 255;
				}
		}

		// An RGBA PNG of the texture (row 0 is the bottom, as in Unity).
		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
				for (int y = h - 1; y >= 0; y--) {
					z.WriteByte(0);
					z.Write(rgba, y * w * 4, w * 4);
				}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] ihdr = new byte[13];
			BigEndian(ihdr, 0, (uint)w);
			BigEndian(ihdr, 4, (uint)h);
			ihdr[8] = 8;
			ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BigEndian(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			BigEndian(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
			foreach (byte b in data) crc = Crc(crc, b);
			byte[] tail = new byte[4];
			BigEndian(tail, 0, ~crc);
			s.Write(head);
			s.Write(data);
			s.Write(tail);
		}

		static uint Crc(uint crc, byte b)
		{
			crc ^= b;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			return crc;
		}
	}

	// Holds the values src sets and reads; no particles are simulated. A non-looping system stops after duration.
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Color32 color { get; set; }
		}

		Particle[] particles = new Particle[0];
		float time;

		public bool playOnAwake { get; set; } = true;
		public bool loop { get; set; } = true;
		public float duration { get; set; } = 5f;
		public bool enableEmission { get; set; } = true;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startRotation { get; set; }
		public ParticleSystemSimulationSpace simulationSpace { get; set; }
		public bool isPlaying { get; private set; }
		public bool isStopped { get { return !isPlaying; } }
		public int particleCount { get { return particles.Length; } }

		public void Play()
		{
			if (!isPlaying) time = 0f;
			isPlaying = true;
		}

		public void Stop() { isPlaying = false; }
		public void Clear() { particles = new Particle[0]; }
		/// <summary>
		/// Same as isPlaying, so it turns false at Stop; Unity's IsAlive stays true after Stop
		/// while live particles remain.
		/// </summary>
		public bool IsAlive() { return isPlaying; }

		public int GetParticles(Particle[] into)
		{
			int n = Math.Min(into.Length, particles.Length);
			Array.Copy(particles, into, n);
			return n;
		}

		public void SetParticles(Particle[] from, int size)
		{
			particles = new Particle[Math.Min(size, from.Length)];
			Array.Copy(from, particles, particles.Length);
		}

		void OnEnable() { if (playOnAwake) Play(); }
		void OnDisable() { isPlaying = false; Clear(); }

		void Update()
		{
			if (!isPlaying || loop) return;
			time += Time.deltaTime;
			if (time >= duration) isPlaying = false;
		}
	}
}
