using UnityEngine;

/// <summary>
/// Keeps a button from being pressed twice: a click turns its collider off for a while. Disabling
/// this component lets the button be pressed freely.
/// </summary>
public class DisableButtonOnClick : MonoBehaviour
{
	public float disabledSeconds = 2f;

	void OnClick()
	{
		if (!enabled)
		{
			return;
		}
		GetComponent<Collider>().enabled = false;
		Invoke("EnableButton", disabledSeconds);
	}

	void EnableButton()
	{
		GetComponent<Collider>().enabled = true;
	}
}
