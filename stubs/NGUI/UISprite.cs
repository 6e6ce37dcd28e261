// Stands in for NGUI's UISprite: a sprite of an atlas, by name, with a fill amount; `show`
// prints the sprite name.
using UnityEngine;

public class UISprite : UIWidget, IDescribed
{
	public UIAtlas atlas;
	public string spriteName;

	private float _fillAmount = 1f;

	public float fillAmount
	{
		get { return _fillAmount; }
		set { _fillAmount = Mathf.Clamp01(value); }
	}

	// Sizes the widget to the sprite's own size in the atlas, when the atlas knows the sprite.
	public void MakePixelPerfect()
	{
		UISpriteData sprite = atlas != null ? atlas.GetSprite(spriteName) : null;
		if (sprite != null)
		{
			width = sprite.width;
			height = sprite.height;
		}
	}

	public string Describe()
	{
		return spriteName;
	}
}
