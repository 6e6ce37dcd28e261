using UnityEngine;
using System.Collections;

public class LeaderboardActionsPopup : MonoBehaviour
{
	private LeaderboardItem _item;

	private void Awake()
	{
		NotificationCenter.AddListener(OnShowLeaderboardActionsPopup, NotificationType.ShowLeaderboardActionsPopup);
		gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		if (App.isQuitting) return;
		NotificationCenter.RemoveListener(OnShowLeaderboardActionsPopup, NotificationType.ShowLeaderboardActionsPopup);
	}

	private void Update()
	{
		if (_item != null)
		{
			transform.position = _item.transform.position;
		}

		#if UNITY_ANDROID
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnDismissMsg();
		}
		#endif
	}

	private void OnShowLeaderboardActionsPopup(Notification note)
	{
		_item = (LeaderboardItem)note.data;

		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		MyTween.ScaleTo(this, Vector3.one, 0.5f, 0f, MyTween.Ease.easeOutElastic, null, MyTween.Loop.none, int.MaxValue, true);

		Update();
	}

	public void OnDismissMsg()
	{
		MyTween.ScaleTo(this, Vector3.zero, 0.25f, 0f, MyTween.Ease.easeOutCubic, null, MyTween.Loop.none, int.MaxValue, true);
	}

	public void OnSendLifeMsg()
	{
		_item.SendLife();
		OnDismissMsg();
	}

	public void OnSendChallengeMsg()
	{
		if (MenuManager.Instance.CurrentState == MenuManager.MenuState.Paused)
		{
			ModalDialogInfo mdInfo = new ModalDialogInfo("multiplayer.challengePrompt.title",
			                                             string.Format(Localization.Get("multiplayer.clickedChallengeDuringGame.text"), _item.nameLabel.text),
			                                             "button.ok",
			                                             null,
			                                             () =>
			{
				NotificationCenter.Post(NotificationType.MenuTransition, MenuManager.MenuTransition.ExitToMap);
				NotificationCenter.Post(NotificationType.GameLost);
				StartCoroutine(DelayedSendChallengeCoroutine());
			},
			                                             null
			                                             );
			NotificationCenter.Post(NotificationType.UI_ShowModalDialog, mdInfo);
		}
		else
		{
			_item.SendChallenge();
		}
		OnDismissMsg();
	}

	IEnumerator DelayedSendChallengeCoroutine()
	{
		yield return new WaitForSeconds(1f);
		_item.SendChallenge();
	}
}
