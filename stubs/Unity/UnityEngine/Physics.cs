// Stand-in for UnityEngine physics (Unity engine): raycasts against box colliders, rigidbody motion under gravity and forces, trigger/collision messages from box overlaps.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum Space { World = 0, Self = 1 }

	public struct LayerMask
	{
		int m_Mask;

		// Unity's built-in layers, then the game's own
		static readonly Dictionary<string, int> layers = new Dictionary<string, int> {
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
			{ "2DLayer", 8 }, { "2DLayer3DObjects", 9 }, { "2DLayerParticle", 10 }, { "CarParent", 11 } };

		public static int NameToLayer(string layerName)
		{
			int layer;
			return layerName != null && layers.TryGetValue(layerName, out layer) ? layer : -1;
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.m_Mask = intVal;
			return mask;
		}
	}

	/// <summary>
	/// Unlike Unity's RaycastHit, this one carries only the distance and the collider; it has no
	/// point or normal.
	/// </summary>
	public struct RaycastHit
	{
		public float distance;
		public Collider collider;

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	// What one side of a collision learns about the other
	public class Collision
	{
		public Collider collider;
		public ContactPoint[] contacts;

		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger;

		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		// The rigidbody on this object or the nearest parent
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null)
						return r;
				}
				return null;
			}
		}

		internal bool Live { get { return this != null && enabled && gameObject.activeInHierarchy; } }

		internal virtual bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			return false;
		}
	}

	// A box of size around center, in the collider's transform (position, rotation and scale)
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 e = size * 0.5f;
				Bounds b = new Bounds(transform.TransformPoint(center - e), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) != 0 ? -e.x : e.x, (i & 2) != 0 ? -e.y : e.y, (i & 4) != 0 ? -e.z : e.z)));
				return b;
			}
		}

		// Slab test in the box's own space; a ray starting inside does not hit, as in Unity
		internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 o = transform.InverseTransformPoint(origin);
			Vector3 d = transform.InverseTransformPoint(origin + direction) - o;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float min = center[i] - Mathf.Abs(size[i]) * 0.5f, max = center[i] + Mathf.Abs(size[i]) * 0.5f;
				if (Mathf.Abs(d[i]) < 1E-08f)
				{
					if (o[i] < min || o[i] > max)
						return false;
					continue;
				}
				float t1 = (min - o[i]) / d[i], t2 = (max - o[i]) / d[i];
				if (t1 > t2)
				{
					float s = t1;
					t1 = t2;
					t2 = s;
				}
				near = Mathf.Max(near, t1);
				far = Mathf.Min(far, t2);
			}
			if (near < 0f || near > far || near > maxDistance)
				return false;
			hit.distance = near;
			hit.collider = this;
			return true;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public float maxAngularVelocity = 7f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool freezeRotation;
		Vector3 force, impulse, torque, angularImpulse;

		// Forces and impulses wait for the next physics step; a kinematic body takes none
		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
				return;
			if (mode == ForceMode.Force)
				force += f;
			else if (mode == ForceMode.Acceleration)
				force += f * mass;
			else if (mode == ForceMode.Impulse)
				impulse += f;
			else
				impulse += f * mass;
		}

		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
				return;
			if (mode == ForceMode.Force)
				torque += t;
			else if (mode == ForceMode.Acceleration)
				torque += t * mass;
			else if (mode == ForceMode.Impulse)
				angularImpulse += t;
			else
				angularImpulse += t * mass;
		}

		public void AddForceAtPosition(Vector3 f, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(f, mode);
			AddTorque(Vector3.Cross(position - transform.position, f), mode);
		}

		internal void Step(float dt)
		{
			if (!isKinematic)
			{
				velocity += force / mass * dt + impulse / mass;
				if (useGravity)
					velocity += Physics.gravity * dt;
				velocity *= Mathf.Clamp01(1f - drag * dt);
				angularVelocity += torque / mass * dt + angularImpulse / mass;
				angularVelocity = Vector3.ClampMagnitude(angularVelocity * Mathf.Clamp01(1f - angularDrag * dt), maxAngularVelocity);
				transform.position += velocity * dt;
				if (!freezeRotation && angularVelocity.sqrMagnitude > 0f)
					transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
			}
			force = impulse = torque = angularImpulse = Vector3.zero;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// Pairs of colliders touching at the last step, and whether the touch is a trigger one
		static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

		// Nearest hit among the enabled colliders of active objects whose layer is in the mask
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			direction = direction.normalized;
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				RaycastHit h;
				if (c.Live && ((1 << c.gameObject.layer) & layerMask) != 0 && c.Raycast(origin, direction, maxDistance, out h) && (!found || h.distance < hitInfo.distance))
				{
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}

		// One fixed step: moves the bodies, then sends Enter/Stay/Exit messages for overlapping colliders
		internal static void Simulate(float dt)
		{
			// Bodies move only by their velocity and the forces added to them. Unlike Unity,
			// nothing stops overlapping colliders or pushes them apart: they pass through each
			// other and only receive the trigger or collision messages.
			foreach (Rigidbody r in Object.FindObjectsOfType(typeof(Rigidbody)))
				if (r != null && r.gameObject.activeInHierarchy)
					r.Step(dt);

			// each live collider with its body and bounds, taken once per step
			List<Collider> live = new List<Collider>();
			List<Rigidbody> bodies = new List<Rigidbody>();
			List<Bounds> boxes = new List<Bounds>();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
				if (c.Live)
				{
					live.Add(c);
					bodies.Add(c.attachedRigidbody);
					boxes.Add(c.bounds);
				}

			Dictionary<(Collider, Collider), bool> now = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < live.Count; i++)
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					Rigidbody ra = bodies[i], rb = bodies[j];
					if ((ra == null && rb == null) || ra == rb)
						continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic))
						continue;
					// Overlap is tested on axis-aligned bounds. A rotated box can therefore count
					// as touching where Unity's exact shape test would find no contact.
					if (!boxes[i].Intersects(boxes[j]) || !a.Live || !b.Live)
						continue;
					(Collider, Collider) key = Key(a, b);
					now[key] = trigger;
					Notify(a, b, trigger, touching.ContainsKey(key) ? "Stay" : "Enter");
				}

			foreach (KeyValuePair<(Collider, Collider), bool> p in touching)
				if (!now.ContainsKey(p.Key) && p.Key.Item1.Live && p.Key.Item2.Live)
					Notify(p.Key.Item1, p.Key.Item2, p.Value, "Exit");
			touching = now;
		}

		static (Collider, Collider) Key(Collider a, Collider b)
		{
			return RuntimeHelpers.GetHashCode(a) <= RuntimeHelpers.GetHashCode(b) ? (a, b) : (b, a);
		}

		static void Notify(Collider a, Collider b, bool trigger, string phase)
		{
			if (trigger)
			{
				Send(a, "OnTrigger" + phase, b);
				Send(b, "OnTrigger" + phase, a);
			}
			else
			{
				Send(a, "OnCollision" + phase, Touch(a, b));
				Send(b, "OnCollision" + phase, Touch(b, a));
			}
		}

		// The collision as self sees it: the contact in the middle of the overlap
		static Collision Touch(Collider self, Collider other)
		{
			Bounds s = self.bounds, o = other.bounds;
			Vector3 min = Vector3.Max(s.min, o.min), max = Vector3.Min(s.max, o.max);
			Collision c = new Collision();
			c.collider = other;
			c.contacts = new ContactPoint[] { new ContactPoint { point = (min + max) * 0.5f } };
			return c;
		}

		// To the collider's object, and to its rigidbody's object when that is another one
		static void Send(Collider self, string method, object arg)
		{
			if (self == null)
				return;
			GameObject go = self.gameObject;
			Rigidbody r = self.attachedRigidbody;
			go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
			if (r != null && r.gameObject != go)
				r.gameObject.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
		}
	}
}
