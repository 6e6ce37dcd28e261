// Stand-in for UnityEngine.GameObject: a named scene object holding components and a Transform.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		readonly Transform _transform;
		internal bool _activeSelf = true;
		internal bool _prefab;
		internal bool _dontDestroy;
		internal string _scene;

		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and reports an error for
		/// others.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string may be set as the tag here, while Unity throws when the tag is not defined in
		/// the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			_scene = PlayerLoop.CurrentScene;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			PlayerLoop.Register(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public bool activeSelf => _activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (_destroyed)
					return false;
				for (GameObject g = this; ; g = g._transform._parent.gameObject)
				{
					if (!g._activeSelf)
						return false;
					if (g._transform._parent == null)
						return !g._prefab;
				}
			}
		}

		public void SetActive(bool value)
		{
			// A destroyed object ignores SetActive here and reports itself inactive, while Unity
			// throws a MissingReferenceException when a destroyed GameObject is used.
			if (_activeSelf == value || _destroyed)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy)
			{
				if (value)
					PlayerLoop.Activate(this);
				else
					PlayerLoop.Deactivate(this);
			}
		}

		public bool CompareTag(string t) => tag == t;

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject g in PlayerLoop.ActiveObjects())
			{
				Transform t = g.transform;
				int i = path.Length - 1;
				while (i >= 0 && t != null && t.name == path[i])
				{
					t = t.parent;
					i--;
				}
				if (i < 0 && (!name.StartsWith("/") || t == null))
					return g;
			}
			return null;
		}

		// ---- Components ----

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
				foreach (Type req in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (req != null && GetComponent(req) == null)
						AddComponent(req);
			return AttachComponent(type, true);
		}

		internal Component AttachComponent(Type type, bool activate)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c._gameObject = this;
			_components.Add(c);
			if (c is MonoBehaviour mb)
				PlayerLoop.Register(mb);
			if (activate && activeInHierarchy)
				PlayerLoop.Activate(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in _components)
				if (!c._destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			List<Component> all = InChildren(type, includeInactive);
			return all.Count > 0 ? all[0] : null;
		}
		public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<Component> list = InChildren(typeof(T), includeInactive);
			var result = new T[list.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = (T)(object)list[i];
			return result;
		}

		// This object and its descendants, depth first; inactive ones only when asked.
		List<Component> InChildren(Type type, bool includeInactive, List<Component> list = null)
		{
			list ??= new List<Component>();
			if (includeInactive || activeInHierarchy)
				foreach (Component c in _components)
					if (!c._destroyed && type.IsInstanceOfType(c))
						list.Add(c);
			foreach (Transform child in _transform._children)
				child.gameObject.InChildren(type, includeInactive, list);
			return list;
		}

		// ---- Messages ----

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				NoReceiver(methodName);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			for (Transform t = _transform; t != null; t = t._parent)
				received |= t.gameObject.Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				NoReceiver(methodName);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Broadcast(methodName, value) && options == SendMessageOptions.RequireReceiver)
				NoReceiver(methodName);
		}

		bool Broadcast(string methodName, object value)
		{
			bool received = Deliver(methodName, value);
			foreach (Transform child in _transform._children.ToArray())
				received |= child.gameObject.Broadcast(methodName, value);
			return received;
		}

		void NoReceiver(string methodName) => Debug.LogError("SendMessage " + methodName + " has no receiver!");

		// Messages reach every script of an active object, enabled or not.
		bool Deliver(string methodName, object value)
		{
			if (!activeInHierarchy)
				return false;
			bool received = false;
			foreach (Component c in _components.ToArray())
				if (c is MonoBehaviour mb && !mb._destroyed && PlayerLoop.CallMessage(mb, methodName, value))
					received = true;
			return received;
		}
	}
}
