using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A masked stickman that plays named animations. With no animation clips here, an animation is
/// its name held for ANIMATION_TIME (after the blend time); a looping one holds until the next.
/// </summary>
public class Character : CharacterMaskSetter
{
	private const float ANIMATION_TIME = 1f;
	private const string IDLE_ANIMATION = "Idle";

	private string _currentAnimation = IDLE_ANIMATION;
	private int _animationCount;

	public void Idle()
	{
		PlayAnimation(IDLE_ANIMATION, null, true);
	}

	/// <summary>
	/// onComplete runs when a non-looping animation ends.
	/// </summary>
	public void PlayAnimation(string animationName, Action onComplete = null, bool isLooping = false, float airbborneBlendGameToMenu = 0f)
	{
		_currentAnimation = animationName;
		_animationCount++;
		if (!isLooping && gameObject.activeInHierarchy)
		{
			StartCoroutine(AnimationCoroutine(_animationCount, airbborneBlendGameToMenu + ANIMATION_TIME, onComplete));
		}
	}

	/// <summary>
	/// An animation started meanwhile replaces this one, which then never completes.
	/// </summary>
	private IEnumerator AnimationCoroutine(int animation, float time, Action onComplete)
	{
		yield return new WaitForSeconds(time);
		if (animation == _animationCount && onComplete != null)
		{
			onComplete();
		}
	}

	public override string Describe()
	{
		return _currentAnimation + ", " + base.Describe();
	}
}
