// Stands in for NGUI's UIDragScrollView: on an item of a scroll view, passes the item's drags on
// to the view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	private void OnDrag(Vector2 delta)
	{
		if (enabled && scrollView != null) scrollView.Drag(delta);
	}
}
