/*
 * Shows a grid of friends that the player can tick to send game invites or life requests, in one
 * of two modes picked by which notification opened it. Enabling the dialog makes sure friend-read
 * permission is granted (logging in again if not), then fetches one or more Graph API friend lists
 * and adds the results through Populate. Checkbox state lives on the items, and a shared
 * select-all tick is kept in step with them. SendRequestsMsg and OnMoreButtonMsg close the dialog
 * and send by mode. After a successful invite, the invited IDs are saved in a comma list so that
 * later fetches leave them out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;

public class FacebookFriendsSelectorDialog : DailyDialogBase
{
	/// <summary>
	/// Cap on the total number of items across all Populate calls in one opening, including
	/// appended lists.
	/// </summary>
	private const int PERMITTED_NUM_OF_FRIENDS = 50;
	private const float ITEM_WIDTH = 250f;
	private const float FIRST_ITEM_TOP_POS = 170f;
	private const float ITEM_VERTICAL_PADDING = 110f;
	private const string FB_INVITE_EXCLUDE_IDS = "FbInviteExcludeIds";
	private const string FB_INVITE_TO_KEY = "to";

	public GameObject throbbler;
	public Transform anchor;
	public FriendInviteItem friendInviteItemPrefab;
	public GameObject selectAllTick;
	public UILabel titleLabel;
	public UILabel subtitleLabel;
	public UILabel emptyLabel;

	private ScreenBase _screenBase;
	private UIScrollView _scrollView;
	private List<FriendInviteItem> _friends = new List<FriendInviteItem>();
	/// <summary>
	/// Set by ShowDailyDialog when it has already filled the list, so the next UpdateView skips a
	/// second fetch.
	/// </summary>
	private bool _alreadyRetrievedFriendsToInvite = false;
	private SelectorMode _mode;

	private enum SelectorMode
	{
		Invites,
		Lives
	}

	void Awake()
	{
		_screenBase = GetComponent<ScreenBase>();
		_scrollView = GetComponentInChildren<UIScrollView>();

		// Subscribes to a static event, so the handler must be removed in OnDestroy or the
		// destroyed dialog would still be called.
		FriendInviteItem.friendInviteItemClicked += OnFriendInviteItemClicked;
		NotificationCenter.AddListener(OnShowFacebookInviteDialog, NotificationType.ShowFacebookInviteDialog);
		NotificationCenter.AddListener(OnShowFacebookRequestLivesDialog, NotificationType.ShowFacebookRequestLivesDialog);

		// Starts hidden; only the two show notifications bring it up.
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		// When the app is quitting everything is torn down anyway, so unsubscribing is skipped.
		if (App.isQuitting)
		{
			return;
		}

		FriendInviteItem.friendInviteItemClicked -= OnFriendInviteItemClicked;
		NotificationCenter.RemoveListener(OnShowFacebookInviteDialog, NotificationType.ShowFacebookInviteDialog);
		NotificationCenter.RemoveListener(OnShowFacebookRequestLivesDialog, NotificationType.ShowFacebookRequestLivesDialog);
	}

	void OnShowFacebookInviteDialog(Notification note)
	{
		_mode = SelectorMode.Invites;
		titleLabel.text = Localization.Get("inviteFriends.title");
		subtitleLabel.text = string.Format (Localization.Get ("inviteFriends.label"),
			LeanplumWrapper.Instance.RewardPerJoinedFriend,
			LeanplumWrapper.Instance.RewardBonusForXFriendsJoined,
			LeanplumWrapper.Instance.NumFriendsToTriggerJoinedRewardBonus);
		emptyLabel.text = Localization.Get("inviteFriends.noFriends");
		_screenBase.Show();
	}

	void OnShowFacebookRequestLivesDialog(Notification note)
	{
		_mode = SelectorMode.Lives;
		titleLabel.text = Localization.Get("requestLives.title");
		subtitleLabel.text = Localization.Get("requestLives.subtitle");
		emptyLabel.text = Localization.Get("requestLives.empty");
		_screenBase.Show();
	}

	void OnEnable()
	{
		selectAllTick.SetActive(false);
		// Without permission, the view is built only later, by OnFacebookPermissionsUpdated after
		// the login finishes.
		if (!FacebookHelper.Instance.HasReadFriendsPermissions())
		{
            NotificationCenter.AddListener(OnFacebookPermissionsUpdated, NotificationType.FacebookPermissionsUpdated);
            FacebookHelper.Instance.LogIn("user_friends");
		}
		else
		{
			UpdateView();
		}
	}

	void OnDisable()
	{
		// Items are destroyed and the list is cleared on every close, so each opening starts empty
		// and Populate starts again at index 0.
		_scrollView.BroadcastMessage("Despawn", SendMessageOptions.DontRequireReceiver);
		for (int i = 0; i < _friends.Count; i++)
		{
			Destroy(_friends[i].gameObject);
		}
		_friends.Clear();
		Resources.UnloadUnusedAssets();
		// Drops the permission listener added in OnEnable so that repeated openings don't stack
		// handlers.
		NotificationCenter.RemoveListener(OnFacebookPermissionsUpdated, NotificationType.FacebookPermissionsUpdated);
	}

	private void OnFacebookPermissionsUpdated(Notification note)
	{
		NotificationCenter.Post(NotificationType.UI_HideBlockingThrobbler);
		UpdateView();
	}

	private void UpdateView()
	{
		switch (_mode)
		{
		case SelectorMode.Invites:
			// If ShowDailyDialog already loaded the list before posting the show notification, no
			// second request is made and the flag is reset so the next opening fetches again.
			if (!_alreadyRetrievedFriendsToInvite)
			{
				// A null exclusion string concatenates as empty, which gives "excluded_ids=" with
				// no value.
				CallFacebookEndPoint("me/invitable_friends?excluded_ids=" + GetAlreadytInvitedIds());
			}
			else
			{
				_alreadyRetrievedFriendsToInvite = false;
			}
			break;
		case SelectorMode.Lives:
			// Lives mode loads real friends first, then appends invitable friends once that
			// request finishes; Populate continues after the items already present.
			CallFacebookEndPoint("me/friends", () =>
			{
				CallFacebookEndPoint("me/invitable_friends");
			});
			break;
		default:
			Debug.Break();
			break;
		}
	}

	private void CallFacebookEndPoint(string endPoint, System.Action onComplete = null)
	{
		emptyLabel.cachedGameObject.SetActive(false);
		throbbler.SetActive(true);
		FB.API(endPoint, HttpMethod.GET,
			delegate (IGraphResult fbResult)
			{
				throbbler.SetActive(false);
				if (fbResult.Error != null)
				{
					// Any failure on another endpoint falls back once to me/friends while the list is
					// empty, passing onComplete along so it still runs after the fallback.
					if (endPoint != "me/friends" && _friends.Count == 0)
					{
						CallFacebookEndPoint("me/friends", onComplete);
						return;
					}
					else if (_friends.Count == 0)
					{
						emptyLabel.cachedGameObject.SetActive(true);
					}
				}
				else
				{
					var dict = fbResult.ResultDictionary;
					// A successful result without a "data" key changes nothing, but onComplete
					// still runs.
					if (dict.ContainsKey("data"))
					{
						List<object> friends = (List<object>)dict["data"];
						if (friends.Count > 0)
						{
							Populate(friends);
						}
						else
						{
							if (endPoint != "me/friends" && _friends.Count == 0)
							{
								CallFacebookEndPoint("me/friends", onComplete);
								return;
							}
							else if (_friends.Count == 0)
							{
								emptyLabel.cachedGameObject.SetActive(true);
							}
						}
					}
				}
				// Runs after success, after an error with no fallback, and after an empty result,
				// but not on the path that hands onComplete to the fallback.
				if (onComplete != null)
				{
					onComplete();
				}
			}
		, (IDictionary<string, string>)null);
	}

	override public void ShowDailyDialog(int daysUnplayed)
	{
		// Needs at least one unplayed day, the remote flag and an existing login; the dialog is
		// only shown if the fetch produced at least one friend.
		if (daysUnplayed >= 1
			&& LeanplumWrapper.Instance.ShowDailyInviteFriendsDialog
			&& FacebookHelper.Instance.IsLoggedIn())
		{
			CallFacebookEndPoint("me/invitable_friends?excluded_ids=" + GetAlreadytInvitedIds(), () =>
			{
				if (_friends.Count > 0)
				{
					_alreadyRetrievedFriendsToInvite = true;
					NotificationCenter.Post(NotificationType.ShowFacebookInviteDialog);
				}
			});
		}
	}

	void Populate(List<object> friendsData)
	{
		int firstIndex = _friends.Count;
		// Fills only up to the cap, e.g. 45 items present and 20 new ones gives min(5, 20) = 5.
		int numFriendsToPopulate = Mathf.Min(PERMITTED_NUM_OF_FRIENDS - firstIndex, friendsData.Count);
		for (int i = 0; i < numFriendsToPopulate; i++)
		{
			Dictionary<string, object> friendData = (Dictionary<string, object>)friendsData[i];

			// Lays items out two per row; for example, index 3 gives row 1, column 1, so the item
			// sits at x = 250, y = 170 - 110 = 60.
			int row = (firstIndex + i) / 2;
			int column = (firstIndex + i) % 2;

			FriendInviteItem item = (FriendInviteItem)Instantiate(friendInviteItemPrefab);
			item.dragScrollView.scrollView = _scrollView;
			_friends.Add(item);

			item.SetFriendData(friendData);

			Transform itemTransform = item.transform;
			itemTransform.parent = anchor;
			itemTransform.localScale = Vector3.one;
			itemTransform.localPosition = new Vector3(column * ITEM_WIDTH, FIRST_ITEM_TOP_POS + -row * ITEM_VERTICAL_PADDING);
		}
		// Ticks select-all after each fill.
		IsSelectAllTicked = true;
	}

	public void OnSelectAllMsg()
	{
		// Flips the tick first and then pushes its new state to every item, so the tick is the
		// source of truth here.
		IsSelectAllTicked = !IsSelectAllTicked;
		SetAllSelected(IsSelectAllTicked);
	}

	private bool IsSelectAllTicked
	{
		get { return selectAllTick.activeSelf; }
		set { selectAllTick.SetActive(value); }
	}

	private void SetAllSelected(bool isSelected)
	{
		for (int i = 0; i < _friends.Count; i++)
		{
			_friends[i].SetSelected(isSelected);
		}
	}

	public void SendRequestsMsg()
	{
		List<string> selectedFriendIds = new List<string>();
		for (int i = 0; i < _friends.Count; i++)
		{
			if (_friends[i].IsSelected)
			{
				selectedFriendIds.Add(_friends[i].Id);
			}
		}

		// If nothing is ticked, an error modal is shown and the dialog stays open.
		if (selectedFriendIds.Count > 0)
		{
			GetComponent<Dialog>().ClosedByPlayerMsg();
			switch (_mode)
			{
			case SelectorMode.Invites:
				SendInvites(selectedFriendIds.ToArray());
				break;
			case SelectorMode.Lives:
				FacebookHelper.Instance.RequestLives(selectedFriendIds.ToArray());
				break;
			default:
				Debug.Break();
				break;
			}
		}
		else
		{
			ModalDialogInfo modalDialogInfo = new ModalDialogInfo("inviteFriendsError.title", "inviteFriendsError.noFriendSelected", "button.ok", null, null, null);
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalDialogInfo);
		}
	}

	private string GetAlreadytInvitedIds()
	{
		string friendIds = AVPrefs.GetString(FB_INVITE_EXCLUDE_IDS, string.Empty);
		if (string.IsNullOrEmpty(friendIds))
		{
			return null;
		}
		// Turns the stored "a,b" list into "['a','b']" for the excluded_ids query value.
		string[] ids = friendIds.Split(",".ToCharArray());
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append('[');
		for (int i = 0; i < ids.Length; i++)
		{
			stringBuilder.Append('\'').Append(ids[i]).Append('\'');
			if (i < (ids.Length - 1))
			{
				stringBuilder.Append(',');
			}
		}
		stringBuilder.Append(']');
		return stringBuilder.ToString();
	}

	private void OnFriendInviteItemClicked(bool isNowSelected)
	{
		// Unticking any item clears select-all; ticking one sets it again only once every item is
		// ticked.
		if (!isNowSelected)
		{
			if (IsSelectAllTicked)
			{
				IsSelectAllTicked = false;
			}
		}
		else if (!IsSelectAllTicked)
		{
			int numSelected = 0;
			for (int i = 0; i < _friends.Count; i++)
			{
				if (_friends[i].IsSelected)
					numSelected++;
			}
			if (numSelected == _friends.Count)
				IsSelectAllTicked = true;
		}
	}

	public void OnMoreButtonMsg()
	{
		GetComponent<Dialog>().ClosedByPlayerMsg();
		switch (_mode)
		{
		case SelectorMode.Invites:
			// No IDs are given here, so the request goes out without a preset recipient list.
			SendInvites();
			break;
		case SelectorMode.Lives:
			FacebookHelper.Instance.RequestLives(null);
			break;
		default:
			Debug.Break();
			break;
		}
	}

	private void SendInvites(string[] ids = null)
	{
		const string INVITE_KEY = "invite";
		const string DEFAULT_MESSAGE_KEY = "invite.text";
		const string FRIEND_SELECTOR_TITLE_KEY = "invite.title";

		string friendSelectorTitle = Localization.Get(FRIEND_SELECTOR_TITLE_KEY);

		FacebookDelegate<IAppRequestResult> inviteCallback = delegate(IAppRequestResult fbResult)
		{
			Debug.Log("!!!!!" + fbResult.RawResult);
			if (fbResult.Error == null && FacebookHelper.IsFBRequestResultSuccessful(fbResult))
			{
				var dict = fbResult.ResultDictionary;
				// The "to" field can come back as a list or as a single string; either way it
				// replaces the ids passed in.
				if (dict.ContainsKey(FB_INVITE_TO_KEY))
				{
					if (dict[FB_INVITE_TO_KEY] is List<object>)
					{
						List<object> invitees = (List<object>)dict[FB_INVITE_TO_KEY];
						ids = new string[invitees.Count];
						for (int i = 0; i < invitees.Count; i++)
						{
							ids[i] = invitees[i].ToString();
						}
					}
					else
					{
						ids = new string[] { (string)dict[FB_INVITE_TO_KEY] };
					}
				}

				StringBuilder sb = new StringBuilder();
				sb.Append(AVPrefs.GetString(FB_INVITE_EXCLUDE_IDS, string.Empty));
				for (int i = 0; i < ids.Length; i++)
				{
					// IDs that map to a server ID are left off the exclusion list, so they are not
					// stored there.
					if (FacebookHelper.Instance.GetServerIdFromFacebookId(ids[i]) != null)
					{
						continue;
					}
					// Adds the comma only after existing content, so the stored value never starts
					// with a separator.
					if (sb.Length > 0)
					{
						sb.Append(",");
					}
					sb.Append(ids[i]);
				}
				AVPrefs.SetString(FB_INVITE_EXCLUDE_IDS, sb.ToString());
				AVPrefs.Save();

				ModalDialogInfo modalDialogInfo = new ModalDialogInfo("inviteFriendsSuccessful.title", "inviteFriendsSuccessful.text", "button.ok", null, null, null);
				NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalDialogInfo);
                FacebookHelper.Instance.IncrementInviteRequestsSentToday();
			}
			else
			{
				ModalDialogInfo modalDialogInfo = new ModalDialogInfo("inviteFriendsError.title", string.Format(Localization.Get("inviteFriendsError.error"), fbResult.Error), "button.ok", null, null, null);
				NotificationCenter.Post(NotificationType.UI_ShowModalDialog, modalDialogInfo);
			}
		};

		// Positional arguments are message, recipients, then null filters, exclude list and max
		// recipients, followed by the "invite" data tag, the title and the callback.
		FB.AppRequest(Localization.Get(DEFAULT_MESSAGE_KEY), ids, null, null, null, INVITE_KEY, friendSelectorTitle, inviteCallback);
	}
}
