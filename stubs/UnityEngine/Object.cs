// Stand-in for UnityEngine.Object: the base of every engine object. Null once destroyed;
// Instantiate deep-copies a GameObject hierarchy, Destroy takes effect at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		internal bool _destroyed;

		public virtual string name
		{
			get => _name;
			set => _name = value;
		}

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

		public static Object Instantiate(Object original) => Clone(original);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original);

		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
				PlayerLoop.ScheduleDestroy(obj);
		}
		public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject._dontDestroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in PlayerLoop.LiveObjects(type))
				return o;
			return null;
		}
		// The array has the element type asked for, so callers may cast it.
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>(PlayerLoop.LiveObjects(type));
			var result = (Object[])Array.CreateInstance(type, list.Count);
			list.CopyTo(result);
			return result;
		}
		public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));

		// ---- Instantiate: copy the hierarchy, then its serialized fields with references remapped ----

		static Object Clone(Object original)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// A copy of an asset that is neither a GameObject nor a Component shares its
				// fields' references here, where Unity makes a serialized copy.
				Object copy = (Object)original.MemberwiseClone();
				copy._name = original._name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			GameObject root = CopyObject(source, map, pairs);
			root.name = source.name + "(Clone)";
			foreach (var (from, to) in pairs)
			{
				if (from is Behaviour b)
					((Behaviour)to)._enabled = b._enabled;
				CopyFields(from, to, map, 0);
			}
			PlayerLoop.Activate(root);
			return map[original];
		}

		static GameObject CopyObject(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(source.name);
			go._activeSelf = source._activeSelf;
			go.layer = source.layer;
			go.tag = source.tag;
			map[source] = go;
			Transform st = source.transform, t = go.transform;
			map[st] = t;
			t._localPosition = st._localPosition;
			t._localRotation = st._localRotation;
			t._localScale = st._localScale;
			foreach (Component c in source._components)
			{
				if (c is Transform || c._destroyed)
					continue;
				Component copy = go.AttachComponent(c.GetType(), false);
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in st._children)
				CopyObject(child.gameObject, map, pairs).transform.Attach(t);
			return go;
		}

		static readonly object Skip = new object();
		static readonly Assembly StubsAssembly = typeof(Object).Assembly;

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = from.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				// The stand-ins' own state is copied whole, as the engine copies its built-in components.
				bool all = t.Assembly == StubsAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)))
						continue;
					// Private fields of game scripts are never copied, even with SerializeField,
					// which Unity would copy.
					if (!all && !f.IsPublic)
						continue;
					object v = CopyValue(f.GetValue(from), map, depth, all);
					if (v != Skip)
						f.SetValue(to, v);
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool all)
		{
			if (v == null)
				return null;
			if (v is Object o)
				return map.TryGetValue(o, out Object copy) ? copy : (IsNull(o) ? null : o);
			Type vt = v.GetType();
			if (vt.IsValueType || v is string)
				return v;
			if (v is Delegate || depth > 8)
				return Skip;
			if (v is Array array)
			{
				if (array.Rank != 1)
					return all ? v : Skip;
				Array result = Array.CreateInstance(vt.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object e = CopyValue(array.GetValue(i), map, depth + 1, all);
					result.SetValue(e == Skip ? null : e, i);
				}
				return result;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var result = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v)
				{
					object e = CopyValue(item, map, depth + 1, all);
					result.Add(e == Skip ? null : e);
				}
				return result;
			}
			if (vt.IsDefined(typeof(SerializableAttribute), false) && vt.Assembly != typeof(object).Assembly && !(vt.Namespace ?? "").StartsWith("System"))
			{
				object result = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
					? Activator.CreateInstance(vt, true) : RuntimeHelpers.GetUninitializedObject(vt);
				CopyFields(v, result, map, depth + 1);
				return result;
			}
			return all ? v : Skip;
		}
	}
}
