// Stand-in for UnityEngine.Camera (orthographic, as the UI kit's camera is): maps between world,
// viewport and screen (720 x 1280) points. Nothing renders; the camera's transform places it.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// Half the view's height in world units.
		public float orthographicSize { get; set; } = 1f;
		// Where rays from the screen start, in front of the camera.
		public float nearClipPlane { get; set; } = 0.3f;

		static float aspect => (float)Screen.width / Screen.height;

		// Viewport: (0,0) bottom left to (1,1) top right; z is the distance in front of the camera.
		Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = orthographicSize, w = h * aspect;
			return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2f * w, (v.y - 0.5f) * 2f * h, v.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = orthographicSize, w = h * aspect;
			return new Vector3(local.x / (2f * w) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		// A ray from the screen point on the near plane, straight ahead of the camera.
		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.rotation * Vector3.forward);
	}
}
