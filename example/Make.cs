using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Builds scene objects as a scene file would hold them: named children with components, and blank
// art for every reference the scene does not set by hand.
public static class Make
{
	static readonly Assembly Game = typeof(MenuManager).Assembly;

	// A named object under the parent (local placement kept), with these components in order.
	public static GameObject Obj(string name, Transform parent, params Type[] components)
	{
		var go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		foreach (Type t in components)
			go.AddComponent(t);
		return go;
	}

	public static T Comp<T>(string name, Transform parent, params Type[] more) where T : Component
	{
		GameObject go = Obj(name, parent, more);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// An asset: outside the scene until instantiated.
	public static T Prefab<T>(string name, params Type[] more) where T : Component
	{
		GameObject go = PlayerLoop.MakePrefab(new GameObject(name));
		foreach (Type t in more)
			go.AddComponent(t);
		T c = go.GetComponent<T>() ?? go.AddComponent<T>();
		Art(go);
		return c;
	}

	// Fills every serialized field the scene left unset on the game's components under root: art
	// (objects, transforms and widgets) becomes a blank child named after the field, a pooled object
	// a blank prefab, an array of art or values three of them, other arrays and lists are empty,
	// serializable classes take their defaults.
	public static void Art(GameObject root)
	{
		foreach (Component c in root.GetComponentsInChildren<Component>(true))
		{
			if (c == null || c.GetType().Assembly != Game)
				continue;
			for (Type t = c.GetType(); t != null && t.Assembly == Game; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute)) || f.FieldType.IsValueType)
						continue;
					object v = f.GetValue(c);
					if (v is UnityEngine.Object o ? o != null : v != null)
						continue;
					f.SetValue(c, Blank(f.FieldType, f.Name, c.transform));
				}
		}
	}

	static bool IsArt(Type t) => t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && t.Assembly != Game && !t.IsAbstract);

	static object Blank(Type type, string name, Transform parent)
	{
		if (IsArt(type))
		{
			GameObject go = Obj(name, parent);
			return type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : go.AddComponent(type);
		}
		if (typeof(PoolObject).IsAssignableFrom(type) && !type.IsAbstract)
			return Prefab<PoolObject>(name, type);
		if (type.IsArray && type.GetArrayRank() == 1)
		{
			Type e = type.GetElementType();
			Array a = Array.CreateInstance(e, IsArt(e) || e.IsValueType ? 3 : 0);
			if (IsArt(e))
				for (int i = 0; i < a.Length; i++)
					a.SetValue(Blank(e, name + i, parent), i);
			return a;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			return Activator.CreateInstance(type);
		if (type.IsDefined(typeof(SerializableAttribute), false) && type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
			return Activator.CreateInstance(type);
		return null;
	}
}
