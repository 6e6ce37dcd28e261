/*
 * Draws an arrow that shows the direction of a swipe, for tutorial swipe steps and for hints.
 * OnShowNextTutorialStep and OnShowMoreObviousHint only place and rotate the arrow via
 * CalculatePosAndDirection; the movement and fade run later, when TutorialHandSwiping arrives,
 * using the stored _fromPos and _delta. Game loss or a non-swipe step hides it.
 */
using UnityEngine;
using System.Collections;

public class SwipeArrowForTutorial : MonoBehaviour
{
    const float MOVE_TIME = 0.5f;
    const float FADE_TIME = 0.25f;
    const float ARROW_MAX_ALPHA = 0.5f;
    /// <summary>
    /// Distance in local units travelled by the arrow per grid cell of swipe; it is scaled by the
    /// tile's world scale.
    /// </summary>
    const float DELTA_FROM_START_SWIPE_POS = 150f;
    
    private UISprite _arrow;
    
    private Vector3 _fromPos;
    private Vector3 _delta;


    private void Awake()
    {
        _arrow = GetComponentInChildren<UISprite>();
        NotificationCenter.AddListener(OnGameLost, NotificationType.GameLost);
        NotificationCenter.AddListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
        NotificationCenter.AddListener(OnTutorialHandSwiping, NotificationType.TutorialHandSwiping);
        NotificationCenter.AddListener(OnShowMoreObviousHint, NotificationType.ShowMoreObviousHint);

        // Deactivated after subscribing so the arrow stays hidden until a notification turns it
        // on.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (App.isQuitting)
        {
            return;
        }
        NotificationCenter.RemoveListener(OnGameLost, NotificationType.GameLost);
        NotificationCenter.RemoveListener(OnShowNextTutorialStep, NotificationType.ShowNextTutorialStep);
        NotificationCenter.RemoveListener(OnTutorialHandSwiping, NotificationType.TutorialHandSwiping);
        NotificationCenter.RemoveListener(OnShowMoreObviousHint, NotificationType.ShowMoreObviousHint);
    }

    private void OnGameLost(Notification note)
    {
        gameObject.SetActive(false);
    }

    private void OnShowNextTutorialStep(Notification note)
    {
        TutorialStep step = (TutorialStep)note.data;
        if (step.actionType == TutorialStep.ActionType.Swipe)
        {
            gameObject.SetActive(true);
            
            // Stops running animations on both the arrow root and the sprite so a new step starts
            // from a hidden arrow.
            StopAllCoroutines();
            _arrow.StopAllCoroutines();
            
            _arrow.alpha = 0f;
            TilePlaceHolder holder = TilePuzzleController.Instance.puzzleGrid.GetTilePlaceHolder(step.swipeFrom);
            
            int swipeDeltaX = step.swipeTo.x - step.swipeFrom.x;
            int swipeDeltaY = step.swipeTo.y - step.swipeFrom.y;
            
            CalculatePosAndDirection(holder, swipeDeltaX, swipeDeltaY);        
            
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Rotation comes from the sign of the horizontal delta whenever it is nonzero, so horizontal
    /// wins over vertical; a zero delta on both axes falls to the vertical branch and points up at
    /// 90 degrees. The start point sits half the travel behind the tile: with deltax 1 and scale
    /// 0.01, _fromPos is the tile minus 0.75 on x and _delta is 1.5, so the arrow crosses from 0.75
    /// left of the tile to 0.75 right.
    /// </summary>
    private void CalculatePosAndDirection(TilePlaceHolder fromTile, int deltax, int deltay)
    {
        if (deltax != 0)
        {
            // horizontal
            if (deltax < 0)
            {
                transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
            }
            else
            {
                transform.localRotation = Quaternion.identity;
            }
        }
        else
        {
            // vertical
            if (deltay < 0)
            {
                transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
            }
            else
            {
                transform.localRotation = Quaternion.Euler(0f, 0f, 90f);            
            }
        }

        _fromPos = fromTile.transform.position - (new Vector3(deltax * DELTA_FROM_START_SWIPE_POS / 2f, deltay * DELTA_FROM_START_SWIPE_POS / 2f)) * fromTile.transform.lossyScale.x;
        _delta = new Vector3(deltax * DELTA_FROM_START_SWIPE_POS, deltay * DELTA_FROM_START_SWIPE_POS) * fromTile.transform.lossyScale.x;
    }

    private void OnTutorialHandSwiping(Notification note)
    {
        gameObject.SetActive(true);
        StartCoroutine(ShowSwipeArrowCoroutine());
    }

    IEnumerator ShowSwipeArrowCoroutine()
    {
        yield return new WaitForSeconds(0.15f);
        transform.position = _fromPos;
        // The move lasts MOVE_TIME, which equals fade in plus fade out, so the arrow fades out as
        // it reaches the end point.
        MyTween.MoveTo(this, _fromPos + _delta, MOVE_TIME, 0f, MyTween.CoordinateSystem.Global, MyTween.Ease.linear, null, MyTween.Loop.none, int.MaxValue, false);
        _arrow.alpha = 0f;
        _arrow.FadeTo(ARROW_MAX_ALPHA, FADE_TIME, 0f, null, MyTween.Loop.none, 0, false);
        yield return new WaitForSeconds(FADE_TIME);
        _arrow.FadeTo(0f, FADE_TIME, 0f, null, MyTween.Loop.none, 0, false);
    }

    private void OnShowMoreObviousHint(Notification note)
    {
        gameObject.SetActive(true);
        _arrow.alpha = 0f;
        // The hint's direction becomes a unit delta, with Down as negative y; the arrow is only
        // positioned here and waits for TutorialHandSwiping to animate.
        TileMatcher.TileHintInfo hint = (TileMatcher.TileHintInfo)note.data;

        TilePlaceHolder holder = hint.holder;
        int swipeDeltaX = 0;
        int swipeDeltaY = 0;
        switch (hint.direction)
        {
            case TileMatcher.HintDirection.Left:
                swipeDeltaX = -1;
                break;
            case TileMatcher.HintDirection.Right:
                swipeDeltaX = 1;
                break;
            case TileMatcher.HintDirection.Down:
                swipeDeltaY = -1;
                break;
            case TileMatcher.HintDirection.Up:
                swipeDeltaY = 1;
                break;
        }
        
        CalculatePosAndDirection(holder, swipeDeltaX, swipeDeltaY);        
     }

}
