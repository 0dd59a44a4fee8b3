// Stand-in for UnityEngine renderers, cameras, audio and particles (Unity engine): plain holders of their state; nothing is drawn or heard.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1 }

	public class Renderer : Component
	{
		Material[] m_Materials;

		public bool enabled { get; set; } = true;

		// One blank material stands in for missing art
		Material[] Shared
		{
			get
			{
				if (m_Materials == null)
					m_Materials = new Material[] { new Material() };
				return m_Materials;
			}
		}

		// A copy of the array, as in Unity
		public Material[] materials { get { return (Material[])Shared.Clone(); } set { m_Materials = (Material[])value.Clone(); } }

		public Material material
		{
			get { return Shared.Length > 0 ? Shared[0] : null; }
			set
			{
				if (Shared.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
					m_Mesh = new Mesh();
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}

	// Holds the settings the game gives a camera; nothing is drawn
	public class Camera : Behaviour
	{
		public RenderTexture targetTexture;
		public int cullingMask = -1;
		public float depth;
		public float nearClipPlane = 0.3f;
		public float fieldOfView = 60f;
		public Rect pixelRect;
	}

	public class AudioClip : Object
	{
	}

	// isPlaying is true from Play until Stop
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}

	public class ParticleSystem : Component
	{
		public float startDelay;
		public float duration = 5f;

		public void Clear(bool withChildren = true) { }
	}
}
