// Stand-in for UnityEngine textures, materials, shaders, fonts and meshes (Unity engine): Texture2D keeps real pixels (PNG through BigGustave); the web camera shows a picture file (GAME_WEBCAM_IMAGE); the rest is plain state.
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, ARGB32 = 5, RGB565 = 7 }
	public enum RenderTextureFormat { ARGB32 = 0 }
	public enum RenderTextureReadWrite { sRGB = 2 }
	public enum ThreadPriority { Low = 0, Normal = 2 }

	public class Texture : Object
	{
		internal int m_Width, m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	// Pixels are kept row by row from the bottom row up, as in Unity
	public class Texture2D : Texture
	{
		Color32[] pixels = new Color32[0];

		public TextureFormat format { get; private set; }

		public Texture2D() : this(0, 0) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) : this(width, height, format, mipmap) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Allocate(width, height);
		}

		void Allocate(int w, int h)
		{
			m_Width = w;
			m_Height = h;
			pixels = new Color32[w * h];
		}

		// Coordinates out of the texture repeat, as with Unity's default wrap mode
		int Index(int x, int y)
		{
			x %= m_Width;
			y %= m_Height;
			return (y < 0 ? y + m_Height : y) * m_Width + (x < 0 ? x + m_Width : x);
		}

		Color32 Stored(Color32 c)
		{
			if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565)
				c.a = 255;
			return c;
		}

		public Color GetPixel(int x, int y) { return pixels.Length == 0 ? Color.clear : (Color)pixels[Index(x, y)]; }

		public void SetPixel(int x, int y, Color color)
		{
			if (pixels.Length > 0)
				pixels[Index(x, y)] = Stored(color);
		}

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

		public void SetPixels32(Color32[] colors)
		{
			for (int i = 0; i < pixels.Length && i < colors.Length; i++)
				pixels[i] = Stored(colors[i]);
		}

		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		public void Compress(bool highQuality) { }

		// Copies from RenderTexture.active; nothing is rendered, so the area comes out blank
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < m_Width && destY + y < m_Height)
						pixels[(destY + y) * m_Width + destX + x] = Stored(new Color32(0, 0, 0, 0));
		}

		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24 && format != TextureFormat.RGB565;
			PngBuilder png = PngBuilder.Create(m_Width, m_Height, alpha);
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = pixels[y * m_Width + x];
					png.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, m_Height - 1 - y);
				}
			return png.Save();
		}

		// Takes size and pixels from PNG data; false (texture unchanged) when the data is no PNG
		public bool LoadImage(byte[] data)
		{
			Png png;
			try
			{
				png = Png.Open(data);
			}
			catch (Exception)
			{
				return false;
			}
			format = TextureFormat.ARGB32;
			Allocate(png.Width, png.Height);
			for (int y = 0; y < m_Height; y++)
				for (int x = 0; x < m_Width; x++)
				{
					Pixel p = png.GetPixel(x, m_Height - 1 - y);
					pixels[y * m_Width + x] = new Color32(p.R, p.G, p.B, p.A);
				}
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture() { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_Width = width;
			m_Height = height;
		}
	}

	// A camera device: it shows the picture of the PNG file named by GAME_WEBCAM_IMAGE (at that picture's size), else a blank frame of the requested size
	public class WebCamTexture : Texture
	{
		Texture2D picture;

		public int videoRotationAngle { get { return 0; } }

		public WebCamTexture() : this(640, 480) { }

		public WebCamTexture(int requestedWidth, int requestedHeight)
		{
			m_Width = requestedWidth;
			m_Height = requestedHeight;
			string file = Environment.GetEnvironmentVariable("GAME_WEBCAM_IMAGE");
			Texture2D shown = new Texture2D();
			if (!string.IsNullOrEmpty(file) && File.Exists(file) && shown.LoadImage(File.ReadAllBytes(file)))
			{
				picture = shown;
				m_Width = shown.width;
				m_Height = shown.height;
			}
		}

		public void Play() { }
		public void Pause() { }
		public void Stop() { }

		public Color32[] GetPixels32(Color32[] colors = null)
		{
			if (colors == null || colors.Length < m_Width * m_Height)
				colors = new Color32[m_Width * m_Height];
			Color32[] shown = picture != null ? picture.GetPixels32() : new Color32[0];
			for (int i = 0; i < colors.Length; i++)
				colors[i] = i < shown.Length ? shown[i] : new Color32(0, 0, 0, 255);
			return colors;
		}
	}

	public class Font : Object
	{
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			Shader s = new Shader();
			s.name = name;
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader;
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			textures = new Dictionary<string, Texture>(source.textures);
			colors = new Dictionary<string, Color>(source.colors);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }

		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(propertyName, out t) ? t : null;
		}

		// nothing is drawn, so tiling is not kept
		public void SetTextureScale(string propertyName, Vector2 scale) { }
		public void SetTextureOffset(string propertyName, Vector2 offset) { }
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
		public int vertexCount { get { return m_Vertices.Length; } }

		// Nothing reads the bounds here, and no triangles are kept for normals
		public void RecalculateBounds() { }

		public void RecalculateNormals() { }
	}
}
