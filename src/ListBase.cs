using UnityEngine;

/// <summary>
/// A vertical list of rows rebuilt each time it is shown: the subclass says whether there is
/// anything to list and creates the rows, which PlaceItem stacks under itemsParent.
/// </summary>
public abstract class ListBase : MonoBehaviour
{
	public Transform itemsParent;
	/// <summary>
	/// Shown instead of rows when there is nothing to list.
	/// </summary>
	public GameObject emptyIndicator;

	protected abstract bool HasItems();

	protected abstract int GetVerticalSpacePerItem();

	protected abstract void CreateItems();

	protected virtual void OnEnable()
	{
		Rebuild();
	}

	protected void Rebuild()
	{
		for (int i = itemsParent.childCount - 1; i >= 0; i--)
		{
			Destroy(itemsParent.GetChild(i).gameObject);
		}
		bool hasItems = HasItems();
		emptyIndicator.SetActive(!hasItems);
		if (hasItems)
		{
			CreateItems();
		}
	}

	protected void PlaceItem(Transform item, int index)
	{
		item.parent = itemsParent;
		item.localScale = Vector3.one;
		item.localPosition = new Vector3(0, -index * GetVerticalSpacePerItem(), 0);
	}
}
