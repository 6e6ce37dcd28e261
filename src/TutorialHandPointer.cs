/*
 * Animates a hand sprite that demonstrates tutorial actions. It listens for tutorial and game
 * notifications, moves the hand on screen for each step once the speech bubble has finished, and
 * hides it when the player acts or the game ends. A new step sets a waiting flag, and the
 * speech-bubble notification clears it. A coroutine polls that flag, then calls
 * ContinueShowNextTutorialStep, which orients the hand and starts a looping swipe or letter-tap
 * demo or a pointing tween. _previousStep holds the last shown step and is reused for replays,
 * exit sides and the top-entry offset. A separate hint path builds a one-tile swipe from hint
 * data.
 */
using UnityEngine;
using System.Collections;

public class TutorialHandPointer : MonoBehaviour {
	/// <summary>
	/// Delay in seconds between the hand reaching the start tile and the swipe tween starting.
	/// </summary>
	public const float SWIPE_DELAY = 0.15f;

	/// <summary>
	/// Idle seconds added to the end of each swipe or letter-tap loop before it repeats.
	/// </summary>
	private const float PAUSE_FOR_LOOPING = 3f;

	/// <summary>
	/// Offset added to the local pointing destination in PointTo when the previous step's hand
	/// enters from top-left or top-right.
	/// </summary>
	public Vector3 POINT_OFFSET_WHEN_FROM_TOP;

	/// <summary>
	/// Set by ContinueShowNextTutorialStep and null until the first step is shown, so
	/// OnShowNextTutorialStep treats null as "first step".
	/// </summary>
	private TutorialStep _previousStep;

	private UISprite _hand;
	/// <summary>
	/// Target of the last ShowHand call, so that a call with the same value does not restart the
	/// fade.
	/// </summary>
	private bool _isHandShowing;

	private GridVector _pointingToGridCoord;

	/// <summary>
	/// Set for every incoming step and cleared only by OnFinishedSpeechBubbleTextAnimation;
	/// WaitForSpeechBubbleToFinishCoroutine polls it each frame.
	/// </summary>
	private bool _isWaitingForSpeechBubbleToFinishAnimation = false;

	void Awake () {
		_hand = GetComponentInChildren<UISprite>();
		// Listeners are added here, not in OnEnable, so they stay registered after this
		// deactivation; OnShowNextTutorialStep reactivates the object.
		gameObject.SetActive(false);
		
		NotificationCenter.AddListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		NotificationCenter.AddListener(OnTutorialStopped, NotificationType.FinishedTutorial);
		NotificationCenter.AddListener(OnTutorialStopped, NotificationType.TutorialWaitingForNotification);
		// Both a tile swap and a pre-matched word count as the player doing the demonstrated
		// action, which hides the hand.
		NotificationCenter.AddListener(OnActionComplete, NotificationType.SuccessfulTileSwap);
		NotificationCenter.AddListener(OnActionComplete, NotificationType.PreWordMatched);
		NotificationCenter.AddListener(OnLetterSelected, NotificationType.LetterSelected);
		NotificationCenter.AddListener(OnIncorrectWordInTutorial, NotificationType.IncorrectWordInTutorial);
		NotificationCenter.AddListener(OnObjectivesMet, NotificationType.ObjectivesMet);
		NotificationCenter.AddListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.AddListener(OnFinishedSpeechBubbleTextAnimation, NotificationType.FinishedSpeechBubbleTextAnimation);
		NotificationCenter.AddListener(OnShowMoreObviousHint, NotificationType.ShowMoreObviousHint);
	}

	void OnDestroy () {
		if (App.isQuitting) return;
		NotificationCenter.RemoveListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
		NotificationCenter.RemoveListener(OnTutorialStopped, NotificationType.FinishedTutorial);
		NotificationCenter.RemoveListener(OnTutorialStopped, NotificationType.TutorialWaitingForNotification);
		NotificationCenter.RemoveListener(OnActionComplete, NotificationType.SuccessfulTileSwap);
		NotificationCenter.RemoveListener(OnActionComplete, NotificationType.PreWordMatched);
		NotificationCenter.RemoveListener(OnLetterSelected, NotificationType.LetterSelected);
		NotificationCenter.RemoveListener(OnIncorrectWordInTutorial, NotificationType.IncorrectWordInTutorial);
		NotificationCenter.RemoveListener(OnObjectivesMet, NotificationType.ObjectivesMet);
		NotificationCenter.RemoveListener(OnGameLost, NotificationType.GameLost);
		NotificationCenter.RemoveListener(OnFinishedSpeechBubbleTextAnimation, NotificationType.FinishedSpeechBubbleTextAnimation);
		NotificationCenter.RemoveListener(OnShowMoreObviousHint, NotificationType.ShowMoreObviousHint);
	}

	private void OnDisable () {
		if (App.isQuitting) return;
		gameObject.SetActive(false);
		NotificationCenter.RemoveListener(OnSuccessfulTileSwap, NotificationType.SuccessfulTileSwap);
		// Clearing the flag lets a later hint register the tile-swap listener again.
		_hasRegisteredOnSuccessfulTileSwap = false;
	}

	private void OnFinishedSpeechBubbleTextAnimation (Notification note) {
		_isWaitingForSpeechBubbleToFinishAnimation = false;
	}

	private void OnShowNextTutorialStep (Notification note) {
		// This is set even for message-only steps that are ignored below, so the next wait still
		// needs a fresh bubble-finished notification.
		_isWaitingForSpeechBubbleToFinishAnimation = true;
		
		TutorialStep step = (TutorialStep)note.data;
		
		// First path: the hand is hidden or no step has been shown. Second path: it slides the
		// visible hand off toward the previous step's side and then waits.
		if (gameObject.activeSelf == false || _previousStep == null) {
			if (step.actionType == TutorialStep.ActionType.MessageOnly) {
				return;
			}

			gameObject.SetActive(true);
			// Parks the hand far away until the wait coroutine places it at its start position.
			transform.localPosition = new Vector3(99999, 99999);
			
			StartCoroutine(WaitForSpeechBubbleToFinishCoroutine(step));
		} else {
			// Stops the looping demo so it cannot tween the hand back while it exits.
			StopAllCoroutines ();
			System.Action animDone = () => {

				StartCoroutine(WaitForSpeechBubbleToFinishCoroutine(step));

			};

			MyTween.MoveTo (this, GetOffScreenPosForStep (_previousStep.handPosition), 0.25f, 0, MyTween.CoordinateSystem.Global, MyTween.Ease.easeOutCubic, animDone);
		}
	}

	private IEnumerator WaitForSpeechBubbleToFinishCoroutine (TutorialStep step) {
		while (_isWaitingForSpeechBubbleToFinishAnimation) {
			yield return null;
		}
		// An extra 0.5 s after the bubble finishes, before the hand appears.
		yield return new WaitForSeconds(0.5f);
		ContinueShowNextTutorialStep(step);
	}

	private void ContinueShowNextTutorialStep (TutorialStep step) {
		// Recorded before the message-only check so OnIncorrectWordInTutorial and the exit slide
		// always use the latest step.
		_previousStep = step;

		if (step.actionType == TutorialStep.ActionType.MessageOnly) {
			return;
		}

		ShowHand(true);

		// This also moves the hand to its off-screen start, so each demo enters from the step's
		// side.
		AdjustHandScaleAndOrientation(step.handPosition);
				
		if (step.actionType == TutorialStep.ActionType.Swipe) {
			PuzzleGrid puzzleGrid = TilePuzzleController.Instance.puzzleGrid;

			Vector3 fromPos = puzzleGrid.GetTilePlaceHolder(step.swipeFrom).transform.position;
			Vector3 toPos = puzzleGrid.GetTilePlaceHolder(step.swipeTo).transform.position;

			StartCoroutine(ShowSwipeActionCoroutine(fromPos, toPos, step.handPosition));

		} else if (step.actionType == TutorialStep.ActionType.SelectLetters) {
			StartCoroutine(ShowSelectLettersCoroutine(step.highlightTiles));

		} else if (step.actionType == TutorialStep.ActionType.PointToGameObject) {
			PointTo(step.toBePointed,step.toBePointedOffset, step.toBePointedAnimDuration, step.toBePointedAnimEase);
		}
		else if (step.actionType == TutorialStep.ActionType.PointToCoordinate) {
			// PointToCoordinate reuses swipeFrom as the grid coordinate to point at.
			Transform toBePointed = TilePuzzleController.Instance.puzzleGrid.GetPlaceHolder(step.swipeFrom).transform;
			PointTo(toBePointed,step.toBePointedOffset, step.toBePointedAnimDuration, step.toBePointedAnimEase);
		}
	}

	private void OnTutorialStopped (Notification note) {
		// With this flag set, the hand object stays active after the tutorial stops. Otherwise
		// deactivating it runs OnDisable, which also drops the hint listener.
		if (LeanplumWrapper.Instance.ShowMoreObviousHintsInLevel1) {
			return;
		}
		gameObject.SetActive(false);
	}

	private void OnActionComplete (Notification note) {
		StopHand();
	}

	private void OnLetterSelected (Notification note) {
		StopHand();
	}

	private void OnIncorrectWordInTutorial (Notification note) {
		ShowHand(true);
		// Replays the last shown step from its start position.
		ContinueShowNextTutorialStep(_previousStep);
	}

	private void OnObjectivesMet (Notification note) {
		StopHand();
	}

	private void OnGameLost (Notification note) {
		StopHand();
	}

	/// <summary>
	/// Stops this component's coroutines, which ends any looping demo, and fades the hand out. The
	/// GameObject itself stays active.
	/// </summary>
	public void StopHand () {
		StopAllCoroutines();
		ShowHand(false);
	}

	private bool IsTileSameColor (int x, int y, PuzzleGrid grid, TileColor tileColor) {
		TilePlaceHolder ph = grid.GetTilePlaceHolder(x, y);
		// False when the placeholder is null or holds no tile.
		bool isTileSameColor = ph != null && ph.tile != null && ph.tile.tileColor == tileColor;
		return isTileSameColor;
	}

	private void ShowHand (bool isShowing) {
		// Hiding never deactivates the object; it only fades alpha to 0. Showing activates the
		// object first so the fade is visible.
		if (_isHandShowing != isShowing) {
			_isHandShowing = isShowing;
			
			if (isShowing) {
				gameObject.SetActive(true);
			}

			// Clears coroutines on the sprite before starting the 0.2 s fade to 1 or 0.
			_hand.StopAllCoroutines();
			_hand.FadeTo(isShowing ? 1 : 0, 0.2f);
		}
	}

	// action type swipe coroutine
	private IEnumerator ShowSwipeActionCoroutine (Vector3 fromPos, Vector3 toPos, TutorialStep.HandPosition handPosition) {

		// positioning epochs
		float startLoopDelay = 0.25f;
		float introTime  = 0.5f;
		float introScaleTime = 0.5f;
		float swipeAnimationTime = 0.5f;
		float outroTime = 0.25f;
		float outroScaleTime = 0.5f;
		float outroDelayTime = 0.75f;

		// Each loop starts at double scale, shrinks to the original while moving in, and grows
		// back on exit. The doubled copy keeps any mirroring; for example, (-1,1,1) becomes
		// (-2,2,2).
		Vector3 originalFingerScale = transform.localScale;		
		transform.localScale *= 2f;
		Vector3 nearScreenFingerScale = transform.localScale;

		// Runs until StopAllCoroutines. Each pass starts chained tweens, then waits a fixed time
		// instead of waiting on them.
		while (true) {

			yield return new WaitForSeconds(startLoopDelay);

			MyTween.ScaleTo(this, originalFingerScale, introScaleTime);

			// Runs when the hand reaches fromPos. It announces the swipe, plays the sound, swipes
			// after SWIPE_DELAY, and then schedules the exit scale and move after outroDelayTime.
			System.Action animDone = () => {
				NotificationCenter.Post (NotificationType.TutorialHandSwiping);
				SoundManager.Play (SoundEvent.TutorialHandSwipe);
				MyTween.MoveTo (this, toPos, swipeAnimationTime, SWIPE_DELAY, MyTween.CoordinateSystem.Global, MyTween.Ease.easeInOutSine, () => {

					Vector3 offScreenPos = GetOffScreenPosForStep (handPosition);

					MyTween.ScaleTo (this, nearScreenFingerScale, outroScaleTime, outroDelayTime);
					// Local space, because GetOffScreenPosForStep returns positions relative to
					// the parent.
					MyTween.MoveTo (this, offScreenPos, outroTime, outroDelayTime, MyTween.CoordinateSystem.Local, MyTween.Ease.easeInOutSine);

				});
			};
			// The wait that follows is 0.5+0.5+0.25+0.75+3 = 5 s; with the 0.25 s start delay, one
			// loop lasts 5.25 s. The tweens end at about 2.4 s, so the hand rests off screen for
			// the rest.
			MyTween.MoveTo (this, fromPos, introTime, 0f, MyTween.CoordinateSystem.Global, MyTween.Ease.easeOutCubic, animDone);

			// loop delay time
            yield return new WaitForSeconds(introTime + swipeAnimationTime + outroTime + outroDelayTime + PAUSE_FOR_LOOPING);
		}
	}

	// action type select letters coroutine
	private IEnumerator ShowSelectLettersCoroutine (GridVector[] coordinates) {

		// Each coordinate is visited in order. The hand moves there in 0.25 s, shrinks from 1.15
		// to 1 after 0.1 s, then fakes selecting that tile, at 0.5 s per letter. Three letters
		// take 1.5 s plus 3.5 s for exit and pause. These scales are positive, replacing any
		// mirrored x scale set for right-side entries.
		PuzzleGrid puzzleGrid = TilePuzzleController.Instance.puzzleGrid;
		Vector3 nearScreenFingerScale = Vector3.one * 2;
		Vector3 neutralScale = Vector3.one * 1.15f;
		Vector3 pressedScale = Vector3.one;
		transform.localScale = nearScreenFingerScale;
		float outroTime = 0.5f;

		while (true) {
			
			foreach (GridVector coordinate in coordinates) {

				// Captured per iteration, so each callback fakes selection on its own tile.
				TilePlaceHolder placeHolder = puzzleGrid.GetTilePlaceHolder(coordinate);
				Vector3 pos = placeHolder.transform.position;

				MyTween.ScaleTo(this, neutralScale, 0.25f);
				
				System.Action animDone = () => {
					MyTween.ScaleTo(this, pressedScale, 0.05f, 0.1f, MyTween.Ease.linear, () => {
						placeHolder.tile.FakeSelectedLetterForTutorial();
					});
				};

				MyTween.MoveTo(this, pos, 0.25f, 0f, MyTween.CoordinateSystem.Global, MyTween.Ease.easeOutCubic, animDone);

				yield return new WaitForSeconds(0.5f);
			}

			// The exit side comes from the step recorded when this demo began.
			MyTween.MoveTo(this, GetOffScreenPosForStep (_previousStep.handPosition), outroTime, 0, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic);
			yield return new WaitForSeconds(outroTime + PAUSE_FOR_LOOPING);
		}
	}

	private Vector3 GetOffScreenPosForStep (TutorialStep.HandPosition handPosition) {
		// Result is a local x half the screen width plus 200 beyond the edge, with y 0. For
		// Screen.width 1080 it gives -740 or 740; integer division rounds odd widths down. Top
		// variants return the same points as the bottom ones.
		const int buffer = 200;
		switch (handPosition) {
		case TutorialStep.HandPosition.FromBottomLeft:
			return new Vector3(-Screen.width / 2 - buffer, 0, 0);
			
		case TutorialStep.HandPosition.FromBottomRight:
			return new Vector3(Screen.width / 2 + buffer, 0, 0);
			
		case TutorialStep.HandPosition.FromTopLeft:
			return new Vector3(-Screen.width / 2 - buffer, 0, 0);

		case TutorialStep.HandPosition.FromTopRight:
			return new Vector3(Screen.width / 2 + buffer, 0, 0);
			
		default:
			return Vector3.zero;
		}
	}

	public void AdjustHandScaleAndOrientation (TutorialStep.HandPosition handPosition) {
		// Moves the hand to its start point as well as orienting it.
		transform.localPosition = GetOffScreenPosForStep(handPosition);
		
		switch (handPosition) {
		case TutorialStep.HandPosition.FromBottomLeft:
			transform.localScale = new Vector3(1, 1, 1);
			transform.localRotation = Quaternion.identity;
			break;
			
		case TutorialStep.HandPosition.FromBottomRight:
			// Negative x scale mirrors the hand for right-side entries.
			transform.localScale = new Vector3(-1, 1, 1);
			transform.localRotation = Quaternion.identity;
			break;
			
		case TutorialStep.HandPosition.FromTopLeft:
			transform.localScale = new Vector3(1, 1, 1);
			// Top entries are rotated about z: -74 degrees from the left, 40 from the right. The
			// default case leaves rotation unchanged.
			transform.localRotation = Quaternion.Euler(0, 0, -74);
			break;
			
		case TutorialStep.HandPosition.FromTopRight:
			transform.localScale = new Vector3(-1, 1, 1);
			transform.localRotation = Quaternion.Euler(0, 0, 40);
			break;

		default:
			transform.localScale = Vector3.one;
			break;
		}
	}

	/// <summary>
	/// Keeps OnSuccessfulTileSwap from being added twice when several hints arrive before a swap.
	/// </summary>
	private bool _hasRegisteredOnSuccessfulTileSwap;
	private void OnShowMoreObviousHint (Notification note) {
		ShowHand(true);

		TileMatcher.TileHintInfo hintInfo = (TileMatcher.TileHintInfo)note.data;

		PuzzleGrid puzzleGrid = TilePuzzleController.Instance.puzzleGrid;
		Vector3 swipeFrom = hintInfo.holder.transform.position;
		// Target is the hinted tile's neighbour in the hint direction; Down decrements y.
		GridVector swipeTo = new GridVector(hintInfo.holder.gridCoord.x, hintInfo.holder.gridCoord.y);
		switch (hintInfo.direction) {
		case TileMatcher.HintDirection.Left: swipeTo.x--; break;
		case TileMatcher.HintDirection.Right: swipeTo.x++; break;
		case TileMatcher.HintDirection.Down: swipeTo.y--; break;
		case TileMatcher.HintDirection.Up: swipeTo.y++; break;
		}

		TutorialStep.HandPosition handPosition;
		// Entry side is chosen by target column. Swiping Right from (3,2) gives (4,2), so the hand
		// comes from the bottom right.
		if (swipeTo.x < 4) {
			handPosition = TutorialStep.HandPosition.FromBottomLeft;
		}
		else {
			handPosition = TutorialStep.HandPosition.FromBottomRight;
		}
		// Stops any running demo before repositioning, so the old loop cannot tween the hand
		// afterwards.
		StopAllCoroutines ();
        AdjustHandScaleAndOrientation (handPosition);
        
		Vector3 fromPos = swipeFrom;
		Vector3 toPos = puzzleGrid.GetTilePlaceHolder(swipeTo).transform.position;
        StartCoroutine(ShowSwipeActionCoroutine(fromPos, toPos, handPosition));

		if (_hasRegisteredOnSuccessfulTileSwap == false) {
			_hasRegisteredOnSuccessfulTileSwap = true;
			NotificationCenter.AddListener(OnSuccessfulTileSwap, NotificationType.SuccessfulTileSwap);
		}
	}
	
	private void OnSuccessfulTileSwap (Notification note) {
		// Ends the hint demo on the first swap and unregisters itself; OnActionComplete also hides
		// the hand for the same notification.
		StopHand();
		_hasRegisteredOnSuccessfulTileSwap = false;

		NotificationCenter.RemoveListener(OnSuccessfulTileSwap, NotificationType.SuccessfulTileSwap);
	}
    
	public void PointTo(Transform toBePointed, Vector3 offset, float toBePointedAnimDuration, MyTween.Ease toBePointedEase) {
		ShowHand(true);
		SoundManager.Play (SoundEvent.FingerPointing);
		Vector3 localPosition = transform.localPosition;
		// Converts the target's world position into this transform's local space by assigning the
		// world position, reading localPosition, then restoring it. Z is zeroed.
		transform.position = toBePointed.position;
		Vector3 destination = transform.localPosition;
		destination.z = 0;
		transform.localPosition = localPosition;

		if (_previousStep != null) {
			if (_previousStep.handPosition == TutorialStep.HandPosition.FromTopLeft || _previousStep.handPosition == TutorialStep.HandPosition.FromTopRight) {
				destination += POINT_OFFSET_WHEN_FROM_TOP;
			}
		}
		// After a 0.5 s ease-in, the hand ping-pongs between destination and destination + offset
		// with the given duration and ease.
		System.Action animDone = () => {
			MyTween.MoveTo(this, destination + offset, toBePointedAnimDuration,0,MyTween.CoordinateSystem.Local,toBePointedEase,null,MyTween.Loop.pingPong);
		};
		MyTween.MoveTo (this, destination, 0.5f, 0f, MyTween.CoordinateSystem.Local, MyTween.Ease.easeOutCubic, animDone);
		
	}
}
