using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the texts the game posts for the player over the board: a pooled label for each
/// EncouragePlayer (a localization key or a text), one that comes in from the left of the screen
/// for EncouragePlayerFromLeftOfScreen, and a score where it was made for CreateGameTextNotification
/// (a move's total where it scored more than once for CreateLastMoveTotalScoreNotification).
/// Each label animates, then returns to its pool by itself (EncouragementAnimation).
/// </summary>
public class GameTextSpawner : MonoBehaviour
{
	public PoolObject encouragementPrefab;
	public PoolObject encouragementFromLeftPrefab;
	public PoolObject scorePrefab;

	private Pool _encouragementPool;
	private Pool _encouragementFromLeftPool;
	private Pool _scorePool;
	private List<Transform> _scoreAnchors = new List<Transform>();

	void Awake()
	{
		_encouragementPool = Pool.Get(encouragementPrefab, 2);
		_encouragementFromLeftPool = Pool.Get(encouragementFromLeftPrefab, 1);
		_scorePool = Pool.Get(scorePrefab, 10);

		NotificationCenter.AddListener(OnEncouragePlayer, NotificationType.EncouragePlayer);
		NotificationCenter.AddListener(OnEncouragePlayerFromLeftOfScreen, NotificationType.EncouragePlayerFromLeftOfScreen);
		NotificationCenter.AddListener(OnCreateGameTextNotification, NotificationType.CreateGameTextNotification);
		NotificationCenter.AddListener(OnCreateGameTextNotification, NotificationType.CreateLastMoveTotalScoreNotification);
	}

	void OnDestroy()
	{
		// NotificationCenter may already be removed when quitting.
		if (App.isQuitting)
		{
			return;
		}

		NotificationCenter.RemoveListener(OnEncouragePlayer, NotificationType.EncouragePlayer);
		NotificationCenter.RemoveListener(OnEncouragePlayerFromLeftOfScreen, NotificationType.EncouragePlayerFromLeftOfScreen);
		NotificationCenter.RemoveListener(OnCreateGameTextNotification, NotificationType.CreateGameTextNotification);
		NotificationCenter.RemoveListener(OnCreateGameTextNotification, NotificationType.CreateLastMoveTotalScoreNotification);
	}

	void OnEncouragePlayer(Notification note)
	{
		Spawn(_encouragementPool, Localization.Get((string)note.data), transform);
	}

	void OnEncouragePlayerFromLeftOfScreen(Notification note)
	{
		Spawn(_encouragementFromLeftPool, Localization.Get((string)note.data), transform);
	}

	/// <summary>
	/// A label animates in its parent's space, so each score gets an anchor at its position. An
	/// anchor is free again once its label has gone back to its pool.
	/// </summary>
	void OnCreateGameTextNotification(Notification note)
	{
		GameTextNotificationInfo info = (GameTextNotificationInfo)note.data;
		Transform anchor = _scoreAnchors.Find(a => a.childCount == 0);
		if (anchor == null)
		{
			anchor = new GameObject("ScoreAnchor").transform;
			anchor.parent = transform;
			_scoreAnchors.Add(anchor);
		}
		anchor.position = info.position;
		Spawn(_scorePool, info.text, anchor);
	}

	void Spawn(Pool pool, string text, Transform parent)
	{
		pool.Spawn(p =>
		{
			// The label has started its animation from its own local placement, kept here.
			p.transform.SetParent(parent, false);
			p.GetComponent<UILabel>().text = text;
		});
	}
}
