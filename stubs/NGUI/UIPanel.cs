// Stands in for NGUI's UIPanel: the alpha of everything it draws and the offset of its clip
// region (moved by UIScrollView).
using UnityEngine;

public class UIPanel : UIRect
{
	public Vector2 clipOffset;

	private float _alpha = 1f;

	public override float alpha
	{
		get { return _alpha; }
		set { _alpha = Mathf.Clamp01(value); }
	}
}
