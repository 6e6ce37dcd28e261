using UnityEngine;

/// <summary>
/// One slot of the chest's prize carousel: the item's icon and count. The slot that wins zooms in,
/// the others fade out.
/// </summary>
public class ChestPrize : MonoBehaviour
{
	public UISprite icon;
	public UILabel countLabel;

	private Transform _cachedTransform;
	private int _index;

	public Transform cachedTransform
	{
		get
		{
			if (_cachedTransform == null)
			{
				_cachedTransform = transform;
			}
			return _cachedTransform;
		}
	}

	/// <summary>
	/// Index of the shown prize in the carousel's prize list.
	/// </summary>
	public int Index
	{
		get { return _index; }
	}

	/// <summary>
	/// Also undoes an earlier Zoom or FadeOut, since slots are reused.
	/// </summary>
	public void SetPrize(ChestPrizeData data, int index)
	{
		_index = index;
		icon.spriteName = data.item.GetSpriteName();
		countLabel.text = "x" + data.count;
		cachedTransform.localScale = Vector3.one;
		icon.alpha = 1;
		countLabel.alpha = 1;
	}

	public void Zoom()
	{
		this.ScaleTo(Vector3.one * 1.5f, 0.5f, 0, MyTween.Ease.easeOutBack);
	}

	public void FadeOut()
	{
		icon.FadeTo(0, 0.5f);
		countLabel.FadeTo(0, 0.5f);
	}
}
