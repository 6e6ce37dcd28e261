// Stands in for NGUI's UIPopupList: a drop-down of items. A click opens the list as one child
// object per item, named and labelled with it; a click on one makes it the value and runs
// onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private string _value;
	private GameObject _choices;

	public string value
	{
		get { return _value; }
		set
		{
			if (_value == value) return;
			_value = value;
			EventDelegate.Execute(onChange);
		}
	}

	private void OnClick()
	{
		if (_choices != null)
		{
			Close();
			return;
		}
		_choices = new GameObject("Choices");
		_choices.transform.parent = transform;
		foreach (string item in items)
		{
			GameObject choice = new GameObject(item);
			choice.transform.parent = _choices.transform;
			choice.AddComponent<UILabel>().text = item;
			choice.AddComponent<Choice>().list = this;
		}
	}

	private void Close()
	{
		Destroy(_choices);
		_choices = null;
	}

	private class Choice : MonoBehaviour
	{
		public UIPopupList list;

		private void OnClick()
		{
			list.Close();
			list.value = name;
		}
	}
}
