using UnityEngine;

/// <summary>
/// A friend's row on a leaderboard. Clicking it opens the actions popup, which sends the friend a
/// life or a duel challenge through this row.
/// </summary>
public class LeaderboardItem : MonoBehaviour
{
	public UILabel nameLabel;
	public string facebookId;

	void OnClick()
	{
		NotificationCenter.Post(NotificationType.ShowLeaderboardActionsPopup, this);
	}

	public void SendLife()
	{
		FacebookHelper.Instance.SendLifeTo(facebookId);
	}

	/// <summary>
	/// Challenges the friend to a duel, with their last known online status if there is one.
	/// </summary>
	public void SendChallenge()
	{
		MultiplayerManager.FriendOnlineStatusJsonDataStructure friend = null;
		if (MultiplayerManager.Instance.CachedFriendsOnlineStatus != null)
		{
			friend = MultiplayerManager.Instance.CachedFriendsOnlineStatus.Find(f => f.facebookId == facebookId);
		}
		if (friend == null)
		{
			friend = new MultiplayerManager.FriendOnlineStatusJsonDataStructure();
			friend.facebookId = facebookId;
			friend.id = FacebookHelper.Instance.GetServerIdFromFacebookId(facebookId);
			friend.language = Localization.language;
		}
		MultiplayerManager.Instance.PlayMultiplayerWithFriend(friend);
	}
}
