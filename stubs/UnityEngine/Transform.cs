// Stand-in for UnityEngine.Transform: the hierarchy and the local and world placement of an object.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		internal Transform() { }

		// ---- Hierarchy ----

		public Transform parent
		{
			get => _parent;
			set => SetParent(value, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent)
				return;
			if (p != null && p.IsChildOf(this))
			{
				Debug.LogError("Cannot make " + name + " a child of its own descendant " + p.name);
				return;
			}
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			GameObject go = gameObject;
			bool was = go.activeInHierarchy;
			string scene = root.gameObject._scene;
			Attach(p);
			if (p == null)
				go._scene = scene;
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (was != go.activeInHierarchy)
			{
				if (was)
					PlayerLoop.Deactivate(go);
				else
					PlayerLoop.Activate(go);
			}
		}

		// Changes the hierarchy only; no placement or messages.
		internal void Attach(Transform p)
		{
			_parent?._children.Remove(this);
			_parent = p;
			p?._children.Add(this);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null)
					t = t._parent;
				return t;
			}
		}

		public int childCount => _children.Count;
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException, unlike Unity, which
		/// throws a UnityException.
		/// </summary>
		public Transform GetChild(int index) => _children[index];

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t._children.Find(c => c.name == part);
				if (t == null)
					return null;
			}
			return t;
		}

		public bool IsChildOf(Transform p)
		{
			for (Transform t = this; t != null; t = t._parent)
				if (t == p)
					return true;
			return false;
		}

		// ---- Placement ----

		public Vector3 localPosition
		{
			get => _localPosition;
			set => _localPosition = value;
		}

		public Quaternion localRotation
		{
			get => _localRotation;
			set => _localRotation = value;
		}

		public Vector3 localScale
		{
			get => _localScale;
			set => _localScale = value;
		}

		public Vector3 position
		{
			get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
			set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}

		public Vector3 localEulerAngles
		{
			get => _localRotation.eulerAngles;
			set => _localRotation = Quaternion.Euler(value);
		}

		/// <summary>
		/// Multiplies the scales axis by axis and ignores rotations, while Unity takes lossyScale
		/// from the world matrix, so under a rotated, unevenly scaled parent the two can differ.
		/// </summary>
		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
			return _parent == null ? v : _parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(_localRotation) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - _localPosition);
			return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
		}

		public void Rotate(Vector3 eulers) => _localRotation = _localRotation * Quaternion.Euler(eulers);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

		static float Div(float a, float b) => b == 0f ? 0f : a / b;
	}
}
