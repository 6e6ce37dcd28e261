/*
 * Shows an endless-mode panel comparing the Phoenix word score with the player's word score for
 * the round. Awake registers two notification listeners and hides the object. A show notification
 * clears and resets the labels, then slides the panel in from offscreen. A compare notification
 * carrying true starts a coroutine that reveals both scores, shows the localized result and pulses
 * the winner's letters. It then fades the panel out and advances the round. While the panel is
 * active, a click raises the time scale to 3, and disabling the panel brings it back to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class EndlessModeScoreCompareDialog : MonoBehaviour
{
	public UILabel resultLabel;

	public UILabel phoenixWordScoreLabel;

	public UILabel playerWordScoreLabel;

	public Transform phoenixLettersAnchor;

	public Transform playersLettersAnchor;

	private UIPanel panel;

	/// <summary>
	/// Start position for the slide-in: ShowPanel puts the panel at x = -2000 and tweens x to 0.
	/// </summary>
	private UnityEngine.Vector3 offscreenPos = new UnityEngine.Vector3(-2000f, 0f, 0f);

	private void Awake()
	{
		this.panel = base.GetComponent<UIPanel>();
		NotificationCenter.AddListener(new NotificationCenter.OnNotificationDelegate(this.OnShowEndlessModeComparePanel), NotificationType.ShowEndlessModeComparePanel);
		NotificationCenter.AddListener(new NotificationCenter.OnNotificationDelegate(this.OnCompareWordScoresForEndlessModeRound), NotificationType.CompareWordScoresForEndlessModeRound);
		// Stays hidden until the show notification arrives; the listeners stay registered while
		// inactive because they are only removed in OnDestroy.
		this.gameObject.SetActive(false);
		return;
	}

	private void OnDestroy()
	{
		NotificationCenter.RemoveListener(new NotificationCenter.OnNotificationDelegate(this.OnShowEndlessModeComparePanel), NotificationType.ShowEndlessModeComparePanel);
		NotificationCenter.RemoveListener(new NotificationCenter.OnNotificationDelegate(this.OnCompareWordScoresForEndlessModeRound), NotificationType.CompareWordScoresForEndlessModeRound);
		return;
	}

	private void OnDisable()
	{
		// Undoes the 3x speed-up from Update once the panel closes, so the game does not keep
		// running fast; values at or below 1 are left alone.
		if (UnityEngine.Time.timeScale > 1f)
		{
			UnityEngine.Time.timeScale = 1f;
		}
		return;
	}

	private void Update()
	{
		// Any left click or tap while the panel is active triples Time.timeScale, which also
		// shortens the coroutine's WaitForSeconds delays.
		if (UnityEngine.Input.GetMouseButtonDown(0))
		{
			UnityEngine.Time.timeScale = 3f;
		}
		return;
	}

	private void OnShowEndlessModeComparePanel(Notification note)
	{
		// Both score labels are blanked and set back to scale 1, since the winner label may still
		// carry the scale from last round's ping-pong pulse.
		UILabel uILabel = this.phoenixWordScoreLabel;
		string empty = string.Empty;
		this.playerWordScoreLabel.text = empty;
		uILabel.text = empty;
		UnityEngine.Transform transforms = this.phoenixWordScoreLabel.transform;
		UnityEngine.Vector3 vector3 = UnityEngine.Vector3.one;
		this.playerWordScoreLabel.transform.localScale = vector3;
		transforms.localScale = vector3;
		this.ShowPanel();
		return;
	}

	private void ShowPanel()
	{
		this.panel.alpha = 1f;
		this.gameObject.SetActive(true);
		UnityEngine.Transform transforms = this.playersLettersAnchor;
		UnityEngine.Vector3 vector3 = UnityEngine.Vector3.one;
		this.phoenixLettersAnchor.localScale = vector3;
		transforms.localScale = vector3;
		base.transform.localPosition = this.offscreenPos;
		this.resultLabel.text = string.Empty;
		// Slides the panel from x = -2000 to 0 in local space over 0.5 seconds.
		MyTween.MoveXTo(this, 0f, 0.5f, 0f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, null, MyTween.Loop.none, 2147483647, false);
		return;
	}

	private void OnCompareWordScoresForEndlessModeRound(Notification note)
	{
		// The data must be a bool, because the cast throws on anything else; false shows no
		// animation.
		if ((bool)note.data)
		{
			base.StartCoroutine(this.AnimateCoroutine());
		}
		return;
	}

	private IEnumerator AnimateCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		this.FadeInLabel(this.phoenixWordScoreLabel);
		int phoenixWordScore = EndlessModeManager.Instance.PhoenixWordScore;
		this.phoenixWordScoreLabel.text = phoenixWordScore.ToString();
		yield return new WaitForSeconds(0.5f);
		this.FadeInLabel(this.playerWordScoreLabel);
		int playerWordScore = EndlessModeManager.Instance.PlayerWordScore;
		this.playerWordScoreLabel.text = playerWordScore.ToString();
		yield return new WaitForSeconds(0.5f);
		Transform anchorToAnimate = null;
		UILabel scorePointsToAnimate = null;
		string resultTextKey;
		// Example: player 12 against Phoenix 9 is a win, so the player's letters and score pulse,
		// and the round ends with NextRound(true). A tie picks no anchor, so nothing pulses.
		if (playerWordScore > phoenixWordScore)
		{
			resultTextKey = "endlessMode.turnResult.win";
			SoundManager.Play(SoundEvent.WordMatched, 0f, null);
			anchorToAnimate = this.playersLettersAnchor;
			scorePointsToAnimate = this.playerWordScoreLabel;
		}
		else if (playerWordScore < phoenixWordScore)
		{
			resultTextKey = "endlessMode.turnResult.lose";
			SoundManager.Play(SoundEvent.WordNotMatched, 0f, null);
			anchorToAnimate = this.phoenixLettersAnchor;
			scorePointsToAnimate = this.phoenixWordScoreLabel;
		}
		else
		{
			resultTextKey = "endlessMode.turnResult.tie";
			SoundManager.Play(SoundEvent.WordNotMatched, 0f, null);
		}
		this.resultLabel.text = Localization.Get(resultTextKey);
		if (anchorToAnimate != null)
		{
			// Grows the winning score label to 1.25x and back again in a ping-pong over 0.25
			// seconds.
			MyTween.ScaleTo(scorePointsToAnimate, scorePointsToAnimate.transform.localScale * 1.25f, 0.25f, 0f, MyTween.Ease.easeInOutSine, null, MyTween.Loop.pingPong, 2147483647, false);
			this.AnimateLetters(anchorToAnimate);
		}
		yield return new WaitForSeconds(1.5f);
		// Runs when the fade ends: it posts the letter-tile despawn notification and deactivates
		// the panel, which makes OnDisable reset the time scale.
		System.Action onFadedOut = () => {
			NotificationCenter.Post(NotificationType.DespawnLetterTileInProgress);
			this.gameObject.SetActive(false);
		};
		MyTween.ValueTo(this, this.panel.alpha, 0f, 0.5f, new System.Action<float>((float f) => {
			this.panel.alpha = f;
		}), 0f, MyTween.Ease.linear, onFadedOut, MyTween.Loop.none, 0, false);
		// NextRound is called 0.25 seconds into the 0.5-second fade, so the next round starts
		// before the panel has fully gone.
		yield return new WaitForSeconds(0.25f);
		if (playerWordScore == phoenixWordScore)
		{
			EndlessModeManager.Instance.NextRound(false);
		}
		else if (playerWordScore > phoenixWordScore)
		{
			InGameCharacterController.Instance.EndlessModeCharactersWorshipPlayer();
			EndlessModeManager.Instance.NextRound(true);
		}
		else
		{
			// Only a loss costs a life before the round moves on.
			EndlessModeManager.Instance.LivesLeft--;
			EndlessModeManager.Instance.NextRound(false);
		}
	}

	private void FadeInLabel(UILabel label)
	{
		// The label pops in: its alpha goes from 0 to 1 while its scale shrinks from 2.5 to 1,
		// both over 0.25 seconds.
		label.alpha = 0f;
		label.FadeTo(1f, 0.25f, 0f, null, MyTween.Loop.none, 0, false);
		label.transform.localScale = UnityEngine.Vector3.one * 2.5f;
		MyTween.ScaleTo(label, UnityEngine.Vector3.one, 0.25f, 0f, MyTween.Ease.easeOutCubic, null, MyTween.Loop.none, 2147483647, false);
		return;
	}

	private void AnimateLetters(Transform anchor)
	{
		// 15 is only the starting capacity; the list grows if the anchor has more children.
		List<Transform> transforms = new List<UnityEngine.Transform>(15);
		for (int i = 0; i < anchor.childCount; i++)
		{
			transforms.Add(anchor.GetChild(i));
		}
		// The comparer returns b.x - a.x truncated to int, so it sorts by descending x. Tiles less
		// than one unit apart compare as equal.
		transforms.Sort(new EndlessModeScoreCompareDialog.LetterPositionComparer());
		for (int j = 0; j < transforms.Count; j++)
		{
			// Each child must carry a LetterTileInProgress, or component is null and the next line
			// throws.
			LetterTileInProgress component = transforms[j].GetComponent<LetterTileInProgress>();
			// Each tile's delay is its sorted index times 0.05 s. For tiles at x = -50, 0 and 50,
			// the tile at 50 starts at 0 s, so the wave runs from right to left.
			MyTween.ScaleTo(component, component.transform.localScale * 1.25f, 0.25f, (float)j * 0.05f, MyTween.Ease.easeInOutSine, null, MyTween.Loop.pingPong, 2147483647, false);
		}
		return;
	}

	public class LetterPositionComparer : IComparer<Transform>
	{
		public int Compare(Transform a, Transform b)
		{
			return (int)(b.localPosition.x - a.localPosition.x);
		}
	}
}
