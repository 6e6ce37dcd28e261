// Stands in for NGUI's UIButtonMessage: a scene's button that, clicked, sends its function to the
// target object (its own object when none is set).
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	private void OnClick()
	{
		(target != null ? target : gameObject).SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
	}
}
