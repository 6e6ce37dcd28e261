/*
 * Presents the level's objectives before play starts, then flies them onto the HUD and signals the
 * start of play. Show slides the panel in and waits. It then sends the score icon and each visible
 * objective summary to its HUD item, and Hide fades every child widget out. The fade's completion
 * posts the start notifications, and Reset restores the parent, title position and alpha.
 * Game-over and cancelled-connect notifications also call Reset, so a reminder interrupted
 * mid-sequence is restored for the next level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ObjectivesReminder : MonoBehaviour
{
    public ObjectiveSummaryScore objectiveSummaryScore;
    public ObjectiveSummaryItem[] objectiveSummaries;
    public UIWidget title;

    private Transform _originalParent;
    private Vector3 _originalTitlePos;
    private UIWidget[] _widgets;

    private void Awake()
    {
        _originalParent = transform.parent;
        // Collected once, so widgets added under this object later are not faded by SetAlpha.
        _widgets = GetComponentsInChildren<UIWidget>();
        _originalTitlePos = title.cachedTransform.localPosition;

        // Registered in Awake and removed only in OnDestroy, so these fire even while the reminder
        // is disabled.
        NotificationCenter.AddListener(OnGameOver, NotificationType.GameLost);
        NotificationCenter.AddListener(OnGameOver, NotificationType.GameWon);
        NotificationCenter.AddListener(OnMultiplayerCancelledConnect, NotificationType.MultiplayerCancelledConnect);
    }

    private void OnDestroy()
    {
        if (App.isQuitting)
        {
            return;
        }

        NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameLost);
        NotificationCenter.RemoveListener(OnGameOver, NotificationType.GameWon);
        NotificationCenter.RemoveListener(OnMultiplayerCancelledConnect, NotificationType.MultiplayerCancelledConnect);
    }

    void OnEnable()
    {
        LevelTemplate levelTemplate = LevelLauncher.Instance.CurrentLevel;

        if (levelTemplate == null)
        {
            return;
        }

        // The layout has room for three objectives; each missing one lowers the panel by half a
        // row of 115 units, e.g. one objective gives y = -115.
        int numItemsToHide = 3 - levelTemplate.objectives.Length;
        transform.localPosition = new Vector3(0, -numItemsToHide * 115f / 2f);
    }

    public void Show(LevelObjective[] objectives, ObjectiveHudItem[] targetHudItems)
    {
        if (TilePuzzleController.IsAResumedLevel)
        {
            // Resumed levels skip the intro; the coroutine runs on the puzzle controller so it is
            // not stopped if this object is deactivated.
            TilePuzzleController.Instance.StartCoroutine(DelayedPlayerStartedPlayingCoroutine());
            return;
        }

        Vector3 newPosition = transform.localPosition;
        newPosition.x = 0;
        MyTween.MoveTo(this, newPosition, 0.5f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
        MyTween.MoveTo(title, _originalTitlePos, 0.5f, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
        StartCoroutine(WaitForCloseCoroutine(targetHudItems));
    }

    private IEnumerator DelayedPlayerStartedPlayingCoroutine()
    {
        yield return new WaitForSeconds(0.5f);
        NotificationCenter.Post(NotificationType.PlayerStartedPlaying);
    }

    private IEnumerator WaitForCloseCoroutine(ObjectiveHudItem[] targetHudItems)
    {
        yield return new WaitForSeconds(2.5f);

        SoundManager.Play(SoundEvent.GetReady);
        objectiveSummaryScore.AnimateTowardsHUD();
        for (int i = 0; i < objectiveSummaries.Length; i++)
        {
            if (objectiveSummaries[i].gameObject.activeSelf)
            {
                // targetHudItems must line up index-for-index with objectiveSummaries; delays
                // stagger as 0.15, 0.30 and 0.45 seconds for the first three.
                objectiveSummaries[i].AnimateTowardsHUD(targetHudItems[i], (i + 1) * 0.15f);
            }
        }

        // Gives the fly-in animations time to finish before the fade-out starts.
        yield return new WaitForSeconds(1);
        Hide();
    }

    private void SetAlpha(float newAlpha)
    {
        for (int i = 0; i < _widgets.Length; i++)
        {
            _widgets[i].alpha = newAlpha;
        }
    }

    public void Hide()
    {
        Action onFinish = OnHideComplete;

        MyTween.ValueTo(this, 1, 0, 0.5f, delegate(float newAlpha)
        {
            SetAlpha(newAlpha);
        }, 0, MyTween.Ease.linear, onFinish, MyTween.Loop.none, 0, true);
    }

    private void OnHideComplete()
    {
        SoundManager.Play(SoundEvent.Go);

        NotificationCenter.Post(NotificationType.EncouragePlayer, "encouragementText.go");
        if (TilePuzzleController.Instance.CurrentStateID == TilePuzzleStateID.Idle)
        {
            NotificationCenter.Post(NotificationType.PlayerStartedPlaying);
        }
        else
        {
			// starts the countdown after the play field transition so it's not perceived while the transition happens
			TilePuzzleController.Instance.StartCoroutine(WaitForIdleBeforeSendingPlayerStartedPlayingNotification());
        }
		
        // Reset runs at once, before any deferred start notification is posted.
        Reset();
    }

	// starts the countdown after the play field transition so it's not perceived while the transition happens
	private IEnumerator WaitForIdleBeforeSendingPlayerStartedPlayingNotification()
	{
		// Polled once per frame on the controller's coroutine runner.
		while (TilePuzzleController.Instance.CurrentStateID != TilePuzzleStateID.Idle)
		{
			yield return null;
		}
		
		NotificationCenter.Post(NotificationType.PlayerStartedPlaying);
	}
	
    private void OnGameOver(Notification note)
    {
        Reset();
    }

    private void OnMultiplayerCancelledConnect(Notification note)
    {
        Reset();
    }

    private void Reset()
    {
        // Puts the reminder back under the parent captured in Awake.
        transform.parent = _originalParent;
        title.cachedTransform.localPosition = _originalTitlePos;
        SetAlpha(1f);
    }
}
