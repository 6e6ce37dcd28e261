// Stands in for NGUI's UIInput: an editable text field whose value its label shows. The player's
// typing arrives as the OnInput message with the typed text.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;

	private string _value = "";

	public string value
	{
		get { return _value; }
		set
		{
			_value = value ?? "";
			if (label != null) label.text = _value;
		}
	}

	private void OnInput(string text)
	{
		value += text;
	}
}
