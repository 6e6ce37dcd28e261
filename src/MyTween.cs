/*
 * Each public method wraps its property in a begin function that captures the start value and
 * returns an apply step taking an eased fraction. Run takes the next id from _lastId, records it
 * in _running and starts TweenCoroutine on the target. The coroutine waits out the delay, calls
 * begin, then each frame advances a 0-to-1 progress, passes it through Evaluate and hands the
 * result to apply. StopAnimation and the coroutine share only _running: once an id is removed, the
 * coroutine ends at its next frame check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's tween helper. A tween runs as a coroutine on its target, so the target's
/// StopAllCoroutines (or disabling it) cancels it; StopAnimation cancels one by the id it returned.
/// Time is scaled unless ignoreTimeScale is set. The start value is read when the delay ends. With
/// a loop, loops counts the repeats (a ping-pong repeat goes there and back); onComplete runs after
/// the last one.
/// </summary>
public static class MyTween
{
	public enum Ease
	{
		linear,
		easeInQuad,
		easeOutQuad,
		easeInOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic,
		easeInSine,
		easeOutSine,
		easeInOutSine,
		easeInBack,
		easeOutBack,
		easeOutBounce,
		easeOutElastic
	}

	public enum Loop
	{
		none,
		loop,
		pingPong
	}

	public enum CoordinateSystem
	{
		Local,
		Global
	}

	/// <summary>
	/// Incremented before use, so the first id is 1 and no tween gets -1, the value PinchPan keeps
	/// for none.
	/// </summary>
	private static int _lastId;
	private static HashSet<int> _running = new HashSet<int>();

	/// <summary>
	/// loops only matters when loop is set; its default of int.MaxValue repeats for as long as the
	/// target lives.
	/// </summary>
	public static int MoveTo(this MonoBehaviour target, Vector3 to, float time, float delay = 0f, CoordinateSystem coordinateSystem = CoordinateSystem.Local, Ease ease = Ease.linear, Action onComplete = null, Loop loop = Loop.none, int loops = int.MaxValue, bool ignoreTimeScale = false)
	{
		Transform t = target.transform;
		return Run(target, time, delay, ease, () =>
		{
			Vector3 from = GetPosition(t, coordinateSystem);
			return f => SetPosition(t, coordinateSystem, from + (to - from) * f);
		}, onComplete, loop, loops, ignoreTimeScale);
	}

	/// <summary>
	/// The jump to from happens now, even with a delay, and the end is the position read just
	/// before it; there are no loop options, so this plays once.
	/// </summary>
	public static int MoveFrom(this MonoBehaviour target, Vector3 from, float time, float delay = 0f, CoordinateSystem coordinateSystem = CoordinateSystem.Local, Ease ease = Ease.linear, Action onComplete = null)
	{
		Transform t = target.transform;
		Vector3 to = GetPosition(t, coordinateSystem);
		SetPosition(t, coordinateSystem, from);
		return MoveTo(target, to, time, delay, coordinateSystem, ease, onComplete);
	}

	public static int MoveXTo(this MonoBehaviour target, float x, float time, float delay = 0f, CoordinateSystem coordinateSystem = CoordinateSystem.Local, Ease ease = Ease.linear, Action onComplete = null, Loop loop = Loop.none, int loops = int.MaxValue, bool ignoreTimeScale = false)
	{
		Transform t = target.transform;
		return Run(target, time, delay, ease, () =>
		{
			float from = GetPosition(t, coordinateSystem).x;
			return f =>
			{
				// Position is read again every frame and only x is written, so y and z changed
				// elsewhere during the tween are kept.
				Vector3 p = GetPosition(t, coordinateSystem);
				p.x = from + (x - from) * f;
				SetPosition(t, coordinateSystem, p);
			};
		}, onComplete, loop, loops, ignoreTimeScale);
	}

	public static int MoveYTo(this MonoBehaviour target, float y, float time, float delay = 0f, CoordinateSystem coordinateSystem = CoordinateSystem.Local, Ease ease = Ease.linear, Action onComplete = null, Loop loop = Loop.none, int loops = int.MaxValue, bool ignoreTimeScale = false)
	{
		Transform t = target.transform;
		return Run(target, time, delay, ease, () =>
		{
			float from = GetPosition(t, coordinateSystem).y;
			return f =>
			{
				Vector3 p = GetPosition(t, coordinateSystem);
				p.y = from + (y - from) * f;
				SetPosition(t, coordinateSystem, p);
			};
		}, onComplete, loop, loops, ignoreTimeScale);
	}

	public static int ScaleTo(this MonoBehaviour target, Vector3 to, float time = 0.5f, float delay = 0f, Ease ease = Ease.linear, Action onComplete = null, Loop loop = Loop.none, int loops = int.MaxValue, bool ignoreTimeScale = false)
	{
		Transform t = target.transform;
		return Run(target, time, delay, ease, () =>
		{
			Vector3 from = t.localScale;
			return f => t.localScale = from + (to - from) * f;
		}, onComplete, loop, loops, ignoreTimeScale);
	}

	public static int ScaleFrom(this MonoBehaviour target, Vector3 from, float time = 0.5f, float delay = 0f, Ease ease = Ease.linear, Action onComplete = null)
	{
		Vector3 to = target.transform.localScale;
		target.transform.localScale = from;
		return ScaleTo(target, to, time, delay, ease, onComplete);
	}

	public static int ScaleXTo(this MonoBehaviour target, float x, float time = 0.5f, Action onComplete = null)
	{
		Transform t = target.transform;
		return Run(target, time, 0f, Ease.linear, () =>
		{
			float from = t.localScale.x;
			return f =>
			{
				Vector3 s = t.localScale;
				s.x = from + (x - from) * f;
				t.localScale = s;
			};
		}, onComplete, Loop.none, 1, false);
	}

	/// <summary>
	/// Quaternion.Slerp clamps its fraction to 0..1, so easeInBack, easeOutBack and easeOutElastic
	/// lose their overshoot here.
	/// </summary>
	public static int RotateTo(this MonoBehaviour target, Quaternion to, float time, float delay = 0f, CoordinateSystem coordinateSystem = CoordinateSystem.Local, Ease ease = Ease.linear, Action onComplete = null)
	{
		Transform t = target.transform;
		return Run(target, time, delay, ease, () =>
		{
			Quaternion from = coordinateSystem == CoordinateSystem.Local ? t.localRotation : t.rotation;
			return f =>
			{
				Quaternion r = Quaternion.Slerp(from, to, f);
				if (coordinateSystem == CoordinateSystem.Local)
				{
					t.localRotation = r;
				}
				else
				{
					t.rotation = r;
				}
			};
		}, onComplete, Loop.none, 1, false);
	}

	public static int ValueTo(this MonoBehaviour target, float from, float to, float time, Action<float> onUpdate, float delay = 0f, Ease ease = Ease.linear, Action onComplete = null, Loop loop = Loop.none, int loops = int.MaxValue, bool ignoreTimeScale = false)
	{
		// Unlike the other tweens, from is fixed at the call rather than read when the delay ends;
		// from 2 to 10 at f = 0.25 calls onUpdate(4).
		return Run(target, time, delay, ease, () => f => onUpdate(from + (to - from) * f), onComplete, loop, loops, ignoreTimeScale);
	}

	public static int FadeTo(this UIWidget widget, float alpha, float time, float delay = 0f, Action onComplete = null, Loop loop = Loop.none, int loops = int.MaxValue, bool ignoreTimeScale = false)
	{
		return Run(widget, time, delay, Ease.linear, () =>
		{
			float from = widget.alpha;
			return f => widget.alpha = from + (alpha - from) * f;
		}, onComplete, loop, loops, ignoreTimeScale);
	}

	public static int ColorTo(this UIWidget widget, Color color, float time = 1f)
	{
		return Run(widget, time, 0f, Ease.linear, () =>
		{
			Color from = widget.color;
			return f => widget.color = new Color(from.r + (color.r - from.r) * f, from.g + (color.g - from.g) * f, from.b + (color.b - from.b) * f, from.a + (color.a - from.a) * f);
		}, null, Loop.none, 1, false);
	}

	/// <summary>
	/// The tween stops at its next frame, leaving the value where its last frame put it, and
	/// onComplete is not called; an unknown or finished id changes nothing.
	/// </summary>
	public static void StopAnimation(MonoBehaviour target, int id)
	{
		_running.Remove(id);
	}

	public static float FloatEaseInCubic(float start, float end, float t)
	{
		return start + (end - start) * Evaluate(Ease.easeInCubic, t);
	}

	private static int Run(MonoBehaviour target, float time, float delay, Ease ease, Func<Action<float>> begin, Action onComplete, Loop loop, int loops, bool ignoreTimeScale)
	{
		// An inactive target still uses up an id, but that id never enters _running, nothing is
		// applied and onComplete does not run.
		int id = ++_lastId;
		// As with any coroutine, an inactive target runs nothing.
		if (!target.gameObject.activeInHierarchy)
		{
			return id;
		}
		_running.Add(id);
		// Loop.none plays once whatever loops says; with a loop, a loops value below 1 still gives
		// one repeat.
		target.StartCoroutine(TweenCoroutine(id, time, delay, ease, begin, onComplete, loop == Loop.none ? 1 : Math.Max(loops, 1), loop == Loop.pingPong, ignoreTimeScale));
		return id;
	}

	private static IEnumerator TweenCoroutine(int id, float time, float delay, Ease ease, Func<Action<float>> begin, Action onComplete, int repeats, bool isPingPong, bool ignoreTimeScale)
	{
		// Unity runs a new coroutine up to its first yield inside StartCoroutine, so with no delay
		// begin reads the start value during this call; a positive delay waits at least one frame.
		for (float elapsed = 0f; elapsed < delay; elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
		{
			yield return null;
			if (!_running.Contains(id))
			{
				yield break;
			}
		}
		// begin runs once, so every repeat of a plain loop jumps back to the value read here.
		Action<float> apply = begin();
		for (int repeat = 0; repeat < repeats; repeat++)
		{
			for (int pass = 0; pass < (isPingPong ? 2 : 1); pass++)
			{
				float t = 0f;
				while (t < 1f)
				{
					yield return null;
					if (!_running.Contains(id))
					{
						yield break;
					}
					// Progress is clamped at 1 so the last step lands exactly on the end; with
					// time 0.5 and frames of 0.2, t goes 0.4, 0.8, 1. A time of 0 or less finishes
					// in one frame.
					t = time > 0f ? Math.Min(1f, t + (ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) / time) : 1f;
					// The second ping-pong pass feeds 1 - t, retracing the eased curve back to the
					// start.
					apply(Evaluate(ease, pass == 0 ? t : 1f - t));
				}
			}
		}
		_running.Remove(id);
		if (onComplete != null)
		{
			onComplete();
		}
	}

	private static float Evaluate(Ease ease, float t)
	{
		const float c1 = 1.70158f;
		const float c3 = c1 + 1f;
		// Out curves use u = t - 1; easeOutCubic at t = 0.5 gives -0.125 + 1 = 0.875.
		float u = t - 1f;
		switch (ease)
		{
		case Ease.easeInQuad:
			return t * t;
		case Ease.easeOutQuad:
			return t * (2f - t);
		case Ease.easeInOutQuad:
			return t < 0.5f ? 2f * t * t : 1f - 2f * u * u;
		case Ease.easeInCubic:
			return t * t * t;
		case Ease.easeOutCubic:
			return u * u * u + 1f;
		case Ease.easeInOutCubic:
			return t < 0.5f ? 4f * t * t * t : 4f * u * u * u + 1f;
		case Ease.easeInSine:
			return 1f - (float)Math.Cos(t * Math.PI / 2);
		case Ease.easeOutSine:
			return (float)Math.Sin(t * Math.PI / 2);
		case Ease.easeInOutSine:
			return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
		case Ease.easeInBack:
			// Dips below 0 early on, about -0.088 at t = 0.5, so a moved object first backs away
			// from its target.
			return c3 * t * t * t - c1 * t * t;
		case Ease.easeOutBack:
			return 1f + c3 * u * u * u + c1 * u * u;
		case Ease.easeOutBounce:
			return Bounce(t);
		case Ease.easeOutElastic:
			// The ends are returned as given because the formula gives about 1.0005 at t = 1.
			return t <= 0f || t >= 1f ? t : (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * 2 * Math.PI / 3) + 1);
		default:
			return t;
		}
	}

	/// <summary>
	/// Four parabola arcs: the first reaches 1 at t = 1/2.75, then each arc dips to 0.75, 0.9375 or
	/// 0.984375 and rises back to exactly 1.
	/// </summary>
	private static float Bounce(float t)
	{
		const float n = 7.5625f;
		const float d = 2.75f;
		if (t < 1f / d)
		{
			return n * t * t;
		}
		if (t < 2f / d)
		{
			t -= 1.5f / d;
			return n * t * t + 0.75f;
		}
		if (t < 2.5f / d)
		{
			t -= 2.25f / d;
			return n * t * t + 0.9375f;
		}
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}

	private static Vector3 GetPosition(Transform t, CoordinateSystem coordinateSystem)
	{
		return coordinateSystem == CoordinateSystem.Local ? t.localPosition : t.position;
	}

	private static void SetPosition(Transform t, CoordinateSystem coordinateSystem, Vector3 position)
	{
		if (coordinateSystem == CoordinateSystem.Local)
		{
			t.localPosition = position;
		}
		else
		{
			t.position = position;
		}
	}
}
