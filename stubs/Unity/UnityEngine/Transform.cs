// Stand-in for UnityEngine.Transform (Unity engine): hierarchy, Find by path, local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Vector3 localPositionValue = new Vector3(0f, 0f, 0f);
		Quaternion localRotationValue = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 localScaleValue = new Vector3(1f, 1f, 1f);
		Transform parentValue;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition {
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation {
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale {
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 localEulerAngles {
			get { return localRotationValue.eulerAngles; }
			set { localRotationValue = Quaternion.Euler(value); }
		}

		public Vector3 position {
			get { return (object)parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
			set { localPositionValue = (object)parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return (object)parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
			set { localRotationValue = (object)parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// This stub multiplies the parent's lossyScale by localScale component by component and
		/// ignores every rotation in between. Unity derives lossyScale from the full world matrix
		/// instead. So under a rotated parent with uneven scale, the two can differ: a parent
		/// scaled (2,1,1) with a child turned 90° about z gives (2,1,1) here, while Unity reports
		/// about (1,2,1).
		/// </summary>
		public Vector3 lossyScale {
			get { return (object)parentValue == null ? localScaleValue : Mul(parentValue.lossyScale, localScaleValue); }
		}

		public Vector3 forward {
			get { return rotation * new Vector3(0f, 0f, 1f); }
			set { rotation = LookRotation(value, new Vector3(0f, 1f, 0f)); }
		}

		public Vector3 right {
			get { return rotation * new Vector3(1f, 0f, 0f); }
			set { rotation = FromTo(new Vector3(1f, 0f, 0f), value); }
		}

		public Vector3 up {
			get { return rotation * new Vector3(0f, 1f, 0f); }
			set { rotation = FromTo(new Vector3(0f, 1f, 0f), value); }
		}

		public Transform parent {
			get { return parentValue; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			for (Transform t = parent; (object)t != null; t = t.parentValue)
				if (t == this) {
					Debug.LogError("Cannot make '" + name + "' a child of itself.");
					return;
				}
			Vector3 p = position;
			Quaternion r = rotation;
			Vector3 s = lossyScale;
			SetParentRaw(parent);
			if (worldPositionStays) {
				position = p;
				rotation = r;
				localScaleValue = (object)parent == null ? s : Div(s, parent.lossyScale);
			}
			gameObject.SyncTree();
		}

		internal void SetParentRaw(Transform parent)
		{
			if ((object)parentValue != null)
				parentValue.children.Remove(this);
			parentValue = parent;
			if ((object)parent != null)
				parent.children.Add(this);
		}

		public Transform root {
			get {
				Transform t = this;
				while ((object)t.parentValue != null)
					t = t.parentValue;
				return t;
			}
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		// a '/' path of child names; inactive children are found too
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform child in t.children)
					if (child.gameObject.name == part && !child.destroyed) {
						next = child;
						break;
					}
				if ((object)next == null)
					return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		/// <summary>
		/// This applies this object's own combined scale, then its world rotation, then its world
		/// position, instead of multiplying the full chain of parent matrices as Unity does.
		/// Results therefore match Unity only while no rotated ancestor has uneven scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 position)
		{
			return this.position + rotation * Mul(lossyScale, position);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return Div(Quaternion.Inverse(rotation) * (position - this.position), lossyScale);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position = position + (relativeTo == Space.Self ? TransformDirection(translation) : translation);
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
				localRotationValue = localRotationValue * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
			rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, new Vector3(0f, 1f, 0f));
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, new Vector3(0f, 1f, 0f));
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (Dot(dir, dir) > 1e-10f)
				rotation = LookRotation(dir, worldUp);
		}

		static Vector3 Mul(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		static Vector3 Div(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}

		static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		static Vector3 Unit(Vector3 v)
		{
			float m = (float)Math.Sqrt(Dot(v, v));
			return m > 1e-6f ? new Vector3(v.x / m, v.y / m, v.z / m) : new Vector3(0f, 0f, 0f);
		}

		// the rotation whose forward is the given direction and whose up leans to the given up (Quaternion.LookRotation)
		internal static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = Unit(forward);
			if (Dot(f, f) == 0f)
				return new Quaternion(0f, 0f, 0f, 1f);
			Vector3 r = Unit(Cross(upwards, f));
			if (Dot(r, r) == 0f)
				r = Unit(Cross(Math.Abs(f.y) < 0.9f ? new Vector3(0f, 1f, 0f) : new Vector3(1f, 0f, 0f), f));
			Vector3 u = Cross(f, r);
			float trace = r.x + u.y + f.z;
			double x, y, z, w;
			if (trace > 0f) {
				double s = Math.Sqrt(trace + 1.0) * 2.0;
				w = 0.25 * s; x = (u.z - f.y) / s; y = (f.x - r.z) / s; z = (r.y - u.x) / s;
			} else if (r.x > u.y && r.x > f.z) {
				double s = Math.Sqrt(1.0 + r.x - u.y - f.z) * 2.0;
				w = (u.z - f.y) / s; x = 0.25 * s; y = (u.x + r.y) / s; z = (f.x + r.z) / s;
			} else if (u.y > f.z) {
				double s = Math.Sqrt(1.0 + u.y - r.x - f.z) * 2.0;
				w = (f.x - r.z) / s; x = (u.x + r.y) / s; y = 0.25 * s; z = (f.y + u.z) / s;
			} else {
				double s = Math.Sqrt(1.0 + f.z - r.x - u.y) * 2.0;
				w = (r.y - u.x) / s; x = (f.x + r.z) / s; y = (f.y + u.z) / s; z = 0.25 * s;
			}
			return new Quaternion((float)x, (float)y, (float)z, (float)w);
		}

		// the shortest rotation turning one direction into another (Quaternion.FromToRotation)
		static Quaternion FromTo(Vector3 from, Vector3 to)
		{
			Vector3 a = Unit(from), b = Unit(to);
			float d = Dot(a, b);
			if (d < -0.999999f) {
				Vector3 axis = Unit(Cross(new Vector3(1f, 0f, 0f), a));
				if (Dot(axis, axis) == 0f)
					axis = Unit(Cross(new Vector3(0f, 1f, 0f), a));
				return new Quaternion(axis.x, axis.y, axis.z, 0f);
			}
			Vector3 c = Cross(a, b);
			float w = 1f + d;
			float m = (float)Math.Sqrt(c.x * c.x + c.y * c.y + c.z * c.z + w * w);
			return new Quaternion(c.x / m, c.y / m, c.z / m, w / m);
		}
	}
}
