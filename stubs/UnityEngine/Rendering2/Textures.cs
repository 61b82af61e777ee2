// Stand-in for UnityEngine (Unity engine): Texture, Texture2D (pixels kept in memory), RenderTexture, CustomRenderTexture, Sprite and their format enums.
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14, R8 = 63,
	}
	public enum RenderTextureFormat
	{
		RGB565 = 4, Default = 7, RFloat = 14,
	}

	public class Texture : Object
	{
		protected int m_Width, m_Height;
		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public int anisoLevel { get; set; } = 1;
	}

	/// <summary>A texture whose pixels are kept in memory (row by row from the bottom, as Unity's).</summary>
	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		/// <summary>A blank placeholder texture (what Resources.Load gives for art without a file): 1x1 white.</summary>
		public Texture2D() : this(1, 1) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			m_Width = Math.Max(1, width);
			m_Height = Math.Max(1, height);
			format = textureFormat;
			m_Pixels = new Color[m_Width * m_Height];
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.white;
		}

		public TextureFormat format { get; private set; }
		public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D width is read-only."); }
		public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D height is read-only."); }

		int Index(int x, int y)
		{
			// Out-of-range coordinates always clamp to the edge here; in Unity they clamp or
			// repeat according to the texture's wrapMode.
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return y * m_Width + x;
		}

		public Color GetPixel(int x, int y) => m_Pixels[Index(x, y)];
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			m_Pixels[y * m_Width + x] = color;
		}
		public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null) throw new ArgumentNullException(nameof(colors));
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		/// <summary>Stand-in: pixels are already the texture's data; nothing is uploaded.</summary>
		public void Apply() { }

		/// <summary>Raw bytes in the texture's format (RGBA32/ARGB32/RGB24/BGRA32/Alpha8/R8 are read; others leave the pixels).</summary>
		public void LoadRawTextureData(byte[] data)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));
			int bpp = format switch
			{
				TextureFormat.RGBA32 or TextureFormat.ARGB32 or TextureFormat.BGRA32 => 4,
				TextureFormat.RGB24 => 3,
				TextureFormat.Alpha8 or TextureFormat.R8 => 1,
				_ => 0,
			};
			if (bpp == 0) return;
			if (data.Length < m_Pixels.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
			for (int i = 0; i < m_Pixels.Length; i++)
			{
				int o = i * bpp;
				byte r, g, b, a;
				switch (format)
				{
					case TextureFormat.ARGB32: a = data[o]; r = data[o + 1]; g = data[o + 2]; b = data[o + 3]; break;
					case TextureFormat.BGRA32: b = data[o]; g = data[o + 1]; r = data[o + 2]; a = data[o + 3]; break;
					case TextureFormat.RGB24: r = data[o]; g = data[o + 1]; b = data[o + 2]; a = 255; break;
					case TextureFormat.Alpha8: r = g = b = 255; a = data[o]; break;
					case TextureFormat.R8: r = data[o]; g = b = 0; a = 255; break;
					default: r = data[o]; g = data[o + 1]; b = data[o + 2]; a = data[o + 3]; break;
				}
				m_Pixels[i] = new Color32(r, g, b, a);
			}
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture() : this(256, 256, 0) { }
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width; m_Height = height; this.depth = depth; this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		bool m_Created;
		/// <summary>
		/// Always reports success; Unity's Create returns false when the texture cannot be made.
		/// </summary>
		public bool Create() { m_Created = true; return true; }
		public void Release() { m_Created = false; }
	}

	public enum CustomRenderTextureUpdateMode { Realtime = 1, OnDemand = 2 }
	public enum CustomRenderTextureInitializationSource { TextureAndColor = 0 }

	public class CustomRenderTexture : RenderTexture
	{
		public CustomRenderTexture(int width, int height, RenderTextureFormat format) : base(width, height, 0, format) { }

		public Material material { get; set; }
		public CustomRenderTextureUpdateMode updateMode { get; set; }
		public CustomRenderTextureUpdateMode initializationMode { get; set; }
		public CustomRenderTextureInitializationSource initializationSource { get; set; }
		public Color initializationColor { get; set; } = Color.white;
		public Texture initializationTexture { get; set; }
		public bool doubleBuffered { get; set; }
		/// <summary>Counts of requested updates/initialisations (nothing is drawn).</summary>
		public int updateRequests { get; private set; }
		public int initializeRequests { get; private set; }
		public void Update() { updateRequests++; }
		public void Initialize() { initializeRequests++; }
	}

	public class Sprite : Object
	{
		/// <summary>A blank placeholder sprite (what Resources.Load gives for art without a file): 1x1 pixel of a white texture.</summary>
		public Sprite() { }

		Texture2D m_Texture;
		Rect? m_Rect;
		/// <summary>The texture (a placeholder sprite gets a 1x1 white one of its own name).</summary>
		public Texture2D texture => m_Texture ??= new Texture2D(1, 1) { name = name };
		public Rect rect => m_Rect ?? new Rect(0f, 0f, 1f, 1f);
		public Vector2 pivot { get; private set; } = new Vector2(0.5f, 0.5f);
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		/// <summary>pivot is relative (0..1) as in Unity; the stored pivot is in pixels.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			if (texture == null) throw new ArgumentNullException(nameof(texture));
			if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
				throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
			return new Sprite
			{
				m_Texture = texture,
				m_Rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit,
				name = texture.name,
			};
		}
	}
}
