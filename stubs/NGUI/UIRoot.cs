// Stands in for NGUI's UIRoot: scales the UI so that manualHeight units fill the screen height
// (with the UI camera's orthographic size of 1).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	private void Awake()
	{
		Update();
	}

	private void Update()
	{
		float size = 2f / Mathf.Max(1, manualHeight);
		transform.localScale = new Vector3(size, size, size);
	}
}
