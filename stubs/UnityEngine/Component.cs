// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: parts attached to a GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject?.transform;
		public string tag
		{
			get => _gameObject.tag;
			set => _gameObject.tag = value;
		}
		public override string name
		{
			get => _gameObject?.name;
			set => _gameObject.name = value;
		}

		public bool CompareTag(string t) => _gameObject.CompareTag(t);

		public Component GetComponent(Type type) => _gameObject.GetComponent(type);
		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => _gameObject.GetComponentInChildren(type, includeInactive);
		public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => _gameObject.GetComponentsInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

		public void SendMessage(string methodName, SendMessageOptions options) => _gameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => _gameObject.SendMessage(methodName, value, options);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => _gameObject.SendMessageUpwards(methodName, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => _gameObject.SendMessageUpwards(methodName, value, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => _gameObject.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => _gameObject.BroadcastMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		// OnEnable/OnDisable follow the flag while the object is active.
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				if (this is MonoBehaviour mb && _gameObject != null && _gameObject.activeInHierarchy)
				{
					if (value)
						PlayerLoop.Activate(mb);
					else
						PlayerLoop.Disable(mb);
				}
			}
		}

		public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy;
	}
}
