using UnityEngine;

/// <summary>
/// The buy dialog's button that gets the power-up for watching a rewarded video.
/// </summary>
public class WatchAdForInGamePowerUpButton : MonoBehaviour
{
	public UISprite icon;

	private TypocalyptoInventoryItem _powerUp;

	public void SetPowerUp(TypocalyptoInventoryItem powerUp)
	{
		_powerUp = powerUp;
		icon.spriteName = powerUp.GetSpriteName();
	}

	void OnClick()
	{
		AdsManager.Instance.WatchAdForInGamePowerup(_powerUp);
	}
}
