// Stands in for NGUI's UITweener: a tween that, while enabled, moves its factor between 0 and 1
// over `duration` seconds after `delay` (game time, or real time with ignoreTimeScale) and
// applies it to its target. Once stops at the end, Loop starts over, PingPong turns back.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }

	public Style style = Style.Once;
	public float duration = 1f;
	public float delay;
	public bool ignoreTimeScale = true;

	private float _factor;
	private float _direction = 1f;
	private float _waited;

	private void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (_waited < delay)
		{
			_waited += delta;
			if (_waited < delay) return;
			delta = _waited - delay;
		}
		_factor += (duration > 0f ? delta / duration : 1f) * _direction;
		if (_factor > 1f || _factor < 0f)
		{
			if (style == Style.Loop)
			{
				_factor -= Mathf.Floor(_factor);
			}
			else if (style == Style.PingPong)
			{
				_factor = _factor > 1f ? 2f - _factor : -_factor;
				_direction = -_direction;
			}
			else
			{
				_factor = Mathf.Clamp01(_factor);
				enabled = false;
			}
		}
		else if (style == Style.Once && _factor == (_direction > 0f ? 1f : 0f))
		{
			enabled = false;
		}
		OnUpdate(_factor);
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	public void Play(bool forward)
	{
		_direction = forward ? 1f : -1f;
		enabled = true;
	}

	// Goes back to the start of the current direction and waits the delay again.
	public void ResetToBeginning()
	{
		_factor = _direction > 0f ? 0f : 1f;
		_waited = 0f;
		OnUpdate(_factor);
	}

	// Applies the factor (0 = from, 1 = to) to the target.
	protected abstract void OnUpdate(float factor);
}
