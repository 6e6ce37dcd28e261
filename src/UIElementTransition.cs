/*
 * Animates a UI element in and out by sliding its local position between a hidden spot and where
 * it was placed. It can also fade all child widgets relative to their starting alpha. Awake
 * records the placed position and alphas and starts the element hidden; Show and Hide then tween
 * back and forth, disabling the collider while moving and firing OnShowing or OnHiding. Hide hands
 * its completion callback to one finisher: the move when moving, else the fade, else an immediate
 * finish, which then deactivates the object. After each move a coroutine broadcasts MarkAsChanged
 * to the children.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIElementTransition : MonoBehaviour
{
    public System.Action OnShowing;
    public System.Action OnHiding;

    public float transitionInTime = 0.5f;
    public float transitionOutTime = 0.5f;
    public bool isMovementEnabled = true;
    public Vector3 hiddenPosition;
    public bool fadeInAndOut;
    /// <summary>
    /// Both alpha targets multiply each widget's original alpha rather than replacing it.
    /// </summary>
    public float fadedInAlpha = 1f;
    public float fadedOutAlpha;
    private Vector3 _originalPosition;
    private Collider _collider;

    private UIWidget[] _widgets;
    private float[] _originalWidgetsAlpha;
    /// <summary>
    /// Id of the running fade tween, so a new fade can stop the old one.
    /// </summary>
    private int _fadeAnimationId;

    public bool playIntroSound;
    public SoundEvent introSound;
    public bool playOutroSound;
    public SoundEvent outroSound;
	
	private void Awake()
    {
        // Recorded before moving, so Show returns to the placement set in the scene.
        _originalPosition = transform.localPosition;
        if (isMovementEnabled)
        {
            transform.localPosition = hiddenPosition;
        }
        // Widgets are cached only when fading; otherwise _widgets stays null, which FadeIn and
        // FadeOut check.
        if (fadeInAndOut)
        {
            _widgets = GetComponentsInChildren<UIWidget>();
            _originalWidgetsAlpha = new float[_widgets.Length];
            for (int i = 0; i < _widgets.Length; i++)
            {
                _originalWidgetsAlpha[i] = _widgets[i].alpha;
            }
            UpdateWidgetsAlpha(fadedOutAlpha);
        }
        _collider = GetComponent<Collider>();
	}

#region Showing
    public void Show(System.Action onShowComplete = null)
    {
        // Cancels a pending MarkAsChanged broadcast left by an interrupted Hide.
        StopAllCoroutines();
        gameObject.SetActive(true);
        if (playIntroSound)
        {
            SoundManager.Play(introSound);
        }

        // The collider is re-enabled only in the tween's completion, so the element can't be
        // clicked mid-transition.
        if (_collider != null)
        {
            _collider.enabled = false;
        }

        // Runs even with movement disabled; the position is then already original, and completion
        // still fires after transitionInTime.
        MyTween.MoveTo(
            this,
            _originalPosition,
            transitionInTime,
            0f,
            MyTween.CoordinateSystem.Local,
            MyTween.Ease.easeOutCubic,
            ()=>{
            if (onShowComplete != null)
            {
                onShowComplete.Invoke();
            }

            if (_collider != null)
            {
                GetComponent<Collider>().enabled = true;
            }
            }
        );

        StartCoroutine(BroadcastMarkAsChangedCoroutine(Time.time + transitionInTime));

        if (fadeInAndOut)
        {
            FadeIn();
        }

        if (OnShowing != null)
        {
            OnShowing();
        }
    }
#endregion

#region Hiding
    public void Hide(System.Action onHideComplete = null)
    {
        if (OnHiding != null)
        {
            OnHiding();
        }
        if (_collider != null)
        {
            _collider.enabled = false;
        }
        // An inactive object skips sounds and animation and finishes at once.
        if (gameObject.activeInHierarchy)
        {
            if (playOutroSound)
            {
                SoundManager.Play(outroSound);
            }

            if (isMovementEnabled)
            {
                MyTween.MoveTo(
                this,
                hiddenPosition,
                transitionOutTime,
                0f,
                MyTween.CoordinateSystem.Local,
                MyTween.Ease.easeInCubic,
                () => {
                        HideComplete(onHideComplete);
                    }
                );
                StartCoroutine(BroadcastMarkAsChangedCoroutine(Time.time + transitionOutTime));
            }
            else if (!fadeInAndOut || _widgets == null || _widgets.Length == 0)
            {
                HideComplete(onHideComplete);
            }

            if (fadeInAndOut)
            {
                // When moving, the fade gets no callback because the move already owns completion;
                // its own finish only deactivates again.
                if (isMovementEnabled)
                {
                    FadeOut();
                }
                else
                {
                    FadeOut(onHideComplete);
                }
            }
        }
        else
        {
            HideComplete(onHideComplete);
        }
	}

    private void HideComplete(System.Action onHideComplete)
    {
        if (onHideComplete != null)
        {
            onHideComplete.Invoke();
        }
        gameObject.SetActive(false);
    }
#endregion

    /// <summary>
    /// Polls each frame until the transition time has passed. For example, Show at time 10 with 0.5
    /// seconds broadcasts on the first frame after 10.5. Receivers are optional.
    /// </summary>
    private IEnumerator BroadcastMarkAsChangedCoroutine(float endTime)
    {
        while (Time.time <= endTime)
        {
            yield return null;
        }
        BroadcastMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
    }

#region Fading
    private void UpdateWidgetsAlpha(float newAlpha)
    {
        for (int i = 0; i < _widgets.Length; i++)
        {
            // Example: original alpha 0.8 and newAlpha 0.5 give 0.4.
            _widgets[i].alpha = newAlpha * _originalWidgetsAlpha[i];
        }
    }
    
    private void FadeIn()
    {
        if (_widgets == null || _widgets.Length == 0)
        {
            return;
        }

        // Stops any running fade so two tweens don't write the alphas at once.
        MyTween.StopAnimation(this, _fadeAnimationId);

        // Starts from the current fraction, taking the first widget as representative, so an
        // interrupted fade resumes. Example: alpha 0.4 over original 0.8 gives 0.5. A zero
        // original yields 0 instead of dividing by zero.
        float fromAlpha = _originalWidgetsAlpha[0] == 0f ? 0f : _widgets[0].alpha / _originalWidgetsAlpha[0];

        _fadeAnimationId = MyTween.ValueTo(
            this, 
            fromAlpha, 
            fadedInAlpha,
            transitionInTime,
            (float a) =>
            {
                UpdateWidgetsAlpha(a);
            }
        );
    }

    private void FadeOut(System.Action onHideComplete = null)
    {
        if (_widgets == null || _widgets.Length == 0 )
        {
            return;
        }
 
        MyTween.StopAnimation(this, _fadeAnimationId);

        // With a null callback this only deactivates the object.
        System.Action onFadeOutComplete = () =>
        {
            HideComplete(onHideComplete);
        };

        float fromAlpha = _originalWidgetsAlpha[0] == 0f ? 0f : _widgets[0].alpha / _originalWidgetsAlpha[0];

        _fadeAnimationId = MyTween.ValueTo(
            this,
            fromAlpha,
            fadedOutAlpha,
            transitionOutTime,
            (float a) =>
        {
            UpdateWidgetsAlpha(a);
        },
            0,
            MyTween.Ease.linear,
            onFadeOutComplete
            );       
    }

#endregion
}
