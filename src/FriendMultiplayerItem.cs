using UnityEngine;

// A friend on the list of friends in the game
public class FriendMultiplayerItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UITexture avatar;
	public GameObject online;
	public GameObject offline;
	
	protected MultiplayerManager.FriendOnlineStatusJsonDataStructure _data;
	private int _levelNumber;
	
	//--------------------------------------------
    // On Button Clicked MSG Msg
	//--------------------------------------------
	public void OnButtonClickedMsg()
	{
		// A language mismatch is reported before the level check.
		if (_data.language != Localization.language)
		{
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.differentLanguagesError.title",
				"multiplayer.differentLanguagesError.text",
				"button.ok"));
		}
		else if (MultiplayerManager.Instance.selectedLevelIndex+1 <= _levelNumber) // If friend played this level already, you are allowed to play with him on this level
		{
			MultiplayerManager.Instance.PlayMultiplayerWithFriend(_data);
		}
		else // friend did not play this level yet, you can't play with him this round
		{
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, new ModalDialogInfo("multiplayer.friendDidNotPlayLevelYet.title",
				string.Format(Localization.Get("multiplayer.friendDidNotPlayLevelYet.text"), MultiplayerManager.Instance.selectedLevelIndex+1, nameLabel.text),
				"button.ok"));
		}
	}

	//--------------------------------------------
    // Set Data Method
	// Set the data for this friend item (name, status, level), and gets the profile picture for the friend
	//--------------------------------------------
	public void SetData(MultiplayerManager.FriendOnlineStatusJsonDataStructure data)
	{
		_data = data;
		nameLabel.text = SocialManager.Instance.GetFriendNameForId(data.facebookId).ToUpper();

		_levelNumber = MapViewManager.Instance.GetLevelNumberForFriendId(data.facebookId);
		// -1 means the friend's level is unknown, so the item shows level 1.
		if (_levelNumber == -1) _levelNumber = 1;
		
		levelLabel.text = string.Format(Localization.Get("multiplayer.friendItem.level"), _levelNumber);
		
		online.SetActive(data.isOnline);
		offline.SetActive(!data.isOnline);
		
		SocialManager.Instance.GetFacebookProfilePicture(data.facebookId, delegate(bool isSuccessful, Texture2D textureObject) {
			// On failure the avatar texture is left unchanged.
			if (isSuccessful) avatar.mainTexture = textureObject;
		});
	}
}
