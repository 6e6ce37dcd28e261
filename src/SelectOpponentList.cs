/*
 * Shows the duel opponent choices: a random player, the bot, or one item per friend in
 * MultiplayerManager's cached online-status list. While the object is enabled, each
 * RefreshFriendsListForMultiplayer notification rebuilds that list from the current cache. Opening
 * the screen may also open the special offer dialog.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Choosing a duel opponent: a random player, the bot, or one of the friends listed with their
/// online status. Shows the duel's special offer the first time.
/// </summary>
public class SelectOpponentList : ListBase
{
	public FriendMultiplayerItem friendItemPrefab;
	public MultiplayerSpecialOfferDialog specialOfferDialog;

	public void Show()
	{
		GetComponent<ScreenBase>().Show();
		// The offer dialog opens only when the manager has the offer, the player has not yet seen
		// the dialog, and the Leanplum switch is on.
		if (MultiplayerManager.IsSpecialOfferAvailable && !MultiplayerSpecialOfferDialog.HasAlreadySeenDialog && LeanplumWrapper.Instance.MultiplayerSpecialOffer.IsEnabled)
		{
			specialOfferDialog.Show();
		}
	}

	public void Close()
	{
		GetComponent<ScreenBase>().Hide();
	}

	public void OnRandomOpponentMsg()
	{
		Close();
		// The progress dialog is posted before the search starts, so it is already up while an
		// opponent is sought.
		NotificationCenter.Post(NotificationType.UI_ShowOperationInProgressDialog, new OperationInProgressDialogInfo("multiplayer.searchingForOpponent"));
		MultiplayerManager.Instance.PlayWithRandomPlayer();
	}

	public void OnPlayWithBotMsg()
	{
		Close();
		MultiplayerManager.Instance.PlayWithBot();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		NotificationCenter.AddListener(OnRefreshFriendsList, NotificationType.RefreshFriendsListForMultiplayer);
	}

	void OnDisable()
	{
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(OnRefreshFriendsList, NotificationType.RefreshFriendsListForMultiplayer);
	}

	private void OnRefreshFriendsList(Notification note)
	{
		Rebuild();
	}

	private List<MultiplayerManager.FriendOnlineStatusJsonDataStructure> Friends
	{
		get
		{
			return MultiplayerManager.Instance.CachedFriendsOnlineStatus;
		}
	}

	protected override bool HasItems()
	{
		return Friends != null && Friends.Count > 0;
	}

	protected override int GetVerticalSpacePerItem()
	{
		return 150;
	}

	protected override void CreateItems()
	{
		for (int i = 0; i < Friends.Count; i++)
		{
			FriendMultiplayerItem item = Instantiate(friendItemPrefab);
			item.SetData(Friends[i]);
			PlaceItem(item.transform, i);
		}
	}
}
