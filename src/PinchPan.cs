using UnityEngine;

/// <summary>
/// Pans and zooms the world map. The map (world) hangs under pivot; dragging moves the pivot and
/// zooming scales it. A position given here is in the map's own units: the pivot sits at that
/// position times its scale, so the given map point comes to the centre.
/// </summary>
public class PinchPan : MonoBehaviour
{
	public Transform pivot;
	[System.NonSerialized, HideInInspector]
	public Transform world;
	[System.NonSerialized, HideInInspector]
	public bool isInputEnabled = true;

	/// <summary>
	/// The zoomed-out scale the view starts at; the map zooms in above 0.45.
	/// </summary>
	public float startScale = 0.25f;
	public float width = 720;
	public float height = 1280;

	private int _zoomAnimationId = -1;

	public void Reset()
	{
		StopZoom();
		pivot.localScale = Vector3.one * startScale;
		pivot.localPosition = Vector3.zero;
	}

	void OnDrag(Vector2 delta)
	{
		if (!isInputEnabled)
		{
			return;
		}
		StopZoom();
		pivot.localPosition += new Vector3(delta.x, delta.y);
	}

	/// <summary>
	/// Keeps the map from being dragged past its edges: the pivot stays within half the map's
	/// scaled size of the centre.
	/// </summary>
	public void CheckForOutOfBounds()
	{
		float scale = pivot.localScale.x;
		Vector3 pos = pivot.localPosition;
		pos.x = Mathf.Clamp(pos.x, -width * scale / 2, width * scale / 2);
		pos.y = Mathf.Clamp(pos.y, -height * scale / 2, height * scale / 2);
		pivot.localPosition = pos;
	}

	public void MoveInstantly(Vector3 mapPosition)
	{
		StopZoom();
		pivot.localPosition = mapPosition * pivot.localScale.x;
	}

	public void ZoomToPoint(float scale, Vector3 mapPosition, float time, float delay, MyTween.Ease ease)
	{
		StopZoom();
		float fromScale = pivot.localScale.x;
		Vector3 fromPos = pivot.localPosition;
		_zoomAnimationId = MyTween.ValueTo(this, 0, 1, time, (float t) =>
		{
			pivot.localScale = Vector3.one * Mathf.Lerp(fromScale, scale, t);
			pivot.localPosition = Vector3.Lerp(fromPos, mapPosition * scale, t);
		}, delay, ease);
	}

	/// <summary>
	/// Called as islands are revealed, so the map can be panned over the new ones.
	/// </summary>
	public void SetHeight(float mapHeight)
	{
		height = mapHeight;
	}

	private void StopZoom()
	{
		if (_zoomAnimationId != -1)
		{
			MyTween.StopAnimation(this, _zoomAnimationId);
			_zoomAnimationId = -1;
		}
	}
}
