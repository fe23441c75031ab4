// Stand-in for Unity's 2D physics (Rigidbody2D, Collider2D, BoxCollider2D, CircleCollider2D, Collision2D, Physics2D),
// written from the calls in src/: a small rigid-body integrator, oriented-box and circle shapes in world space,
// overlap queries, trigger/collision messages and mouse-over picking.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public float mass { get; set; } = 1f;
		/// <summary>
		/// Stays 1 until a caller sets it, whatever the colliders are; Unity works out a body's
		/// inertia from its attached colliders unless it is set by hand.
		/// </summary>
		public float inertia { get; set; } = 1f;
		/// <summary>
		/// Defaults to zero, the body's own origin, until set; Unity computes it from the attached
		/// colliders.
		/// </summary>
		public Vector2 centerOfMass { get; set; }          // local, as Cluster.UpdateMass sets it
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }         // degrees per second
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;

		internal Vector2 force;
		internal float torque;                             // radian units

		public Vector2 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		internal float InvMass { get { return 1f / Mathf.Max(mass, 1e-4f); } }

		public void AddForce(Vector2 f) { force += f; }

		public void AddForceAtPosition(Vector2 f, Vector2 position)
		{
			force += f;
			Vector2 r = position - worldCenterOfMass;
			torque += r.x * f.y - r.y * f.x;
		}

		public Vector2 GetPointVelocity(Vector2 point)
		{
			Vector2 r = point - worldCenterOfMass;
			float w = angularVelocity * Mathf.Deg2Rad;
			return velocity + new Vector2(-w * r.y, w * r.x);
		}

		void OnEnable() { Physics2D.bodies.Add(this); }
		void OnDisable() { Physics2D.bodies.Remove(this); }

		internal void Integrate(float dt)
		{
			// No gravity is added here, so a body only speeds up through AddForce calls; in Unity
			// each dynamic body also gets Physics2D.gravity, downward by default, scaled by its
			// gravityScale.
			velocity += force * (dt / Mathf.Max(mass, 1e-4f));
			angularVelocity += torque / Mathf.Max(inertia, 1e-4f) * dt * Mathf.Rad2Deg;
			velocity *= 1f / (1f + dt * drag);
			angularVelocity *= 1f / (1f + dt * angularDrag);
			force = Vector2.zero;
			torque = 0f;
			// Move the centre of mass by velocity and turn the body about it.
			Transform t = transform;
			Vector3 pos = t.position;
			Vector2 com = worldCenterOfMass;
			float turn = angularVelocity * dt;
			Vector2 offset = Quaternion.AngleAxis(turn, Vector3.forward) * (Vector3)((Vector2)pos - com);
			Vector2 p = com + velocity * dt + offset;
			t.position = new Vector3(p.x, p.y, pos.z);
			if (turn != 0f) t.rotation = Quaternion.AngleAxis(turn, Vector3.forward) * t.rotation;
		}
	}

	public class Collision2D
	{
		/// <summary>
		/// Only the other collider is filled in; Unity's Collision2D also carries contact points,
		/// relativeVelocity, rigidbody and gameObject.
		/// </summary>
		public Collider2D collider { get; internal set; }
	}

	// A collider's shape in world space: a circle (c, r) or an oriented box (c, axes u/v, half sizes hu/hv).
	internal struct Shape2D
	{
		public bool circle;
		public Vector2 c, u, v;
		public float r, hu, hv;

		public Vector2 Extents { get { return circle ? new Vector2(r, r) : new Vector2(Mathf.Abs(u.x) * hu + Mathf.Abs(v.x) * hv, Mathf.Abs(u.y) * hu + Mathf.Abs(v.y) * hv); } }

		public bool Contains(Vector2 p)
		{
			Vector2 d = p - c;
			if (circle) return d.sqrMagnitude <= r * r;
			return Mathf.Abs(Vector2.Dot(d, u)) <= hu && Mathf.Abs(Vector2.Dot(d, v)) <= hv;
		}

		Vector2 Closest(Vector2 p)
		{
			Vector2 d = p - c;
			return c + u * Mathf.Clamp(Vector2.Dot(d, u), -hu, hu) + v * Mathf.Clamp(Vector2.Dot(d, v), -hv, hv);
		}

		float Radius(Vector2 axis) { return hu * Mathf.Abs(Vector2.Dot(u, axis)) + hv * Mathf.Abs(Vector2.Dot(v, axis)); }

		// True when a and b overlap; n is the unit normal from a to b and depth the penetration along it.
		public static bool Overlap(Shape2D a, Shape2D b, out Vector2 n, out float depth)
		{
			n = new Vector2(1f, 0f);
			depth = 0f;
			if (a.circle && b.circle) {
				Vector2 d = b.c - a.c;
				float dist = d.magnitude;
				depth = a.r + b.r - dist;
				if (depth < 0f) return false;
				if (dist > 1e-6f) n = d / dist;
				return true;
			}
			if (a.circle) {
				bool hit = Overlap(b, a, out n, out depth);
				n = -n;
				return hit;
			}
			if (b.circle) {
				Vector2 q = a.Closest(b.c);
				Vector2 d = b.c - q;
				float dist = d.magnitude;
				if (dist > b.r) return false;
				if (dist > 1e-6f) { n = d / dist; depth = b.r - dist; return true; }
				Vector2 rel = b.c - a.c;
				float du = Vector2.Dot(rel, a.u), dv = Vector2.Dot(rel, a.v);
				float pu = a.hu - Mathf.Abs(du), pv = a.hv - Mathf.Abs(dv);
				if (pu < pv) { n = a.u * Mathf.Sign(du); depth = pu + b.r; } else { n = a.v * Mathf.Sign(dv); depth = pv + b.r; }
				return true;
			}
			depth = float.MaxValue;
			Vector2 between = b.c - a.c;
			foreach (Vector2 axis in new[] { a.u, a.v, b.u, b.v }) {
				float dist = Vector2.Dot(between, axis);
				float over = a.Radius(axis) + b.Radius(axis) - Mathf.Abs(dist);
				if (over < 0f) return false;
				if (over < depth) { depth = over; n = axis * Mathf.Sign(dist); }
			}
			return true;
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }

		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		internal virtual Shape2D GetShape() { return default(Shape2D); }

		internal bool Live { get { return this != null && enabled && gameObject.activeInHierarchy; } }

		public bool OverlapPoint(Vector2 point) { return Live && GetShape().Contains(point); }

		// internal, not private, so the message lookup finds them on the sealed subclasses too
		internal void OnEnable() { Physics2D.colliders.Add(this); }
		internal void OnDisable() { Physics2D.colliders.Remove(this); }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);
		public Vector2 center { get { return offset; } }

		internal override Shape2D GetShape()
		{
			Transform t = transform;
			Vector2 c = t.TransformPoint(offset);
			Vector2 ax = (Vector2)t.TransformPoint(offset + new Vector2(size.x * 0.5f, 0f)) - c;
			Vector2 ay = (Vector2)t.TransformPoint(offset + new Vector2(0f, size.y * 0.5f)) - c;
			Shape2D s = new Shape2D { c = c, hu = ax.magnitude, hv = ay.magnitude };
			s.u = s.hu > 1e-7f ? ax / s.hu : new Vector2(1f, 0f);
			s.v = s.hv > 1e-7f ? ay / s.hv : new Vector2(-s.u.y, s.u.x);
			return s;
		}
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override Shape2D GetShape()
		{
			Transform t = transform;
			Vector2 c = t.TransformPoint(offset);
			float rx = ((Vector2)t.TransformPoint(offset + new Vector2(radius, 0f)) - c).magnitude;
			float ry = ((Vector2)t.TransformPoint(offset + new Vector2(0f, radius)) - c).magnitude;
			return new Shape2D { circle = true, c = c, r = Mathf.Max(rx, ry) };
		}
	}

	public static class Physics2D
	{
		internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		internal static readonly List<Collider2D> colliders = new List<Collider2D>();

		// Colliders in contact at the end of the last step, with whether the contact was a trigger.
		static Dictionary<Pair, bool> contacts = new Dictionary<Pair, bool>();
		static GameObject mouseTarget;

		struct Pair : System.IEquatable<Pair>
		{
			public Collider2D a, b;
			public Pair(Collider2D a, Collider2D b) { this.a = a; this.b = b; }
			public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b) || ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a); }
			public override bool Equals(object o) { return o is Pair && Equals((Pair)o); }
			public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(b); }
		}

		struct Entry
		{
			public Collider2D col;
			public Rigidbody2D body;
			public Shape2D shape;
			public Vector2 min, max;
		}

		static List<Entry> Snapshot()
		{
			var list = new List<Entry>();
			foreach (Collider2D c in colliders.ToArray()) {
				if (!c.Live) continue;
				Shape2D s = c.GetShape();
				Vector2 e = s.Extents;
				list.Add(new Entry { col = c, body = c.attachedRigidbody, shape = s, min = s.c - e, max = s.c + e });
			}
			return list;
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
		{
			var found = new List<Collider2D>();
			Shape2D probe = new Shape2D { circle = true, c = point, r = radius };
			Vector2 n;
			float depth;
			foreach (Collider2D c in colliders.ToArray())
				if (c.Live && Shape2D.Overlap(probe, c.GetShape(), out n, out depth)) found.Add(c);
			return found.ToArray();
		}

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results)
		{
			Collider2D[] all = OverlapCircleAll(point, radius);
			int count = System.Math.Min(all.Length, results.Length);
			System.Array.Copy(all, results, count);
			return count;
		}

		// One fixed step: integrate bodies, find overlapping pairs, separate solid contacts, send the messages.
		internal static void Simulate(float dt)
		{
			foreach (Rigidbody2D rb in bodies.ToArray())
				if (rb != null && rb.gameObject.activeInHierarchy) rb.Integrate(dt);

			List<Entry> list = Snapshot();
			list.Sort((p, q) => p.min.x.CompareTo(q.min.x));
			var now = new Dictionary<Pair, bool>();
			var events = new List<System.Action>();
			for (int i = 0; i < list.Count; i++) {
				Entry a = list[i];
				for (int j = i + 1; j < list.Count && list[j].min.x <= a.max.x; j++) {
					Entry b = list[j];
					if (b.min.y > a.max.y || b.max.y < a.min.y) continue;
					if (a.body == null && b.body == null || ReferenceEquals(a.body, b.body)) continue;
					Vector2 n;
					float depth;
					if (!Shape2D.Overlap(a.shape, b.shape, out n, out depth)) continue;
					bool trigger = a.col.isTrigger || b.col.isTrigger;
					Pair key = new Pair(a.col, b.col);
					bool wasTrigger;
					bool known = contacts.TryGetValue(key, out wasTrigger) && wasTrigger == trigger;
					now[key] = trigger;
					if (trigger) {
						string msg = known ? "OnTriggerStay2D" : "OnTriggerEnter2D";
						events.Add(() => Send(a.col, b.col, msg, b.col));
						events.Add(() => Send(b.col, a.col, msg, a.col));
						continue;
					}
					float ia = a.body != null ? a.body.InvMass : 0f, ib = b.body != null ? b.body.InvMass : 0f;
					if (ia + ib <= 0f) continue;
					if (!known) {
						Collision2D ca = new Collision2D { collider = b.col }, cb = new Collision2D { collider = a.col };
						events.Add(() => Send(a.col, b.col, "OnCollisionEnter2D", ca));
						events.Add(() => Send(b.col, a.col, "OnCollisionEnter2D", cb));
					}
					Resolve(a.body, b.body, ia, ib, n, depth);
				}
			}
			// Only trigger pairs that separated get an exit message; solid contacts get
			// OnCollisionEnter2D alone, with no OnCollisionStay2D or OnCollisionExit2D, both of
			// which Unity sends.
			foreach (KeyValuePair<Pair, bool> old in contacts) {
				if (!old.Value || now.ContainsKey(old.Key)) continue;
				Pair p = old.Key;
				events.Add(() => { if (p.a != null && p.b != null) { SendTo(p.a, "OnTriggerExit2D", p.b); SendTo(p.b, "OnTriggerExit2D", p.a); } });
			}
			contacts = now;
			foreach (System.Action e in events) e();
		}

		// Push the bodies apart along n and remove the approaching part of their velocities (a little bounce).
		static void Resolve(Rigidbody2D a, Rigidbody2D b, float ia, float ib, Vector2 n, float depth)
		{
			float share = depth * 0.8f / (ia + ib);
			if (ia > 0f) a.transform.position -= (Vector3)(n * (share * ia));
			if (ib > 0f) b.transform.position += (Vector3)(n * (share * ib));
			Vector2 va = a != null ? a.velocity : Vector2.zero, vb = b != null ? b.velocity : Vector2.zero;
			float approach = Vector2.Dot(vb - va, n);
			if (approach >= 0f) return;
			float j = -1.2f * approach / (ia + ib);
			if (ia > 0f) a.velocity -= n * (j * ia);
			if (ib > 0f) b.velocity += n * (j * ib);
		}

		static void Send(Collider2D self, Collider2D other, string msg, object arg)
		{
			if (self.Live && other.Live) SendTo(self, msg, arg);
		}

		// To the collider's GameObject and, when different, its rigidbody's GameObject.
		static void SendTo(Collider2D self, string msg, object arg)
		{
			GameObject go = self.gameObject;
			Rigidbody2D rb = self.attachedRigidbody;
			go.SendEngineMessage(msg, arg);
			if (rb != null && rb.gameObject != go) rb.gameObject.SendEngineMessage(msg, arg);
		}

		// Once a frame: the collider under the mouse on the z = 0 plane (nearest the camera) gets OnMouseOver;
		// as in Unity the message goes to its rigidbody's GameObject when it has one.
		internal static void UpdateMouseOver()
		{
			GameObject target = null;
			Camera cam = Camera.main;
			if (cam != null) {
				Ray ray = cam.ScreenPointToRay(Input.mousePosition);
				float d;
				if (new Plane(Vector3.forward, Vector3.zero).Raycast(ray, out d)) {
					Vector2 p = ray.GetPoint(d);
					Collider2D best = null;
					float bestZ = float.MaxValue;
					foreach (Collider2D c in colliders.ToArray()) {
						if (!c.Live || !c.OverlapPoint(p)) continue;
						float z = c.transform.position.z;
						if (z < bestZ) { bestZ = z; best = c; }
					}
					if (best != null) {
						Rigidbody2D rb = best.attachedRigidbody;
						target = rb != null ? rb.gameObject : best.gameObject;
					}
				}
			}
			if (!ReferenceEquals(target, mouseTarget)) {
				if (mouseTarget != null) mouseTarget.SendEngineMessage("OnMouseExit", null);
				mouseTarget = target;
				if (target != null) target.SendEngineMessage("OnMouseEnter", null);
			}
			if (target != null) target.SendEngineMessage("OnMouseOver", null);
		}
	}
}
