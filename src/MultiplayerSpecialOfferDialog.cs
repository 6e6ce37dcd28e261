using UnityEngine;

/// <summary>
/// Tells the player, once, which power-up their first duel brings; the game-over summary later
/// offers it to collect only if this was seen.
/// </summary>
public class MultiplayerSpecialOfferDialog : MonoBehaviour
{
	const string SEEN_KEY = "HasAlreadySeenMultiplayerSpecialOfferDialog";

	public UISprite powerupSprite;
	public UILabel count;

	public static bool HasAlreadySeenDialog
	{
		get
		{
			return AVPrefs.GetInt(SEEN_KEY, 0) == 1;
		}
		private set
		{
			AVPrefs.SetInt(SEEN_KEY, value ? 1 : 0);
			AVPrefs.Save();
		}
	}

	public void Show()
	{
		MultiplayerSpecialOfferData offer = LeanplumWrapper.Instance.MultiplayerSpecialOffer;
		powerupSprite.spriteName = offer.PowerUp.GetSpriteName();
		count.text = "x" + offer.Count;
		HasAlreadySeenDialog = true;
		GetComponent<ScreenBase>().Show();
	}

	public void OnCloseMsg()
	{
		GetComponent<ScreenBase>().Hide();
	}
}
