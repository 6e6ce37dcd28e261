// Stands in for NGUI's UIInput: an editable text field's value.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	private string _value = "";

	public string value
	{
		get { return _value; }
		set { _value = value ?? ""; }
	}
}
