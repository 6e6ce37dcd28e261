using UnityEngine;

/// <summary>
/// While enabled, shakes its object around the position it had when enabled.
/// </summary>
public class ShakeObject : MonoBehaviour
{
	public float magnitude = 5f;

	private Vector3 _restPosition;

	private void OnEnable()
	{
		_restPosition = transform.localPosition;
	}

	private void Update()
	{
		transform.localPosition = _restPosition + new Vector3(Random.Range(-magnitude, magnitude), Random.Range(-magnitude, magnitude), 0f);
	}
}
