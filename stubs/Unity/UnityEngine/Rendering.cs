// Stand-in for UnityEngine renderers, cameras, audio and particles (Unity engine): plain holders of their state; nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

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

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}

	// Looks along its transform's forward axis; projections use plain perspective or orthographic maths
	public class Camera : Behaviour
	{
		public RenderTexture targetTexture;
		public int cullingMask = -1;
		public float depth;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		bool hasPixelRect;
		Rect m_PixelRect;

		// The first enabled camera tagged MainCamera, else the first enabled one
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in Object.FindObjectsOfType(typeof(Camera)))
				{
					if (!c.enabled || !c.gameObject.activeInHierarchy)
						continue;
					if (c.gameObject.tag == "MainCamera")
						return c;
					if (first == null)
						first = c;
				}
				return first;
			}
		}

		public Rect pixelRect
		{
			get
			{
				if (hasPixelRect)
					return m_PixelRect;
				return targetTexture != null ? new Rect(0f, 0f, targetTexture.width, targetTexture.height) : new Rect(0f, 0f, Screen.width, Screen.height);
			}
			set { m_PixelRect = value; hasPixelRect = true; }
		}

		public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		public void Render() { }

		// Half height of the view at distance z
		float HalfHeight(float z) { return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z; }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hh = HalfHeight(l.z), hw = hh * aspect;
			return new Vector3(0.5f + 0.5f * l.x / hw, 0.5f + 0.5f * l.y / hh, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hh = HalfHeight(position.z), hw = hh * aspect;
			Vector3 l = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
			return transform.position + transform.rotation * l;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return ViewportToWorldPoint(new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z));
		}
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	// isPlaying is true from Play until Stop or Pause
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}

	public class ParticleSystem : Component
	{
		public float startDelay;
		public float duration = 5f;

		public bool isPlaying { get; private set; }

		public void Play(bool withChildren = true) { foreach (ParticleSystem p in Family(withChildren)) p.isPlaying = true; }
		public void Stop(bool withChildren = true) { foreach (ParticleSystem p in Family(withChildren)) p.isPlaying = false; }
		public void Pause(bool withChildren = true) { foreach (ParticleSystem p in Family(withChildren)) p.isPlaying = false; }
		public void Clear(bool withChildren = true) { }

		IEnumerable<ParticleSystem> Family(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}
	}
}
