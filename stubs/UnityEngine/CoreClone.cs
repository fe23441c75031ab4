// Stand-in for Unity's Object.Instantiate: a deep clone of a GameObject hierarchy by reflection. Stand-in
// components copy all their fields, game scripts the fields Unity would serialize; references into the cloned
// hierarchy are remapped to the copies, [Serializable] classes, arrays and lists are copied per clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly HashSet<string> s_plugins = new HashSet<string> {
			"MasterAudio", "PlaylistController", "SoundGroupVariation", "SteamManager", "iTween", "PlaySoundResult",
		};
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.m_go;
			if (src is null) {
				Object copy = original.ShallowCopy();
				copy.m_name = original.m_name + "(Clone)";
				copy.m_pendingDestroy = false;
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(src, null, map);
			root.m_name = src.m_name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in map)
				if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
			Transform rt = root.m_transform;
			rt.m_localPosition = hasPose ? position : src.m_transform.position;
			rt.m_localRotation = hasPose ? rotation : src.m_transform.rotation;
			if (root.m_activeSelf) Life.Activate(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.m_name) { tag = src.tag, m_activeSelf = src.m_activeSelf };
			Transform st = src.m_transform;
			if (st.GetType() != typeof(Transform)) go.ReplaceTransform(st.GetType());
			Transform t = go.m_transform;
			map[src] = go;
			map[st] = t;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			if (parent is not null) {
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			foreach (Component c in src.m_components)
				if (!(c is Transform) && !c.m_destroyed) {
					var n = (Component)Activator.CreateInstance(c.GetType(), true);
					go.Attach(n);
					map[c] = n;
				}
			foreach (Transform ch in st.m_children)
				if (!ch.m_go.m_destroyed) CloneTree(ch.m_go, t, map);
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in FieldsOf(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			Type t = v.GetType();
			if (v is Delegate del) {
				// listeners on objects of the clone go to their copies, as Unity remaps persistent listeners
				Delegate r = null;
				foreach (Delegate one in del.GetInvocationList())
					r = Delegate.Combine(r, one.Target != null && map.TryGetValue(one.Target, out object tgt)
						? Delegate.CreateDelegate(t, tgt, one.Method) : one);
				return r;
			}
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
			if (t.IsValueType) {
				if (IsStandIn(t) || t.Namespace?.StartsWith("System") == true) return v;
				object box = RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, box, map, depth + 1);
				return box;
			}
			if (v is Array a) {
				if (a.Rank != 1) return a.Clone();
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var n = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) n.Add(CopyValue(x, map, depth + 1));
				return n;
			}
			if (v is IDictionary d) {
				var n = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) n[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
				return n;
			}
			if (t.Namespace?.StartsWith("System") == true) {
				// other collections (HashSet, Queue, ...) get a copy of their own, other system objects are shared
				try {
					return v is IEnumerable ? Activator.CreateInstance(t, v) : v;
				} catch (MissingMethodException) {
					return v;
				}
			}
			if (!IsStandIn(t) && !t.IsSerializable) return v;
			object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}

		static bool IsStandIn(Type t)
		{
			while (t.DeclaringType != null) t = t.DeclaringType;
			string ns = t.Namespace;
			return ns == null ? s_plugins.Contains(t.Name)
				: ns.StartsWith("UnityEngine") || ns.StartsWith("Steamworks") || ns.StartsWith("DarkTonic");
		}

		// Fields a clone takes over: all of a stand-in type's own fields, the serialized ones of game types;
		// the engine's bookkeeping in Object/Component/Behaviour/MonoBehaviour/Transform stays out (but `enabled`).
		static FieldInfo[] FieldsOf(Type type)
		{
			if (s_fields.TryGetValue(type, out FieldInfo[] fs)) return fs;
			var list = new List<FieldInfo>();
			const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type b = type; b != null && b != typeof(object); b = b.BaseType) {
				if (b == typeof(Object) || b == typeof(Component) || b == typeof(MonoBehaviour) || b == typeof(Transform)) continue;
				foreach (FieldInfo f in b.GetFields(flags)) {
					if (b == typeof(Behaviour) ? f.Name == "m_enabled"
						: IsStandIn(b) || (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized
							&& !f.IsInitOnly && Serializable(f.FieldType, false))
						list.Add(f);
				}
			}
			return s_fields[type] = list.ToArray();
		}

		// Unity's rule for serialized field types.
		static bool Serializable(Type t, bool inner)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return !inner && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), true);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return !inner && Serializable(t.GetGenericArguments()[0], true);
			if (IsStandIn(t)) return true;
			return t.IsSerializable && !t.IsAbstract && !t.IsGenericType && t.Namespace?.StartsWith("System") != true;
		}
	}
}
