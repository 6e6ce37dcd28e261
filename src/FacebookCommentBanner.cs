/*
 * Shows Facebook comments one at a time in a top banner. A ShowFacebookComments notification
 * carries a dictionary of comments. It is ignored if the banner is already active, and handed to
 * TopBannerSpaceManager's queue if the top space is taken. Otherwise the banner claims the space,
 * copies the comments, shows the screen and displays the first one. Each call to the public
 * ShowNextCommentMsg moves to the next comment, and after the last one Hide frees the top space
 * again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class FacebookCommentBanner : MonoBehaviour
{
	public UITexture avatar;

	public UILabel messageLabel;

	public UILabel nameLabel;

	public UILabel statusLabel;

	private ScreenBase _screen;

	private int _nextCommentIndex;

	private List<FacebookComment> _comments = new List<FacebookComment>();

	private void Awake()
	{
		this._screen = base.GetComponent<ScreenBase>();
		NotificationCenter.AddListener(new NotificationCenter.OnNotificationDelegate(this.OnShowFacebookComments), NotificationType.ShowFacebookComments);
		this.gameObject.SetActive(false);
		return;
	}

	private void OnDestroy()
	{
		// During app shutdown the listener is not removed.
		if (App.isQuitting)
		{
			return;
		}
		NotificationCenter.RemoveListener(new NotificationCenter.OnNotificationDelegate(this.OnShowFacebookComments), NotificationType.ShowFacebookComments);
		return;
	}

	private void OnShowFacebookComments(Notification note)
	{
		if (base.gameObject.activeInHierarchy)
		{
			return;
		}
		if (!TopBannerSpaceManager.Instance.IsTopSpaceAvailable)
		{
			TopBannerSpaceManager.Instance.QueueForLater(note);
			return;
		}
		TopBannerSpaceManager.Instance.IsTopSpaceAvailable = false;
		// The comments are shown in the dictionary's enumeration order.
		Dictionary<string, FacebookComment> data = (Dictionary<string, FacebookComment>)note.data;
		this._comments.Clear();
		this._nextCommentIndex = 0;
		foreach (KeyValuePair<string, FacebookComment> keyValuePair in data)
		{
			this._comments.Add(keyValuePair.Value);
		}
		this._screen.Show();
		this.ShowNextCommentMsg();
		return;
	}

	private void Hide()
	{
		TopBannerSpaceManager.Instance.IsTopSpaceAvailable = true;
		this._screen.Hide();
		return;
	}

	public void ShowNextCommentMsg()
	{
		if (this._nextCommentIndex >= this._comments.Count)
		{
			this.Hide();
			return;
		}
		FacebookComment item = this._comments[this._nextCommentIndex++];
		this.messageLabel.text = item.Message;
		int scoreForWord = StatsManager.GetScoreForWord(item.Message);
		// A single word with a positive score gets the localized points text appended. For
		// example, "cat" scoring 5 becomes "cat" plus a space plus that text formatted with 5.
		if (!item.Message.Contains(" ") && scoreForWord > 0)
		{
			UILabel uILabel = this.messageLabel;
			uILabel.text = string.Concat(uILabel.text, " ", string.Format(Localization.Get("facebookComment.points"), scoreForWord));
		}
		this.nameLabel.text = item.Name;
		// The anonymous picture shows until the callback arrives, and the callback assigns the
		// texture whatever isSuccessful says.
		this.avatar.mainTexture = SocialManager.Instance.anonymousProfilePic;
		item.GetAvatarImage((bool isSuccessful, Texture2D texture) => {
			this.avatar.mainTexture = texture;
			return;
		}
		);
		FacebookHelper.Instance.JustSeenComment(item.Id);
		// The index has already been incremented, so the first of three comments reads "1/3".
		this.statusLabel.text = string.Format("{0}/{1}", this._nextCommentIndex, this._comments.Count);
		return;
	}
}
