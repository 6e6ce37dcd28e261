using UnityEngine;

/// <summary>
/// A label on a background sprite that widens with the text: one character keeps the
/// background's own width, each further character adds widthPerExtraCharacter.
/// </summary>
public class LabelWithScalingBackground : MonoBehaviour
{
	public UILabel label;
	public UISprite background;
	public int widthPerExtraCharacter = 14;

	private int _baseWidth = -1;

	public void SetText(string text)
	{
		if (_baseWidth < 0)
		{
			_baseWidth = background.width;
		}
		label.text = text;
		background.width = _baseWidth + Mathf.Max(0, text.Length - 1) * widthPerExtraCharacter;
	}
}
