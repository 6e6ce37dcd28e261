// Temporary placeholder for the few UnityEngine shells the SDK stand-ins name, until the engine
// stand-in (stubs/UnityEngine/) lands on main; delete this file then.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		public static void DontDestroyOnLoad(Object target) { }
		public static Object[] FindObjectsOfType(Type type) { return new Object[0]; }
	}

	public class GameObject : Object
	{
		public GameObject(string name) { }
		public T AddComponent<T>() where T : Component, new() { T c = new T(); c.gameObject = this; return c; }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { }
	}

	public class Component : Object { public GameObject gameObject; }
	public class Behaviour : Component { }
	public class MonoBehaviour : Behaviour { public object StartCoroutine(IEnumerator routine) { return null; } }
	public class WWWForm { }
	public static class Debug { public static void Log(object message) { Console.WriteLine(message); } }
}
