// Stand-in for the core of the Unity engine (UnityEngine.Object, GameObject, Component, Behaviour), written from
// the calls in src/: object identity with "fake null" after Destroy, Destroy deferred to the end of the frame,
// active state, component lookup and the lifecycle messages (found by reflection, most-derived declaration).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal string m_name = "";
		internal bool m_destroyed, m_pendingDestroy;

		public string name
		{
			// Reading or writing the name of a destroyed object still works here. Unity throws a
			// MissingReferenceException.
			get { return this is Component c && c.m_go is not null ? c.m_go.m_name : m_name; }
			set { if (this is Component c && c.m_go is not null) c.m_go.m_name = value; else m_name = value; }
		}

		static bool IsNull(Object o) { return o is null || o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object b ? this == b : o == null && m_destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return m_destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj)
		{
			if (IsNull(obj) || obj.m_pendingDestroy) return;
			obj.m_pendingDestroy = true;
			EngineHost.s_destroyQueue.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.m_go;
			if (go is not null) go.m_transform.root.m_go.m_dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType(typeof(T)) as T; }

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in EngineHost.s_objects)
				if (!go.m_destroyed && go.activeInHierarchy)
					foreach (Component c in go.m_components)
						if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		// Host-side (example/ show and clicks): every live component of type T on an active object, in creation order.
		public static T[] FindObjectsOfType<T>() where T : Object { var l = new List<T>(); foreach (Component c in EngineHost.s_components) if (!c.m_destroyed && c.m_go.activeInHierarchy && c is T t) l.Add(t); return l.ToArray(); }

		public static Object Instantiate(Object original) { return Cloner.Clone(original, false, default, default); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, true, position, rotation);
		}

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true, m_dontDestroy;

		/// <summary>
		/// This stub accepts any string as a tag. Unity throws if the tag is not defined in the tag
		/// manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject(string name)
		{
			m_name = name;
			m_transform = new Transform();
			Attach(m_transform);
			EngineHost.s_objects.Add(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get { return m_activeSelf && (m_transform.m_parent is null || m_transform.m_parent.m_go.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (was == activeInHierarchy) return;
			if (value) Life.Activate(this); else Life.Deactivate(this);
		}

		internal void Attach(Component c)
		{
			c.m_go = this;
			m_components.Add(c);
			EngineHost.s_components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (m_transform.GetType() != type) ReplaceTransform(type);
				return m_transform;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy) Life.Wake(c);
			return c;
		}

		// AddComponent<RectTransform>() turns the Transform into a RectTransform keeping pose, parent and children.
		internal void ReplaceTransform(Type type)
		{
			Transform old = m_transform, t = (Transform)Activator.CreateInstance(type, true);
			t.m_go = this;
			t.m_localPosition = old.m_localPosition;
			t.m_localRotation = old.m_localRotation;
			t.m_localScale = old.m_localScale;
			t.m_parent = old.m_parent;
			if (old.m_parent is not null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
			t.m_children.AddRange(old.m_children);
			foreach (Transform ch in t.m_children) ch.m_parent = t;
			m_components[0] = t;
			EngineHost.s_components.Add(t);
			old.m_destroyed = true;
			m_transform = t;
		}

		public T GetComponent<T>() { return GetComponent(typeof(T)) is T t ? t : default(T); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list, false);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t is not null; t = t.m_parent)
				if (t.m_go.activeInHierarchy && t.m_go.GetComponent(typeof(T)) is T r) return r;
			return default(T);
		}

		static bool Collect<T>(GameObject go, bool inactive, List<T> into, bool first)
		{
			if (!inactive && !go.activeInHierarchy) return false;
			foreach (Component c in go.m_components)
				if (!c.m_destroyed && c is T t) {
					into.Add(t);
					if (first) return true;
				}
			foreach (Transform ch in go.m_transform.m_children)
				if (Collect(ch.m_go, inactive, into, first)) return true;
			return false;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// An undefined tag simply finds nothing and gives null in this stub, unlike Unity,
			// which throws for a tag that is not defined.
			foreach (GameObject go in EngineHost.s_objects)
				if (!go.m_destroyed && go.tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		// Calls `method` on every enabled component of this object that declares it (physics and mouse messages).
		internal void SendEngineMessage(string method, object arg)
		{
			foreach (Component c in m_components.ToArray())
				if (!c.m_destroyed && c.IsOn) Msg.Call(c, Msg.Find(c.GetType(), method), arg);
		}
	}

	public class Component : Object
	{
		internal GameObject m_go;
		internal bool m_awoken, m_enabledSent, m_started, m_queued;
		Msg.Info m_info;

		internal Msg.Info Info { get { return m_info ??= Msg.Of(GetType()); } }
		internal bool IsOn { get { return !(this is Behaviour b) || b.m_enabled; } }

		public GameObject gameObject { get { return m_go; } }
		public Transform transform { get { return m_go?.m_transform; } }
		public string tag { get { return m_go.tag; } }

		public T GetComponent<T>() { return m_go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_go.GetComponent(type); }
		public T[] GetComponents<T>() { return m_go.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_go.GetComponentInParent<T>(); }

		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_destroyed || !m_awoken || !m_go.activeInHierarchy) return;
				if (value) Life.Wake(this); else Life.Disable(this);
			}
		}
	}

	// Lifecycle: Awake/OnEnable on activation, OnDisable on deactivation, OnDestroy on the deferred destroy.
	internal static class Life
	{
		internal static void Wake(Component c)
		{
			if (!c.m_awoken) {
				c.m_awoken = true;
				Msg.Call(c, c.Info.Awake, null);
			}
			if (c.m_destroyed || c.m_enabledSent || !c.IsOn || !c.m_go.activeInHierarchy) return;
			c.m_enabledSent = true;
			Msg.Call(c, c.Info.OnEnable, null);
			if (!c.m_started && !c.m_queued) {
				c.m_queued = true;
				EngineHost.s_startQueue.Add(c);
			}
		}

		internal static void Disable(Component c)
		{
			if (!c.m_enabledSent) return;
			c.m_enabledSent = false;
			Msg.Call(c, c.Info.OnDisable, null);
		}

		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray()) {
				if (!go.activeInHierarchy) return;
				if (!c.m_destroyed) Wake(c);
			}
			foreach (Transform ch in go.m_transform.m_children.ToArray())
				if (go.activeInHierarchy && ch.m_go.m_activeSelf && !ch.m_go.m_destroyed) Activate(ch.m_go);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray()) {
				Disable(c);
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
			}
			foreach (Transform ch in go.m_transform.m_children.ToArray())
				if (ch.m_go.m_activeSelf) Deactivate(ch.m_go);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.m_destroyed) return;
			if (o is GameObject go) {
				if (go.activeInHierarchy) Deactivate(go);
				SendOnDestroy(go);
				go.m_transform.m_parent?.m_children.Remove(go.m_transform);
				go.m_transform.m_parent = null;
				Mark(go);
			} else if (o is Component c) {
				// Destroying a Transform is silently ignored here. Unity refuses it too, but logs
				// an error.
				if (c is Transform) return;
				Disable(c);
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
				if (c.m_awoken) Msg.Call(c, c.Info.OnDestroy, null);
				c.m_go.m_components.Remove(c);
				c.m_destroyed = true;
			} else o.m_destroyed = true;
		}

		static void SendOnDestroy(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
				if (c.m_awoken && !c.m_destroyed) Msg.Call(c, c.Info.OnDestroy, null);
			foreach (Transform ch in go.m_transform.m_children.ToArray()) SendOnDestroy(ch.m_go);
		}

		static void Mark(GameObject go)
		{
			go.m_destroyed = true;
			foreach (Component c in go.m_components) c.m_destroyed = true;
			foreach (Transform ch in go.m_transform.m_children) Mark(ch.m_go);
		}
	}

	// Message lookup by name (private ones included, most-derived first), cached per type.
	internal static class Msg
	{
		internal sealed class H
		{
			internal MethodInfo m;
			internal bool arg;
		}

		internal sealed class Info
		{
			internal H Awake, OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnGUI, OnDestroy;
		}

		static readonly Dictionary<(Type, string), H> s_cache = new Dictionary<(Type, string), H>();
		static readonly Dictionary<Type, Info> s_info = new Dictionary<Type, Info>();

		internal static Info Of(Type t)
		{
			if (!s_info.TryGetValue(t, out Info i))
				s_info[t] = i = new Info {
					Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), OnDisable = Find(t, "OnDisable"),
					Start = Find(t, "Start"), Update = Find(t, "Update"), FixedUpdate = Find(t, "FixedUpdate"),
					LateUpdate = Find(t, "LateUpdate"), OnGUI = Find(t, "OnGUI"), OnDestroy = Find(t, "OnDestroy"),
				};
			return i;
		}

		internal static H Find(Type t, string name)
		{
			if (s_cache.TryGetValue((t, name), out H h)) return h;
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type b = t; h == null && b != null && b != typeof(Component); b = b.BaseType)
				foreach (MethodInfo m in b.GetMethods(flags)) {
					int n = m.GetParameters().Length;
					if (m.Name == name && n <= 1 && !m.IsGenericMethodDefinition) {
						h = new H { m = m, arg = n == 1 };
						break;
					}
				}
			return s_cache[(t, name)] = h;
		}

		internal static object Call(object target, H h, object arg)
		{
			if (h == null) return null;
			try {
				return h.m.Invoke(target, h.arg ? new[] { arg } : null);
			} catch (TargetInvocationException e) {
				EngineHost.Error(e.InnerException, target.GetType().Name + "." + h.m.Name);
				return null;
			}
		}
	}

	public sealed class HideInInspector : Attribute { }
	public sealed class SerializeField : Attribute { }
	public class PropertyAttribute : Attribute { }

	public sealed class TooltipAttribute : PropertyAttribute
	{
		/// <summary>
		/// The tooltip text is dropped in this stub. Unity keeps it in the attribute's tooltip
		/// field.
		/// </summary>
		public TooltipAttribute(string tooltip) { }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message ?? "Null"); }
		public static void LogWarning(object message) { Console.WriteLine(message ?? "Null"); }
		public static void LogError(object message) { Console.Error.WriteLine(message ?? "Null"); }
		/// <summary>
		/// The body is empty, so no line is drawn. Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}
}
