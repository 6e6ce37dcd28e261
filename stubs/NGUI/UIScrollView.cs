// Stands in for NGUI's UIScrollView: a clipped panel whose content a drag moves. Moving the panel
// by d shifts its clip offset by -d, so the clipped window stays put while the content scrolls.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Vertical;

	private UIPanel _panel;
	private Vector3 _startPosition;
	private Vector2 _startClipOffset;

	private void Awake()
	{
		_panel = GetComponent<UIPanel>();
		_startPosition = transform.localPosition;
		_startClipOffset = _panel.clipOffset;
	}

	// Scrolls back to where the view started.
	public void ResetPosition()
	{
		MoveRelative(_startPosition - transform.localPosition);
	}

	// Moves the content by a drag's delta, along the directions this view scrolls in.
	public void Drag(Vector2 delta)
	{
		if (movement == Movement.Horizontal) delta.y = 0;
		else if (movement == Movement.Vertical) delta.x = 0;
		MoveRelative(new Vector3(delta.x, delta.y, 0));
	}

	private void MoveRelative(Vector3 offset)
	{
		transform.localPosition += offset;
		// A dialog may reset its view from its own OnEnable, before this object's Awake.
		if (_panel == null)
			_panel = GetComponent<UIPanel>();
		_panel.clipOffset -= new Vector2(offset.x, offset.y);
	}
}
