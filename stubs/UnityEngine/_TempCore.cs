// Temporary placeholder for the engine helper's object model (Object, GameObject, Component, ...),
// only so the value types compile until their branch lands. Delete when it does.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
		public static implicit operator bool(Object o) => !ReferenceEquals(o, null);
		public static T[] FindObjectsOfType<T>() where T : Object => new T[0];
		public static void Destroy(Object o) { }
	}
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public bool CompareTag(string t) => gameObject.tag == t;
	}
	public class Behaviour : Component { public bool enabled { get; set; } = true; }
	public class MonoBehaviour : Behaviour { }
	public class Transform : Component
	{
		public Vector3 position { get; set; }
		public Quaternion rotation { get; set; } = Quaternion.identity;
		public Vector3 lossyScale { get; set; } = Vector3.one;
		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p) => p;
	}
	public class GameObject : Object
	{
		readonly List<Component> _c = new List<Component>();
		public GameObject(string name = null) { this.name = name; transform = AddComponent<Transform>(); }
		public Transform transform { get; }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool activeInHierarchy => true;
		public T AddComponent<T>() where T : Component, new() { var c = new T { gameObject = this }; _c.Add(c); return c; }
		public Component AddComponent(Type t) { var c = (Component)Activator.CreateInstance(t); c.gameObject = this; _c.Add(c); return c; }
		public T GetComponent<T>() { foreach (var c in _c) if (c is T t) return t; return default; }
	}
	public class YieldInstruction { }
	public static class PlayerLoop { public static GameObject MakePrefab(GameObject g) => g; }
	public static class Time { public static float time => 0; public static float deltaTime => 0; public static int frameCount => 0; }
}
