// Stands in for NGUI's UIToggle: a checkbox whose value a click flips.
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	public bool value;

	private void OnClick()
	{
		if (enabled) value = !value;
	}
}
