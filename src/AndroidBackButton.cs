#if UNITY_ANDROID && !UNITY_EDITOR
using UnityEngine;

public class AndroidBackButton: MonoBehaviour
{
	private const float RAYCAST_DISTANCE = 100;
	
	private static Vector3 RAY_DIRECTION = new Vector3(0, 0, 1);
	private static int _lastPriority = -1;
	
	public bool sendOnAndroidBackClickedMsg;
	public int priority = 1;
	
	private BoxCollider _collider;
	
	void Awake()
	{
		_collider = (BoxCollider)GetComponent<Collider>();
	}
	
	void Update()
	{
		if (_collider.enabled && Input.GetKeyDown(KeyCode.Escape) && IsTappable() && priority > _lastPriority)
		{
			_lastPriority = priority;
			StartCoroutine(OnClickAtEndOfFrameCoroutine());
		}
	}
	
	System.Collections.IEnumerator OnClickAtEndOfFrameCoroutine()
	{
		yield return new WaitForEndOfFrame();
		
		if (priority == _lastPriority)
		{
			if (sendOnAndroidBackClickedMsg)
			{
				SendMessage("OnAndroidBackClickedMsg");
			}
			else
			{
				SendMessage("OnClick");
			}
			_lastPriority = -1;
		}
	}
	
	bool IsTappable()
	{
		RaycastHit hitInfo;
		Vector3 centerPos = transform.TransformPoint(_collider.center);
		Ray ray = new Ray(centerPos - (RAYCAST_DISTANCE - 1) * RAY_DIRECTION, RAY_DIRECTION);
		
		if (Physics.Raycast(ray, out hitInfo, RAYCAST_DISTANCE))
		{
			return hitInfo.collider == _collider;
		}
		
		return false;
	}
}
#endif
