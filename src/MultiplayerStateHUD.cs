using UnityEngine;

/// <summary>
/// The duel's in-game banner: the opponent's picture and name, whose turn it is, and a warning
/// while the connection to the opponent is lost.
/// </summary>
public class MultiplayerStateHUD : MonoBehaviour
{
	public UITexture avatar;
	public UILabel nameLabel;
	public UILabel stateLabel;
	public GameObject connectionError;

	public void SetAvatar(string facebookId, string name)
	{
		nameLabel.text = name;
		if (facebookId == MultiplayerManager.BOT_ID)
		{
			avatar.mainTexture = MultiplayerManager.Instance.phoenixAvatar;
			return;
		}
		SocialManager.Instance.GetFacebookProfilePicture(facebookId, (isSuccessful, texture) => {
			avatar.mainTexture = texture;
		});
	}

	public void SetPlayerTurn(bool isMyTurn)
	{
		stateLabel.text = Localization.Get(isMyTurn ? "multiplayer.hud.yourTurn" : "multiplayer.hud.opponentTurn");
	}

	public void OtherPlayerIsDeciphering(string word)
	{
		stateLabel.text = string.Format(Localization.Get("multiplayer.hud.opponentDeciphering"), word.ToUpper());
	}

	public void GotWordWrong()
	{
		stateLabel.text = Localization.Get("multiplayer.hud.opponentGotWordWrong");
	}

	public void ShowConnectionError(bool isShown)
	{
		connectionError.SetActive(isShown);
	}
}
