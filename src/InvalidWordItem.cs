/*
 * A clickable list entry that shows a word, flips its tick mark on each click, and passes the new
 * selection state to one static callback shared by every item.
 */
using UnityEngine;
using System;

public class InvalidWordItem : MonoBehaviour
{
	public GameObject tick;
	public UILabel label;
	[NonSerialized, HideInInspector]
	public UIDragScrollView dragScrollView;
	public static Action<bool> onItemClicked;

	void Awake ()
	{
		dragScrollView = GetComponent<UIDragScrollView>();
	}

	public string Word
	{
		get
		{
			return label.text;
		}
		set
		{
			label.text = value;
			// Setting a new word always clears the tick, so a reused item never starts out
			// selected.
			SetSelected(false);
		}
	}

	public void SetSelected (bool isSelected)
	{
		tick.SetActive(isSelected);
	}

	public bool IsSelected
	{
		get
		{
			return tick.activeSelf;
		}
	}

	void OnClick ()
	{
		SetSelected(!IsSelected);
		onItemClicked(IsSelected);
	}
}
