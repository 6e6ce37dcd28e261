// Stand-in for UnityEngine.Physics, Ray, RaycastHit and LayerMask: ray casts against the enabled
// colliders of active objects (boxes and spheres, axis-aligned in world space).
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public struct Ray
	{
		Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }

		public Vector3 origin { get; set; }
		public Vector3 direction { get => _direction; set => _direction = value.normalized; }
		public Vector3 GetPoint(float distance) => origin + _direction * distance;
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public struct LayerMask
	{
		public int value { get; set; }

		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : default;
			return hits.Length > 0;
		}

		// Every hit, nearest first.
		static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0
					&& c.Raycast(ray, out RaycastHit hit, maxDistance))
					hits.Add(hit);
			// Hits are sorted by distance. Unity's RaycastAll returns its hits in no guaranteed
			// order.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
