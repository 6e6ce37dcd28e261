/*
 * Serializable settings for one tutorial step: what to highlight and point at, which action or
 * notification ends the step, where the speech bubble goes, and which messages to send at start
 * and finish. IsTileInHighlightedTiles filters tiles against the highlight list.
 * GetStepAccordingToLanguage swaps in a per-language override merged with this step's settings.
 */
using System;

using UnityEngine;

[Serializable] public class TutorialStep {

	public string textKey;
    public string forLanguage;
	public GridVector[] highlightTiles;
	public TutorialStep.ActionType actionType;

	public string exactWord;
	public GridVector swipeFrom;
	public GridVector swipeTo;
	public Transform toBePointed;
    public Vector2 toBePointedOffset;
    public float toBePointedAnimDuration = 0.5f;
    public MyTween.Ease toBePointedAnimEase = MyTween.Ease.easeOutCubic;

    public HandPosition handPosition;
	
	public float delay = 1;

	public bool alsoWaitForNotification;
	public NotificationType waitOnNotification;

	public bool enableContinueButton;

    public bool speechBubbleOnTheLeft;
    public Vector3 speechBubbleOffset;

    public GameObject OnStartTarget;
    public string OnStartMessage;
    public string OnStartParam;

    public GameObject OnFinishTarget;
    public string OnFinishMessage;
    public string OnFinishParam;

    public bool doNotShowOkButton;

    /// <summary>
    /// Per-language variants, matched by forLanguage; they are consulted only when the language is
    /// not English.
    /// </summary>
    public TutorialStep[] languageOverrides;

    public enum ActionType {
		Swipe,
		SelectLetters,
		PointToGameObject,
		MessageOnly,
		WaitForNotification,
        PointToCoordinate
	}
	
	public enum HandPosition {
		FromBottomLeft,
		FromBottomRight,
		FromTopLeft,
		FromTopRight
	}

	public bool IsTileInHighlightedTiles (Tile tile)
	{
		// A null or empty list means no restriction, so every tile counts as highlighted.
		if (highlightTiles != null && highlightTiles.Length > 0) {
			for (int i = 0; i < highlightTiles.Length; i++) {
				GridVector gv = highlightTiles[i];
				if (gv == tile.GridCoord)
					return true;
			}
			return false;
		} else {
			return true;
		}
	}

    /// <summary>
    /// Returns the first override whose forLanguage equals the current language, after writing this
    /// step's values into it. The override object itself is changed and returned, so repeated calls
    /// rewrite it the same way. Without a match, or in English, it returns this step.
    /// </summary>
    public TutorialStep GetStepAccordingToLanguage()
    {
        if (Localization.language != "English" && languageOverrides != null)
        {
            for (int i = 0; i < languageOverrides.Length; i++)
            {
                TutorialStep step = languageOverrides[i];
                if (step.forLanguage == Localization.language)
                {
                    // These fields always come from the base step, so an override cannot change
                    // the action, text key or highlights.
                    step.actionType = actionType;
                    step.textKey = textKey;
                    step.highlightTiles = highlightTiles;

                    // Swipe ends, pointer offset, hand position, bubble offset and message params
                    // are inherited only when left at zero or empty, so an override cannot choose
                    // (0,0) for these.
                    if (step.swipeFrom.x == 0 && step.swipeFrom.y == 0)
                    {
                        step.swipeFrom = swipeFrom;
                    }

                    if (step.swipeTo.x == 0 && step.swipeTo.y == 0)
                    {
                        step.swipeTo = swipeTo;
                    }

                    step.toBePointed = toBePointed;

                    if (step.toBePointedOffset.x == 0 && step.toBePointedOffset.y == 0)
                    {
                        step.toBePointedOffset = toBePointedOffset;
                    }

                    step.toBePointedAnimDuration = toBePointedAnimDuration;
                    step.toBePointedAnimEase = toBePointedAnimEase;

                    // FromBottomLeft is 0, so an override set to it inherits the base value: a
                    // base FromTopRight stays FromTopRight.
                    if (step.handPosition == 0)
                    {
                        step.handPosition = handPosition;
                    }

                    step.alsoWaitForNotification = alsoWaitForNotification;
                    step.waitOnNotification = waitOnNotification;
                    step.delay = delay;
                    step.enableContinueButton = enableContinueButton;
                    step.speechBubbleOnTheLeft = speechBubbleOnTheLeft;

                    if (step.speechBubbleOffset == Vector3.zero)
                    {
                        step.speechBubbleOffset = speechBubbleOffset;
                    }

                    step.OnStartTarget = OnStartTarget;
                    step.OnStartMessage = OnStartMessage;

                    if (string.IsNullOrEmpty(step.OnStartParam))
                    {
                        step.OnStartParam = OnStartParam;
                    }

                    step.OnFinishTarget = OnFinishTarget;
                    step.OnFinishMessage = OnFinishMessage;

                    if (string.IsNullOrEmpty(step.OnFinishParam))
                    {
                        step.OnFinishParam = OnFinishParam;
                    }

                    step.doNotShowOkButton = doNotShowOkButton;

                    return step;
                }
            }
        }

        return this;
    }
}
