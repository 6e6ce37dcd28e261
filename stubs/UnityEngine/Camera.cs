// Stand-in for UnityEngine.Camera: maps between world, viewport and screen (720 x 1280) points.
// Nothing renders; the camera's transform gives its position and rotation.
using System;
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 1f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		public float aspect => (float)Screen.width / Screen.height;

		// Half the view's height at the given distance in front of the camera.
		float HalfHeight(float distance) => orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

		// Viewport: (0,0) bottom left to (1,1) top right; z is the distance in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z), w = h * aspect;
			return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2f * w, (v.y - 0.5f) * 2f * h, v.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(local.z), w = h * aspect;
			return new Vector3(local.x / (2f * w) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
		public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
		public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));

		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}

		public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
	}
}
