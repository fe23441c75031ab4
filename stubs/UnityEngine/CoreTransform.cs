// Stand-in for Unity's Transform and RectTransform, written from the calls in src/: a parent/child hierarchy with
// local position, rotation and scale, composed into world space like Unity's local-to-world matrices.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		public Vector3 position
		{
			get { return m_parent is null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

		public Vector3 lossyScale
		{
			get { return m_parent is null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent is not null) t = t.m_parent;
				return t;
			}
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 q = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
			return m_parent is null ? q : m_parent.TransformPoint(q);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent is not null) p = m_parent.InverseTransformPoint(p);
			Vector3 q = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
			return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public void Translate(float x, float y, float z) { position += rotation * new Vector3(x, y, z); }
		public void Rotate(float x, float y, float z) { m_localRotation = m_localRotation * Quaternion.Euler(x, y, z); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p is not null && p.m_destroyed) p = null;
			if (ReferenceEquals(p, m_parent)) return;
			for (Transform t = p; t is not null; t = t.m_parent)
				if (ReferenceEquals(t, this)) return;
			bool was = m_go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			m_parent?.m_children.Remove(this);
			m_parent = p;
			p?.m_children.Add(this);
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				if (p is not null) {
					Vector3 s = p.lossyScale;
					ws = new Vector3(Div(ws.x, s.x), Div(ws.y, s.y), Div(ws.z, s.z));
				}
				m_localScale = ws;
			}
			bool now = m_go.activeInHierarchy;
			if (was != now) {
				if (now) Life.Activate(m_go); else Life.Deactivate(m_go);
			}
		}

		// Direct child by name; "a/b" walks down the path.
		public Transform FindChild(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform found = null;
				foreach (Transform ch in t.m_children)
					if (ch.name == part) {
						found = ch;
						break;
					}
				if (found is null) return null;
				t = found;
			}
			return t;
		}

		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }

		// A copy, so children may be destroyed or reparented while enumerating.
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
	}

	/// <summary>
	/// This stub adds nothing to Transform: no anchors, pivot or size, unlike Unity's
	/// RectTransform, which adds these layout properties.
	/// </summary>
	public sealed class RectTransform : Transform
	{
		internal RectTransform() { }
	}
}
