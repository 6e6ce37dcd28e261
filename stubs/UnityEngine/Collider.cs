// Stand-in for UnityEngine.Collider, BoxCollider and SphereCollider: shapes that ray casts hit,
// taken as axis-aligned boxes in world space.
using System;
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public abstract Bounds bounds { get; }

		/// <summary>
		/// A ray that starts inside the box hits it here at distance 0, because near starts at 0.
		/// Unity's raycasts do not detect a collider that contains the ray's origin.
		/// </summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			Bounds b = bounds;
			float near = 0f, far = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				float o = ray.origin[i], d = ray.direction[i], min = b.min[i], max = b.max[i];
				if (Math.Abs(d) < 1e-8f)
				{
					if (o < min || o > max) return false;
					continue;
				}
				float t1 = (min - o) / d, t2 = (max - o) / d;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far) return false;
			}
			hitInfo = new RaycastHit { collider = this, distance = near, point = ray.GetPoint(near) };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Scale(size, transform.lossyScale);
				return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}
}
